// Packs effects written as GLSL into the XNB files that MonoGame's ContentManager loads as Effect:
// an XNB wrapping MGFX bytes (version 10, profile 0 = OpenGL). Run as an MSBuild task by
// EffectBuilder.targets. Each effect is an XML file: its parameters, its shaders (GLSL bodies,
// with the uniforms, samplers and vertex attributes that each uses) and its techniques and passes.
// The builder declares each shader's uniforms and defines every parameter under its own name, so
// the GLSL reads World, pixelPass, BlurWeights(i) and so on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class EffectBuilder : Task
{
    [Required]
    public ITaskItem[] Sources { get; set; }

    [Required]
    public string OutputDirectory { get; set; }

    /// <summary>
    /// Each source is built and written on its own. An exception anywhere in one is logged with
    /// that source's path and the loop moves on to the next. The task returns false if any error
    /// was logged through Log.
    /// </summary>
    public override bool Execute()
    {
        foreach (ITaskItem source in Sources)
        {
            string path = source.GetMetadata("FullPath");
            try
            {
                byte[] mgfx = BuildMgfx(XDocument.Load(path).Root);
                // The output takes the source's file name, so Effects/Blur.xml becomes Blur.xnb in
                // OutputDirectory. Two sources with the same file name in different folders write
                // the same file, and the later one remains.
                string output = Path.Combine(OutputDirectory, Path.GetFileNameWithoutExtension(path) + ".xnb");
                Directory.CreateDirectory(OutputDirectory);
                File.WriteAllBytes(output, WrapInXnb(mgfx));
            }
            catch (Exception e)
            {
                Log.LogError("{0}: {1}", path, e.Message);
            }
        }
        return !Log.HasLoggedErrors;
    }

    /// <summary>
    /// One effect parameter as declared in the XML. Index is its position among the Parameter
    /// elements, and constant buffers, samplers and the parameter list refer to it by that number.
    /// </summary>
    class Parameter
    {
        public int Index;
        public string Name;
        public string Type;
        /// <summary>
        /// 0 means a single value; a positive Count makes an array of that many elements.
        /// </summary>
        public int Count;
        public float[] Value;
        public bool IsTexture { get { return Type == "texture"; } }
        public bool IsMatrix { get { return Type == "float4x4"; } }
        /// <summary>
        /// Sizes come from the digit after "float": float3 gives '3' - '0' = 3. Plain float gives 1
        /// and float4x4 gives 4.
        /// </summary>
        public int Columns { get { return IsMatrix ? 4 : Type == "float" ? 1 : Type[5] - '0'; } }
        /// <summary>
        /// Counts the vec4 registers taken. Every non-matrix value fills a whole register whatever
        /// its columns, and a matrix fills four. So float2 takes 1, a float array of Count 5 takes
        /// 5, float4x4 takes 4 and a float4x4 array of Count 3 takes 12.
        /// </summary>
        public int Registers { get { return (IsMatrix ? 4 : 1) * Math.Max(Count, 1); } }
    }

    static byte[] BuildMgfx(XElement effect)
    {
        // Missing attributes fall back: Count to 0 (not an array) and Value to an empty array,
        // which WriteParameter pads with zeros.
        List<Parameter> parameters = effect.Elements("Parameter").Select((p, i) => new Parameter
        {
            Index = i,
            Name = (string)p.Attribute("Name"),
            Type = (string)p.Attribute("Type"),
            Count = (int?)p.Attribute("Count") ?? 0,
            Value = ((string)p.Attribute("Value") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray(),
        }).ToList();
        // Looks a parameter up by exact name, and the first match wins. An unknown name throws,
        // which Execute reports as an error for this effect.
        Func<string, Parameter> find = name => parameters.FirstOrDefault(p => p.Name == name) ?? throw new Exception("no parameter " + name);
        List<XElement> shaders = effect.Elements("Shader").ToList();

        var body = new MemoryStream();
        var w = new BinaryWriter(body);

        // Constant buffers: one a shader that has uniforms, its parameters one after another in
        // vec4 registers.
        var buffers = new List<List<Parameter>>();
        // Shaders without uniforms get no entry and no buffer. Buffer numbers therefore count only
        // the shaders that have uniforms, in document order.
        var bufferOfShader = new Dictionary<XElement, int>();
        foreach (XElement shader in shaders)
        {
            List<Parameter> uniforms = Words(shader, "Uniforms").Select(find).ToList();
            if (uniforms.Count == 0)
                continue;
            bufferOfShader[shader] = buffers.Count;
            buffers.Add(uniforms);
        }
        // Each buffer record holds its name, its size in bytes, its parameter count, then each
        // parameter's index and byte offset. For example, World (float4x4) then pixelPass (float2)
        // gives size (4 + 1) * 16 = 80, with offsets 0 and 64.
        w.Write(buffers.Count);
        for (int b = 0; b < buffers.Count; b++)
        {
            // Reverse lookup from buffer number to shader, used only for the stage prefix. Every
            // vertex buffer is therefore named vs_uniforms_vec4 and every pixel one
            // ps_uniforms_vec4.
            XElement shader = bufferOfShader.First(s => s.Value == b).Key;
            w.Write(Prefix(shader) + "_uniforms_vec4");
            w.Write((short)(buffers[b].Sum(p => p.Registers) * 16));
            w.Write(buffers[b].Count);
            int register = 0;
            foreach (Parameter p in buffers[b])
            {
                w.Write(p.Index);
                w.Write((ushort)(register * 16));
                // These offsets must advance exactly as the register count in the GLSL macros
                // below does. Otherwise values land where the shader does not read them.
                register += p.Registers;
            }
        }

        // A shader's position in this list is the number that passes refer to it by.
        w.Write(shaders.Count);
        foreach (XElement shader in shaders)
        {
            bool vertex = (string)shader.Attribute("Stage") == "vertex";
            string prefix = Prefix(shader);
            // The precision lines only apply under OpenGL ES, where GL_ES is defined.
            var glsl = new StringBuilder("#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n");
            int cbuffer;
            if (bufferOfShader.TryGetValue(shader, out cbuffer))
            {
                List<Parameter> uniforms = buffers[cbuffer];
                string array = prefix + "_uniforms_vec4";
                // The array length in registers equals the buffer size written above divided by
                // 16.
                glsl.AppendFormat("uniform vec4 {0}[{1}];\n", array, uniforms.Sum(p => p.Registers));
                int register = 0;
                foreach (Parameter p in uniforms)
                {
                    // Arrays become macros taking i. A float array at register 4 gives "4 + (i)",
                    // so BlurWeights(2) expands to ps_uniforms_vec4[4 + (2)].x. A matrix array at
                    // register 0 gives "0 + 4 * (i)" because each element spans four registers.
                    string index = p.Count > 0 ? register + " + " + (p.IsMatrix ? "4 * " : "") + "(i)" : register.ToString();
                    // The swizzle keeps the first Columns components, e.g. ".xy" for float2.
                    string swizzle = p.IsMatrix ? "" : "." + "xyzw".Substring(0, p.Columns);
                    // A matrix is rebuilt from four consecutive registers, each vec4 becoming one
                    // column of the mat4.
                    string value = p.IsMatrix
                        ? string.Format("mat4({0}[{1}], {0}[{1} + 1], {0}[{1} + 2], {0}[{1} + 3])", array, index)
                        : array + "[" + index + "]" + swizzle;
                    glsl.AppendFormat("#define {0}{1} {2}\n", p.Name, p.Count > 0 ? "(i)" : "", value);
                    register += p.Registers;
                }
            }
            // posFixup is the uniform name that MonoGame's OpenGL backend sets for vertex shaders.
            // The GLSL body is what applies it.
            if (vertex)
                glsl.Append("uniform vec4 posFixup;\n");
            // Samplers are written as name:parameter words. The part after the colon names the
            // texture parameter whose index is written for the sampler below.
            List<string[]> samplers = Words(shader, "Samplers").Select(s => s.Split(':')).ToList();
            foreach (string[] sampler in samplers)
                glsl.AppendFormat("uniform sampler2D {0};\n", sampler[0]);
            // Attributes are written as name:usage:index words, e.g. pos:Position:0, and each is
            // declared as a vec4.
            List<string[]> attributes = Words(shader, "Attributes").Select(s => s.Split(':')).ToList();
            foreach (string[] attribute in attributes)
                glsl.AppendFormat("attribute vec4 {0};\n", attribute[0]);
            // The body follows all declarations and macros so it can use them. Trim drops the
            // element's surrounding whitespace.
            glsl.Append(shader.Value.Trim()).Append('\n');

            // Encoding.ASCII turns any non-ASCII character in the GLSL into '?'.
            byte[] code = Encoding.ASCII.GetBytes(glsl.ToString());
            w.Write(vertex);
            w.Write(code.Length);
            w.Write(code);
            w.Write((byte)samplers.Count);
            for (int s = 0; s < samplers.Count; s++)
            {
                w.Write((byte)0);                 // sampler 2D
                w.Write((byte)s);                 // texture slot
                w.Write((byte)s);                 // sampler slot
                w.Write(false);                   // no sampler state of its own
                // Texture and sampler slots are the sampler's position in the Samplers list, so
                // the first sampler listed uses slot 0.
                w.Write(samplers[s][0]);
                w.Write((byte)find(samplers[s][1]).Index);
            }
            // A shader refers to at most one buffer: a count of 1 then its number, or a count of
            // 0. cbuffer was set by the TryGetValue above for this same shader.
            if (bufferOfShader.ContainsKey(shader))
            {
                w.Write((byte)1);
                w.Write((byte)cbuffer);
            }
            else
            {
                w.Write((byte)0);
            }
            w.Write((byte)attributes.Count);
            foreach (string[] attribute in attributes)
            {
                w.Write(attribute[0]);
                // The usage byte is the name's position in Usage, from Position 0 to BlendWeight
                // 7. Enum.Parse is case-sensitive and throws on any other name.
                w.Write((byte)(Usage)Enum.Parse(typeof(Usage), attribute[1]));
                w.Write(byte.Parse(attribute[2]));
                w.Write((short)0);
            }
        }

        // Parameters are written in declaration order, so each one's place here matches its Index.
        w.Write(parameters.Count);
        foreach (Parameter p in parameters)
        {
            if (p.Count == 0)
            {
                WriteParameter(w, p, p.Name);
                continue;
            }
            // An array is written as a header with the same class mapping as WriteParameter, then
            // its element count, then one nameless record per element. Every element takes its
            // initial value from the start of the same Value.
            w.Write((byte)(p.IsMatrix ? 2 : p.Columns == 1 ? 0 : 1));
            w.Write((byte)3);
            w.Write(p.Name);
            w.Write("");
            w.Write(0);
            w.Write((byte)(p.IsMatrix ? 4 : 1));
            w.Write((byte)p.Columns);
            w.Write(p.Count);
            for (int e = 0; e < p.Count; e++)
                WriteParameter(w, p, "");
            w.Write(0);
        }

        List<XElement> techniques = effect.Elements("Technique").ToList();
        w.Write(techniques.Count);
        foreach (XElement technique in techniques)
        {
            w.Write((string)technique.Attribute("Name"));
            w.Write(0);
            List<XElement> passes = technique.Elements("Pass").ToList();
            w.Write(passes.Count);
            foreach (XElement pass in passes)
            {
                w.Write((string)pass.Attribute("Name"));
                w.Write(0);
                // FindIndex gives -1 when no shader carries the name. A pass without the attribute
                // compares null and matches the first shader that has no Name.
                w.Write(shaders.FindIndex(s => (string)s.Attribute("Name") == (string)pass.Attribute("Vertex")));
                w.Write(shaders.FindIndex(s => (string)s.Attribute("Name") == (string)pass.Attribute("Pixel")));
                w.Write(false);                   // blend, depth-stencil and rasterizer states:
                w.Write(false);                   // the pass keeps the device's own
                w.Write(false);
            }
        }
        // The closing marker is part of the body, so it is hashed into the key too.
        w.Write(Encoding.ASCII.GetBytes("MGFX"));

        byte[] effectBody = body.ToArray();
        var mgfx = new MemoryStream();
        var m = new BinaryWriter(mgfx);
        m.Write(Encoding.ASCII.GetBytes("MGFX"));
        m.Write((byte)10);
        m.Write((byte)0);
        m.Write(Key(effectBody));
        m.Write(effectBody);
        return mgfx.ToArray();
    }

    // One parameter that is not an array: class, type, name, semantic, no annotations, rows,
    // columns, no elements or members, then its initial value.
    static void WriteParameter(BinaryWriter w, Parameter p, string name)
    {
        // A texture writes zero rows and columns and no value.
        if (p.IsTexture)
        {
            w.Write((byte)3);                     // object
            w.Write((byte)7);                     // texture 2D
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(0);
            w.Write(0);
            return;
        }
        int rows = p.IsMatrix ? 4 : 1;
        w.Write((byte)(p.IsMatrix ? 2 : p.Columns == 1 ? 0 : 1));
        w.Write((byte)3);                         // single
        w.Write(name);
        w.Write("");
        w.Write(0);
        w.Write((byte)rows);
        w.Write((byte)p.Columns);
        w.Write(0);
        w.Write(0);
        // Writes rows × columns floats from Value in order, padding with zeros and ignoring
        // extras. A float3 with Value "1 2" writes 1, 2, 0, and a float4x4 takes 16 values.
        for (int i = 0; i < rows * p.Columns; i++)
            w.Write(i < p.Value.Length ? p.Value[i] : 0f);
    }

    enum Usage { Position, Color, TextureCoordinate, Normal, Binormal, Tangent, BlendIndices, BlendWeight }

    static string Prefix(XElement shader)
    {
        // Any Stage other than "vertex", a missing one included, counts as pixel, as it does where
        // the stage flag is written.
        return (string)shader.Attribute("Stage") == "vertex" ? "vs" : "ps";
    }

    static IEnumerable<string> Words(XElement element, string attribute)
    {
        // A missing attribute yields no words, and words may be spread over several lines in the
        // XML.
        return ((string)element.Attribute(attribute) ?? "").Split(new[] { ' ', '\n', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
    }

    // The device caches effects by this key, so it follows the effect's bytes.
    static int Key(byte[] data)
    {
        // unchecked lets the multiply wrap in 32 bits and lets 2166136261, which exceeds
        // int.MaxValue, be cast to int. This is 32-bit FNV-1a.
        unchecked
        {
            int hash = (int)2166136261;
            foreach (byte b in data)
                hash = (hash ^ b) * 16777619;
            return hash;
        }
    }

    // XNB for DesktopGL, uncompressed, with the one type reader that reads an Effect.
    static byte[] WrapInXnb(byte[] mgfx)
    {
        var content = new MemoryStream();
        var w = new BinaryWriter(content);
        w.Write((byte)1);                         // one type reader
        w.Write("Microsoft.Xna.Framework.Content.EffectReader");
        w.Write(0);
        w.Write((byte)0);                         // no shared resources
        w.Write((byte)1);                         // the object, read by reader 1
        w.Write(mgfx.Length);
        w.Write(mgfx);

        var xnb = new MemoryStream();
        var x = new BinaryWriter(xnb);
        x.Write(Encoding.ASCII.GetBytes("XNBd"));
        // 5 is the XNB format version, and a flags byte of 0 means no compression.
        x.Write((byte)5);
        x.Write((byte)0);
        // The size counts the whole file: 4 bytes of magic, 1 of version, 1 of flags and 4 of this
        // size make the 10, plus the content.
        x.Write((int)(10 + content.Length));
        x.Write(content.ToArray());
        return xnb.ToArray();
    }
}
