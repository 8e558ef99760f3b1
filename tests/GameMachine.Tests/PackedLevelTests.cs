/*
 * Writes a packed level by hand as a DesktopGL XNB file and loads it through a ContentManager. The
 * test checks that the reader fills each field in file order, then that unpack picks each
 * difficulty's values from the per-difficulty vectors. The value patterns are chosen so that a
 * field read out of order, or a wrong difficulty component, gives a different number.
 */
using System;
using System.IO;
using System.Linq;
using CustomContent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

[Collection("Game")]
public class PackedLevelTests
{
    // The availability flags in the order that the reader reads them, and in the order of the
    // unpacked arrays.
    static readonly string[] fileOrder = { "RED", "GREEN", "BLUE", "FLOAT", "TRAMPOLINE", "SLIDE", "SLOW", "YELLOW", "FALL", "TRIGGER", "WHITE" };
    /// <summary>
    /// The unpacked arrays list the same flags as the file in another order, so the tests map them
    /// by name.
    /// </summary>
    static readonly string[] unpackedOrder = { "RED", "GREEN", "BLUE", "YELLOW", "SLIDE", "SLOW", "TRAMPOLINE", "FLOAT", "FALL", "WHITE", "TRIGGER" };

    static bool available(string flag, bool power, int difficulty)
    {
        // Availability follows a fixed pattern, so every flag differs across difficulties and
        // power. For example, RED has index 0: without power, difficulty 0 gives 0 % 4 == 0 (off),
        // and difficulty 1 gives 1 (on). GREEN has index 1, where difficulty 1 gives 4 and turns
        // it off.
        return (Array.IndexOf(fileOrder, flag) * 3 + difficulty + (power ? 1 : 0)) % 4 != 0;
    }

    static Vector4 flags(string flag, bool power)
    {
        // Packs the four difficulties of one flag into a vector: component d is 1 when the flag is
        // available at difficulty d.
        Func<int, float> v = d => available(flag, power, d) ? 1 : 0;
        return new Vector4(v(0), v(1), v(2), v(3));
    }

    static Vector4 perDifficulty(float first)
    {
        // Difficulty 1 gets first + 1.9, not + 2. An unpacked integer of first + 1 then shows that
        // the value is cut to its whole part: 10 + 1.9 = 11.9 gives 11.
        return new Vector4(first, first + 1.9f, first + 2, first + 3);
    }

