// Stand-in for the XNA content pipeline: writes every asset that the game loads into the given
// Content folder, in the XNA stand-in's .xnb format (each object is its type reader's name, then
// that reader's data). The art is blank placeholders; the terrain is a height-mapped grid.
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentPipeline
{
    static class Builder
    {
        const string Xna = ", Microsoft.Xna.Framework";
        const int GridSize = 33;
        const float GridScale = 32;
        static string root;

        /// <summary>
        /// The XNA Content Pipeline imports and processes source art at build time. This builder
        /// does neither: its only argument is the output folder, and it generates every asset in
        /// code.
        /// </summary>
        static void Main(string[] args)
        {
            root = args[0];
            Terrain();
            foreach (string name in new[] { "grass", "rocks_0", "earth", "heightmap", "grass_NRM", "rocks_NRM", "earth_NRM" })
                Write("Textures/" + name, w => Texture(w, 2, 2, (x, y) => 0));
            // Trees are allowed where the red channel is 255: the half of the terrain with X < 0.
            Write("Textures/treerestriction", w => Texture(w, 64, 64, (x, y) => x < 32 ? 255 : 0));
            Write("effects", w => Effect(w, "MultiTexturedShadowMap"));
            Write("spritebatch", w => Effect(w, "BlurHorizontal"));
            Write("motionblur", w => Effect(w, "MotionBlur"));
            Write("Skybox/skybox", w => Effect(w, "Skybox"));
            Write("Skybox/cube", w => Box(w, 1));
            Write("Skybox/skyboxtexture", w => TextureCube(w));
            Write("Models/tree", w => Box(w, 1));
            Write("Models/lightbody", w => Box(w, 4));
            Write("sky", w =>
            {
                w.Write("StarFightorDemo.SkyReader, StarFightorDemo");
                Box(w, 1);
                TextureCube(w);
            });
            Directory.CreateDirectory(Path.Combine(root, "Audio"));
            // Real XACT engine, wave bank and sound bank files are binary output of the XACT tool.
            // These are text files, and the sound bank file lists one cue name per line.
            File.WriteAllText(Path.Combine(root, "Audio/engine.xgs"), "XACT settings stand-in\n");
            File.WriteAllText(Path.Combine(root, "Audio/Wave Bank.xwb"), "XACT wave bank stand-in\n");
            File.WriteAllText(Path.Combine(root, "Audio/Sound Bank.xsb"), "engine\n");
        }

        static void Write(string name, Action<BinaryWriter> write)
        {
            // Real XNA .xnb files start with a header giving a magic word, the platform, the
            // version and a table of type readers. These files have no header; each object starts
            // with its reader's name.
            string path = Path.Combine(root, name + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                write(w);
        }

        static void Effect(BinaryWriter w, string firstTechnique)
        {
            // A real compiled effect holds shader bytecode. This one holds only the name of its
            // first technique.
            w.Write("Microsoft.Xna.Framework.Content.EffectReader" + Xna);
            w.Write(firstTechnique);
        }

        static void TextureCube(BinaryWriter w)
        {
            w.Write("Microsoft.Xna.Framework.Content.TextureCubeReader" + Xna);
            w.Write(2);
        }

        static void Texture(BinaryWriter w, int width, int height, Func<int, int, int> red)
        {
            w.Write("Microsoft.Xna.Framework.Content.Texture2DReader" + Xna);
            w.Write(width);
            w.Write(height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    w.Write(new byte[] { (byte)red(x, y), 0, 0, 255 });
        }

        // Placeholder hills, with a cliff band (steeper than 50 degrees) between Z = 150 and 350.
        static float Height(float x, float z)
        {
            return 30 * (float)(Math.Sin(x / 130) * Math.Cos(z / 110)) + 300 * Math.Clamp((z - 150) / 200, 0, 1);
        }

        // The terrain: vertices on the HeightMapInfo grid, its Tag the HeightMapInfo itself.
        static void Terrain()
        {
            float start = -(GridSize - 1) / 2 * GridScale;
            float[,] height = new float[GridSize, GridSize];
            for (int i = 0; i < GridSize; i++)
                for (int j = 0; j < GridSize; j++)
                    height[i, j] = Height(start + i * GridScale, start + j * GridScale);
            List<float> vertices = new List<float>();
            float[][] normals = new float[GridSize * GridSize][];
            for (int i = 0; i < GridSize; i++)
                for (int j = 0; j < GridSize; j++)
                {
                    int i0 = Math.Max(i - 1, 0), i1 = Math.Min(i + 1, GridSize - 1);
                    int j0 = Math.Max(j - 1, 0), j1 = Math.Min(j + 1, GridSize - 1);
                    float dx = (height[i1, j] - height[i0, j]) / ((i1 - i0) * GridScale);
                    float dz = (height[i, j1] - height[i, j0]) / ((j1 - j0) * GridScale);
                    float length = (float)Math.Sqrt(dx * dx + 1 + dz * dz);
                    normals[i * GridSize + j] = new[] { -dx / length, 1 / length, -dz / length };
                    vertices.AddRange(new[] { start + i * GridScale, height[i, j], start + j * GridScale });
                    vertices.AddRange(normals[i * GridSize + j]);
                    vertices.AddRange(new[] { (float)i / (GridSize - 1), (float)j / (GridSize - 1) });
                }
            List<int> indices = new List<int>();
            for (int i = 0; i < GridSize - 1; i++)
                for (int j = 0; j < GridSize - 1; j++)
                {
                    int a = i * GridSize + j, b = a + GridSize;
                    indices.AddRange(new[] { a, b, a + 1, b, b + 1, a + 1 });
                }
            Write("Textures/terrainc", w =>
            {
                Model(w, vertices, indices);
                w.Write(true);
                // In the order that HeightMapInfoReader reads it.
                w.Write("StarFightorDemo.HeightMapInfoReader, StarFightorDemo");
                w.Write(GridScale);
                w.Write(GridSize);
                w.Write(GridSize);
                foreach (float h in height)
                    w.Write(h);
                foreach (float[] n in normals)
                    foreach (float c in n)
                        w.Write(c);
            });
        }

        // A box of half-size s: four vertices a face, each face two triangles.
        static void Box(BinaryWriter w, float s)
        {
            List<float> vertices = new List<float>();
            List<int> indices = new List<int>();
            for (int face = 0; face < 6; face++)
            {
                float[] n = new float[3], u = new float[3], v = new float[3];
                n[face % 3] = face < 3 ? 1 : -1;
                u[(face + 1) % 3] = 1;
                v[(face + 2) % 3] = 1;
                int first = vertices.Count / 8;
                for (int corner = 0; corner < 4; corner++)
                {
                    float cu = corner % 2 == 0 ? -1 : 1, cv = corner < 2 ? -1 : 1;
                    for (int k = 0; k < 3; k++)
                        vertices.Add(s * (n[k] + cu * u[k] + cv * v[k]));
                    vertices.AddRange(n);
                    vertices.AddRange(new[] { (cu + 1) / 2, (cv + 1) / 2 });
                }
                indices.AddRange(new[] { first, first + 1, first + 2, first + 1, first + 3, first + 2 });
            }
            Model(w, vertices, indices);
            w.Write(false);
        }

        // One mesh with one part: position, normal and texture coordinate vertices (32 bytes),
        // 32-bit indices as a triangle list.
        static void Model(BinaryWriter w, List<float> vertices, List<int> indices)
        {
            // A real XNA model also stores bones and its effects as shared resources. This one
            // holds a single mesh and no bones.
            w.Write("Microsoft.Xna.Framework.Content.ModelReader" + Xna);
            w.Write(1);
            int count = vertices.Count / 8;
            float[] center = new float[3];
            for (int v = 0; v < count; v++)
                for (int k = 0; k < 3; k++)
                    center[k] += vertices[v * 8 + k] / count;
            double radius = 0;
            for (int v = 0; v < count; v++)
            {
                double d = 0;
                for (int k = 0; k < 3; k++)
                    d += Math.Pow(vertices[v * 8 + k] - center[k], 2);
                radius = Math.Max(radius, Math.Sqrt(d));
            }
            foreach (float c in center)
                w.Write(c);
            w.Write((float)radius);
            w.Write(vertices.Count * 4);
            foreach (float f in vertices)
                w.Write(f);
            w.Write(indices.Count);
            foreach (int i in indices)
                w.Write(i);
            // Elements: offset, format (Vector2 0, Vector3 1) and usage (Position 0, Normal 1,
            // TextureCoordinate 2).
            w.Write(3);
            foreach (int[] e in new[] { new[] { 0, 1, 0 }, new[] { 12, 1, 1 }, new[] { 24, 0, 2 } })
            {
                w.Write((short)e[0]);
                w.Write(e[1]);
                w.Write(e[2]);
            }
            w.Write(1);
            foreach (int value in new[] { 0, 32, 0, count, 0, indices.Count / 3 })
                w.Write(value);
        }
    }
}
