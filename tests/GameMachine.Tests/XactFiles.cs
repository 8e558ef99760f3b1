/*
 * Generates the three binary files of a minimal XACT project under the test's base directory, so
 * the audio code can load real banks: global settings, a wave bank and a sound bank. Each writer
 * builds its file in a MemoryStream. It first writes zeros where the offset table goes, lays out
 * the sections while noting their positions, then seeks back and fills in the table. The settings
 * writer stores the ManualVolume curve's position in a static field, which the sound bank writer
 * embeds in music sounds. For that reason Write produces the settings before the sound bank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Writes small XACT projects (settings .xgs, wave bank .xwb, sound bank .xsb) in the layout that
/// MonoGame's AudioEngine, WaveBank and SoundBank read: 16-bit mono PCM waves at 22050 Hz, one
/// simple cue per sound, and looping music cues whose volume follows the ManualVolume cue
/// variable.
/// </summary>
public static class XactFiles
{
    /// <summary>
    /// Paths are relative; Write puts them under AppContext.BaseDirectory.
    /// </summary>
    public const string Folder = "Content/Audio";
    public const string Settings = Folder + "/Test.xgs";
    public const string Waves = Folder + "/Test.xwb";
    public const string Sounds = Folder + "/Test.xsb";

    /// <summary>
    /// Sample rate of every wave, also packed into the wave bank's format field.
    /// </summary>
    const int Rate = 22050;
    // 0 dB in XACT's one-byte volume code.
    const byte ZeroDecibels = 180;

    /// <summary>
    /// Cue name, wave (track) index, and whether it is music: music loops and follows ManualVolume.
    /// </summary>
    public static readonly (string cue, int track, bool music)[] Cues =
    {
        ("beep", 0, false), ("boom", 1, false), ("musicA", 2, true), ("musicB", 3, true), ("jingle", 1, true),
    };

    /// <summary>
    /// Seconds of each wave.
    /// </summary>
    public static readonly double[] WaveSeconds = { 0.15, 0.4, 0.5, 0.5 };

    // Variables: name, flags (1 public, 4 per cue), initial, minimum, maximum.
    static readonly (string name, byte flags, float init, float min, float max)[] variables =
    {
        ("MasterMusicVolume", 1, 100, 0, 100), ("MasterSoundFXVolume", 1, 100, 0, 100),
        ("ManualVolume", 5, 100, 0, 100), ("Distance", 5, 0, 0, 1000000), ("OrientationAngle", 5, 0, 0, 180),
    };

    /// <summary>
    /// Byte position of the ManualVolume curve in the settings file. settings() sets it and
    /// soundBank() reads it.
    /// </summary>
    static int manualVolumeCurveOffset;

    /// <summary>
    /// Creates the folder and writes the three files, settings first so the curve offset is known
    /// before the sound bank is built.
    /// </summary>
    public static void Write()
    {
        string folder = Path.Combine(AppContext.BaseDirectory, Folder);
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, Settings), settings());
        File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, Waves), waveBank());
        File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, Sounds), soundBank());
    }

    /// <summary>
    /// Writes the settings file: signature, header, a table of 11 offsets, then category records,
    /// variable records, their null-terminated names and one volume curve.
    /// </summary>
    static byte[] settings()
    {
        string[] categories = { "Global", "Default", "Music" };
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write(Encoding.ASCII.GetBytes("XGSF"));
        w.Write((ushort)46); w.Write((ushort)42); w.Write((ushort)0); w.Write(0u); w.Write(0u); w.Write((byte)1);
        w.Write((ushort)categories.Length); w.Write((ushort)variables.Length); w.Write((ushort)0); w.Write((ushort)0);
        w.Write((ushort)1);                       // one RPC curve
        w.Write((ushort)0); w.Write((ushort)0);   // no DSP presets or parameters
        // Offset table slots are written as zeros here and patched at the end, once the section
        // positions are known.
        long offsets = s.Position;
        for (int i = 0; i < 11; i++)
            w.Write(0u);

        // Every category gets the same record, with volume at ZeroDecibels.
        int categoriesAt = (int)s.Position;
        foreach (string category in categories)
        {
            w.Write((byte)255); w.Write((ushort)0); w.Write((ushort)0); w.Write((byte)0); w.Write((ushort)0);
            w.Write(ZeroDecibels); w.Write((byte)2);
        }
        int variablesAt = (int)s.Position;
        // Each variable record is its flags byte followed by three 4-byte floats: initial, minimum
        // and maximum.
        foreach (var v in variables)
        {
            w.Write(v.flags); w.Write(v.init); w.Write(v.min); w.Write(v.max);
        }
        int categoryNamesAt = (int)s.Position;
        foreach (string category in categories)
            w.Write(Encoding.ASCII.GetBytes(category + "\0"));
        int variableNamesAt = (int)s.Position;
        foreach (var v in variables)
            w.Write(Encoding.ASCII.GetBytes(v.name + "\0"));
        // ManualVolume 0 to 100 takes the volume from -96 dB to 0 dB.
        manualVolumeCurveOffset = (int)s.Position;
        // The curve has two points, (0, -9600) and (100, 0). The volume values are in hundredths
        // of a decibel, which gives the -96 dB to 0 dB range stated above.
        w.Write((ushort)2); w.Write((byte)2); w.Write((ushort)0);
        w.Write(0f); w.Write(-9600f); w.Write((byte)0);
        w.Write(100f); w.Write(0f); w.Write((byte)0);

        // Seeks back to the zeroed table and fills it. Unused slots stay 0.
        s.Position = offsets;
        foreach (int offset in new[] { categoriesAt, variablesAt, 0, 0, 0, 0, categoryNamesAt, variableNamesAt, manualVolumeCurveOffset, 0, 0 })
            w.Write(offset);
        return s.ToArray();
    }

    /// <summary>
    /// Builds a 16-bit mono sine tone at 220 × (index + 1) Hz with amplitude 8000. For example,
    /// 0.15 s gives (int)3307.5 = 3307 samples, which is 6614 bytes.
    /// </summary>
    static byte[] wave(double seconds, int index)
    {
        int samples = (int)(Rate * seconds);
        var data = new byte[samples * 2];
        for (int i = 0; i < samples; i++)
            BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * (220 * (index + 1)) * i / Rate))).CopyTo(data, i * 2);
        return data;
    }

    /// <summary>
    /// Layout: a 52-byte header, 84 bytes of bank data from offset 52, four 24-byte entries from
    /// offset 136, and wave data from offset 232.
    /// </summary>
    static byte[] waveBank()
    {
        var waves = new List<byte[]>();
        for (int i = 0; i < WaveSeconds.Length; i++)
            waves.Add(wave(WaveSeconds[i], i));
        const int header = 52, bankData = 84, entrySize = 24;
        int entriesAt = header + bankData;
        int dataAt = entriesAt + entrySize * waves.Count;
        int dataLength = 0;
        foreach (byte[] w in waves)
            dataLength += w.Length;

        var s = new MemoryStream();
        var b = new BinaryWriter(s);
        b.Write(Encoding.ASCII.GetBytes("WBND"));
        b.Write(46); b.Write(44);
        // The header's ten ints are five offset/length pairs: bank data, entries, two empty
        // regions, then wave data. With the signature and the two leading ints this makes exactly
        // 52 bytes.
        foreach (int value in new[] { header, bankData, entriesAt, entrySize * waves.Count, 0, 0, 0, 0, dataAt, dataLength })
            b.Write(value);
        b.Write(0);                               // in memory, full entries
        b.Write(waves.Count);
        b.Write(name64("TestWaves"));
        // Bank data size check: 4 + 4 + 64 + 3 × 4 = 84 bytes.
        b.Write(entrySize); b.Write(64); b.Write(4);
        // PCM, one channel, 22050 Hz, block alignment 2, 16 bits.
        int format = 0 | (1 << 2) | (Rate << 5) | (2 << 23) | (1 << 31);
        // Entry offsets are relative to the start of the wave data. For example, wave 1 starts at
        // 6614, right after wave 0.
        int offset = 0;
        foreach (byte[] w in waves)
        {
            b.Write(0); b.Write(format); b.Write(offset); b.Write(w.Length); b.Write(0); b.Write(0);
            offset += w.Length;
        }
        foreach (byte[] w in waves)
            b.Write(w);
        return s.ToArray();
    }

    /// <summary>
    /// Pads a name with zero bytes to the fixed 64-byte field. A name longer than 64 bytes makes
    /// CopyTo throw.
    /// </summary>
    static byte[] name64(string name)
    {
        var bytes = new byte[64];
        Encoding.ASCII.GetBytes(name).CopyTo(bytes, 0);
        return bytes;
    }

    /// <summary>
    /// Writes the sound bank: header, a table of 10 offsets, the wave bank's name, the cue names,
    /// one sound record per cue, then the cue table.
    /// </summary>
    static byte[] soundBank()
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        // Cue names joined with a null terminator each, 31 bytes in total. The length goes in the
        // header as a ushort.
        var names = new StringBuilder();
        foreach (var c in Cues)
            names.Append(c.cue).Append('\0');

        w.Write(Encoding.ASCII.GetBytes("SDBK"));
        w.Write((ushort)46); w.Write((ushort)43); w.Write((ushort)0); w.Write(0u); w.Write(0u); w.Write((byte)1);
        w.Write((ushort)Cues.Length); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)Cues.Length);
        w.Write((byte)1); w.Write((ushort)Cues.Length); w.Write((ushort)names.Length); w.Write((ushort)0);
        long offsets = s.Position;
        for (int i = 0; i < 10; i++)
            w.Write(0u);

        int waveBanksAt = (int)s.Position;
        w.Write(name64("TestWaves"));
        int namesAt = (int)s.Position;
        w.Write(Encoding.ASCII.GetBytes(names.ToString()));

        // Sounds: a simple one plays its wave once; music is a complex sound with one clip whose
        // play-wave event loops for ever, and its volume follows the ManualVolume curve.
        var soundAt = new int[Cues.Length];
        for (int i = 0; i < Cues.Length; i++)
        {
            // Notes where each sound starts so that cue entries and the offset table can point at
            // it.
            soundAt[i] = (int)s.Position;
            var c = Cues[i];
            w.Write((byte)(c.music ? 0x3 : 0x0));
            w.Write((ushort)(c.music ? 2 : 1));
            w.Write(ZeroDecibels); w.Write((short)0); w.Write((byte)0); w.Write((ushort)0);
            if (!c.music)
            {
                // A simple sound ends with its wave index, so "boom" and "jingle" share wave 1.
                w.Write((ushort)c.track); w.Write((byte)0);
                continue;
            }
            w.Write((byte)1);                     // one clip
            // Music sounds carry the absolute position of the ManualVolume curve from the settings
            // file.
            w.Write((ushort)7); w.Write((byte)1); w.Write(manualVolumeCurveOffset);
            int clipAt = (int)s.Position;
            // The clip's event list starts right after the clip's own 9 bytes (1 + 4 + 2 + 2),
            // hence clipAt + 9.
            w.Write(ZeroDecibels); w.Write(clipAt + 9); w.Write((ushort)0); w.Write((ushort)0);
            w.Write((byte)1);                     // one event: play wave, at time 0
            w.Write(1u); w.Write((ushort)0);
            w.Write((byte)0); w.Write((byte)0); w.Write((ushort)c.track); w.Write((byte)0);
            // 255 makes the play-wave event loop; "jingle" writes 0, so it follows ManualVolume
            // like music but plays once.
            w.Write((byte)(c.cue == "jingle" ? 0 : 255));
            w.Write((ushort)0); w.Write((ushort)0);
        }
        // Each cue entry is a zero flags byte plus the position of its sound record.
        int cuesAt = (int)s.Position;
        for (int i = 0; i < Cues.Length; i++)
        {
            w.Write((byte)0);
            w.Write(soundAt[i]);
        }

        // Fills the reserved offset table: cues, names, wave bank names and the first sound. The
        // other slots stay 0.
        s.Position = offsets;
        foreach (int offset in new[] { cuesAt, 0, namesAt, 0, 0, 0, waveBanksAt, 0, 0, soundAt[0] })
            w.Write(offset);
        return s.ToArray();
    }
}
