// Stand-in for the XNA Framework 3.1 content loading. In the stand-in's .xnb format each object is
// its type reader's assembly-qualified name followed by that reader's data.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        private Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName + ".xnb");
                if (!File.Exists(path)) throw new ContentLoadException("File not found: " + path);
                using (ContentReader reader = new ContentReader(this, File.OpenRead(path)))
                {
                    loaded[assetName] = asset = reader.ReadObject<T>();
                }
            }
            return (T)asset;
        }
    }

    public class ContentReader : BinaryReader
    {
        internal ContentReader(ContentManager manager, Stream input) : base(input) { ContentManager = manager; }

        public ContentManager ContentManager { get; private set; }

        internal GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }

        public T ReadObject<T>()
        {
            // Real XNA reads a 7-bit encoded index into the header's type reader table, not a
            // reader name written in front of each object. This reader also has no shared
            // resources.
            string readerName = ReadString();
            Type readerType = Type.GetType(readerName);
            if (readerType == null) throw new ContentLoadException("Unknown type reader " + readerName);
            return (T)((ContentTypeReader)Activator.CreateInstance(readerType)).ReadObject(this);
        }
    }

    public abstract class ContentTypeReader
    {
        internal abstract object ReadObject(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        /// <summary>
        /// Every reader here gets default(T) as existingInstance.
        /// </summary>
        internal override object ReadObject(ContentReader input) { return Read(input, default(T)); }

        protected abstract T Read(ContentReader input, T existingInstance);
    }

    internal class EffectReader : ContentTypeReader<Effect>
    {
        protected override Effect Read(ContentReader input, Effect existingInstance)
        {
            return new Effect(input.GraphicsDevice, input.ReadString());
        }
    }

    internal class Texture2DReader : ContentTypeReader<Texture2D>
    {
        protected override Texture2D Read(ContentReader input, Texture2D existingInstance)
        {
            // The real Texture2DReader reads a surface format and mip levels. This one reads only
            // the width, the height and 4-byte colours for a single level.
            int width = input.ReadInt32(), height = input.ReadInt32();
            Color[] pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color(input.ReadByte(), input.ReadByte(), input.ReadByte(), input.ReadByte());
            return new Texture2D(width, height, pixels);
        }
    }

    internal class TextureCubeReader : ContentTypeReader<TextureCube>
    {
        protected override TextureCube Read(ContentReader input, TextureCube existingInstance)
        {
            return new TextureCube(input.ReadInt32());
        }
    }

    // Meshes with their bounding sphere, vertex bytes, 32-bit indices, vertex elements and parts;
    // each part gets a BasicEffect, and the model's Tag follows when present.
    internal class ModelReader : ContentTypeReader<Model>
    {
        /// <summary>
        /// The real ModelReader also reads bones, parent bones and each part's effect. This one
        /// builds meshes without bones and gives each part a new BasicEffect.
        /// </summary>
        protected override Model Read(ContentReader input, Model existingInstance)
        {
            GraphicsDevice device = input.GraphicsDevice;
            Model model = new Model();
            for (int meshCount = input.ReadInt32(); meshCount > 0; meshCount--)
            {
                ModelMesh mesh = new ModelMesh();
                mesh.BoundingSphere = new BoundingSphere(input.ReadVector3(), input.ReadSingle());
                byte[] vertices = input.ReadBytes(input.ReadInt32());
                mesh.VertexBuffer = new VertexBuffer(device, vertices.Length, BufferUsage.WriteOnly);
                mesh.VertexBuffer.SetData(vertices);
                int[] indices = new int[input.ReadInt32()];
                for (int i = 0; i < indices.Length; i++) indices[i] = input.ReadInt32();
                mesh.IndexBuffer = new IndexBuffer(device, typeof(int), indices.Length, BufferUsage.WriteOnly);
                mesh.IndexBuffer.SetData(indices);
                VertexElement[] elements = new VertexElement[input.ReadInt32()];
                for (int i = 0; i < elements.Length; i++)
                    elements[i] = new VertexElement(0, input.ReadInt16(), (VertexElementFormat)input.ReadInt32(), VertexElementMethod.Default, (VertexElementUsage)input.ReadInt32(), 0);
                VertexDeclaration declaration = new VertexDeclaration(device, elements);
                for (int partCount = input.ReadInt32(); partCount > 0; partCount--)
                {
                    mesh.MeshParts.Add(new ModelMeshPart
                    {
                        Effect = new BasicEffect(device, null),
                        VertexDeclaration = declaration,
                        StreamOffset = input.ReadInt32(),
                        VertexStride = input.ReadInt32(),
                        BaseVertex = input.ReadInt32(),
                        NumVertices = input.ReadInt32(),
                        StartIndex = input.ReadInt32(),
                        PrimitiveCount = input.ReadInt32()
                    });
                }
                model.Meshes.Add(mesh);
            }
            if (input.ReadBoolean()) model.Tag = input.ReadObject<object>();
            return model;
        }
    }
}