    /// <summary>
    /// A level XNB for DesktopGL as the game's content writer makes it: the reader's name, then
    /// the fields in the reader's order.
    /// </summary>
    static string writeLevel(string imagePath)
    {
        var fields = new MemoryStream();
        var w = new BinaryWriter(fields);
        Action<Vector2> v2 = v => { w.Write(v.X); w.Write(v.Y); };
        Action<Vector3> v3 = v => { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); };
        Action<Vector4> v4 = v => { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); w.Write(v.W); };
        // The content header follows the XNB layout: a count of one type reader, the reader's
        // name, its version 0, and no shared resources. The byte 1 then makes the main object use
        // reader 1. BinaryWriter's length-prefixed strings match XNB's string format.
        w.Write((byte)1);
        w.Write("CustomContent.cPackedLevelXNBReader, CustomContent");
        w.Write(0);
        w.Write((byte)0);
        w.Write((byte)1);
        // The fields follow in the reader's order: name, image path, width, height and game type.
        // Next come the boundary flag with its input and output colours, the trigger flag with its
        // one colour, which is written even though triggers are off, and the snow flag with its
        // colour.
        w.Write("Test Level"); w.Write(imagePath); w.Write(64); w.Write(48); w.Write(1);
        w.Write(true); v3(new Vector3(1, 0, 0)); v3(new Vector3(0, 1, 0));
        w.Write(false); v3(new Vector3(0, 0, 1));
        w.Write(true); v3(Vector3.One);
        // The start and end positions come next. Then the four difficulty vectors for the starting
        // RGB value, breakable subpixels, time limit and score to reach. Then all block
        // availability flags, followed by all power flags, each in file order.
        v2(new Vector2(5, 6)); v2(new Vector2(50, 40));
        v4(new Vector4(0.1f, 0.2f, 0.3f, 0.4f)); v4(perDifficulty(10)); v4(perDifficulty(90)); v4(perDifficulty(100));
        foreach (bool power in new[] { false, true })
            foreach (string flag in fileOrder)
                v4(flags(flag, power));
        // Three enemies follow as vectors. The third and fourth components are the starting
        // position, so 20.7 must come out as 20. The maximum enemy count comes last.
        w.Write(3);
        v4(new Vector4(0, 0, 10, 11)); v4(new Vector4(4, 1, 20.7f, 21)); v4(new Vector4(9, 3, 30, 31));
        v4(perDifficulty(1));
        // Two spawn points, then five black-area probabilities from 20 to 60 in steps of 10. The
        // test reads these back as zombie, feral, ghost, fire and acid.
        w.Write(2); v4(new Vector4(1, 2, 3, 4)); v4(new Vector4(5, 6, 7, 8));
        for (int j = 0; j < 5; j++)
            v4(perDifficulty(20 + 10 * j));
        // The tutorial flag and two help points with their two string indexes come next. The
        // starting popup flag and its index 5 close the fields.
        w.Write(true);
        w.Write(2); v2(new Vector2(1, 2)); v2(new Vector2(3, 4)); w.Write(7); w.Write(8);
        w.Write(true); w.Write(5);

        string folder = Path.Combine(AppContext.BaseDirectory, "Content", "Levels");
        Directory.CreateDirectory(folder);
        string name = "level-" + imagePath;
        using (var file = new BinaryWriter(File.Create(Path.Combine(folder, name + ".xnb"))))
        {
            // The file header is "XNB", the platform letter 'd' for DesktopGL, format version 5
            // and flags 0. The size counts the whole file, so the 10 header bytes are added to the
            // fields' length.
            file.Write("XNBd".ToCharArray());
            file.Write((byte)5);
            file.Write((byte)0);
            file.Write((int)(10 + fields.Length));
            file.Write(fields.ToArray());
        }
        // The returned asset name is relative to the Content root and has no extension, as
        // ContentManager.Load expects.
        return "Levels/" + name;
    }

    // Each test loads through a content manager of its own, so no test sees another's unpack.
    [Fact]
    public void LevelLoadsEveryFieldInOrder()
    {
        GameThread.Run(game =>
        {
            var content = new ContentManager(game.Services, "Content");
            cPackedLevel level = content.Load<cPackedLevel>(writeLevel("level1"));
            Assert.Equal("Test Level", level.levelName);
            Assert.Equal("level1", level.imagePath);
            Assert.Equal(new[] { 64, 48, 1 }, new[] { level.levelWidth, level.levelHeight, level.gameType });
            Assert.True(level.useBoundaries && !level.useTriggers && level.useSnow);
            Assert.Equal(new Vector3(0, 1, 0), level.boundaryColorOUTPUT);
            Assert.Equal(new Vector3(0, 0, 1), level.triggerColorINPUT);
            Assert.Equal(Vector3.One, level.snowColorINPUT);
            Assert.Equal(new Vector2(50, 40), level.endPosition);
            Assert.Equal(perDifficulty(100), level.scoreToReach);
            Assert.Equal(flags("WHITE", false), level.block_available_WHITE);
            Assert.Equal(flags("FLOAT", true), level.power_available_FLOAT);
            Assert.Equal(3, level.enemiesList.Count);
            Assert.Equal(new Vector4(9, 3, 30, 31), level.enemiesList[2]);
            Assert.Equal(perDifficulty(1), level.maximumEnemyCount);
            Assert.Equal(new Vector4(5, 6, 7, 8), level.spawnPoints[1]);
            Assert.Equal(perDifficulty(50), level.blackAreaSpawnProbability_fire);
            Assert.True(level.tutorialLevel);
            Assert.Equal(new Vector2(3, 4), level.helpPoints[1]);
            Assert.Equal(new[] { 7, 8 }, level.helpStringsIndexes);
            Assert.True(level.mustShowStartingPopup);
            Assert.Equal(5, level.popupIndex);
            Assert.False(level.randomLevel || level.pictureLevel || level.genericPixelsOnly || level.makeLevelAllDark);
            // The image is not loaded until unpack, so after loading it is still null.
            Assert.Null(level.UNPACKED_levelImage);
        });
    }

    [Fact]
    public void UnpackTakesEachDifficultysValues()
    {
        GameThread.Run(game =>
        {
            var content = new ContentManager(game.Services, "Content");
            cPackedLevel level = content.Load<cPackedLevel>(writeLevel("level1"));
            for (int d = 0; d < 4; d++)
            {
                // Each difficulty d takes component d of every per-difficulty vector. For example,
                // at d = 1 the starting RGB value is 0.2 and the breakable subpixel count is 11,
                // from 11.9 cut to a whole number.
                level.unpack(content, d);
                Assert.Equal(4, level.UNPACKED_levelImage.Width);
                Assert.Equal(0.1f * (d + 1), level.UNPACKED_startingRGBValues, 5);
                int[] whole = { 0, 1, 2, 3 };
                Assert.Equal(10 + whole[d], level.UNPACKED_maxBreakableSubpixels);
                Assert.Equal(TimeSpan.FromSeconds(90 + whole[d]), level.UNPACKED_timeLimit);
                Assert.Equal(1 + whole[d], level.UNPACKED_maximumEnemies);
                Assert.Equal(100 + whole[d], level.UNPACKED_scoreToReach);
                Assert.Equal(new[] { 20, 30, 40, 50, 60 }.Select(p => p + whole[d]),
                    new[] { level.UNPACKED_blackAreaProb_Zombie, level.UNPACKED_blackAreaProb_Feral, level.UNPACKED_blackAreaProb_Ghost,
                            level.UNPACKED_blackAreaProb_Fire, level.UNPACKED_blackAreaProb_Acid });
                // The expected availabilities are recomputed with the same pattern used to write
                // them, but listed in the unpacked order.
                Assert.Equal(unpackedOrder.Select(f => available(f, false, d)), level.UNPACKED_blockAvailability);
                Assert.Equal(unpackedOrder.Select(f => available(f, true, d)), level.UNPACKED_specialPowerAvailability);
                // Only the hardest difficulty, 3, turns the whole level dark.
                Assert.Equal(d == 3, level.makeLevelAllDark);
            }

            level.unpack(content, 0);
            // Difficulty 0 keeps only the zombie at (10, 11). Difficulty 2 adds the ghost at (20,
            // 21). Difficulty 3 adds a third enemy, another zombie.
            var zombie = Assert.Single(level.UNPACKED_enemies);
            Assert.Equal(sEnemyInfo.EnemyType.zombie, zombie.type);
            Assert.Equal(new Point(10, 11), zombie.startingPosition);
            level.unpack(content, 2);
            Assert.Equal(2, level.UNPACKED_enemies.Count);
            Assert.Equal(sEnemyInfo.EnemyType.ghost, level.UNPACKED_enemies[1].type);
            Assert.Equal(new Point(20, 21), level.UNPACKED_enemies[1].startingPosition);
            level.unpack(content, 3);
            Assert.Equal(sEnemyInfo.EnemyType.zombie, level.UNPACKED_enemies[2].type);
        });
    }

    [Fact]
    public void UnpackWithAMissingImageThrowsBeforeChangingAnything()
    {
        GameThread.Run(game =>
        {
            var content = new ContentManager(game.Services, "Content");
            cPackedLevel level = content.Load<cPackedLevel>(writeLevel("nowhere"));
            // The image "nowhere" has no content, so unpack throws. None of the unpacked fields or
            // the dark flag are set afterwards, so the image is loaded before anything else
            // changes.
            Assert.Throws<ContentLoadException>(() => level.unpack(content, 3));
            Assert.Null(level.UNPACKED_levelImage);
            Assert.Null(level.UNPACKED_blockAvailability);
            Assert.False(level.makeLevelAllDark);
        });
    }
}
