// Stand-in for the XNA Framework 3.1 effects, models and sprite batch: parameters and techniques
// exist on first use and keep what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred, Texture }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }

    public class EffectPool
    {
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            // Every technique has one pass whatever its name, whereas in XNA the passes come from
            // the compiled effect.
            Passes = new List<EffectPass> { new EffectPass() };
        }

        public string Name { get; private set; }
        public List<EffectPass> Passes { get; private set; }
    }

    public class EffectParameter
    {
        private object value;

        public void SetValue(bool v) { value = v; }
        public void SetValue(float v) { value = v; }
        public void SetValue(Vector2 v) { value = v; }
        public void SetValue(Vector3 v) { value = v; }
        public void SetValue(Matrix v) { value = v; }
        public void SetValue(Texture v) { value = v; }
        public void SetValue(float[] v) { value = v.Clone(); }
        public void SetValue(Vector2[] v) { value = v.Clone(); }
        public void SetValue(Vector3[] v) { value = v.Clone(); }
        public void SetValue(Matrix[] v) { value = v.Clone(); }

        public float GetValueSingle() { return (float)value; }
        public Vector2 GetValueVector2() { return (Vector2)value; }
        public Vector3 GetValueVector3() { return (Vector3)value; }
        public Matrix GetValueMatrix() { return (Matrix)value; }
        public Texture2D GetValueTexture2D() { return (Texture2D)value; }
        public Vector2[] GetValueVector2Array(int count) { return ((Vector2[])value).Take(count).ToArray(); }
        public Matrix[] GetValueMatrixArray(int count) { return ((Matrix[])value).Take(count).ToArray(); }

        internal EffectParameter Clone() { return (EffectParameter)MemberwiseClone(); }
    }

    public class Named<T> where T : class
    {
        internal Dictionary<string, T> Items = new Dictionary<string, T>();
        private Func<string, T> create;

        internal Named(Func<string, T> create) { this.create = create; }

        /// <summary>
        /// An unknown name makes and keeps a new item here, so a misspelt name quietly gives a
        /// fresh parameter or technique, unlike XNA, which returns null for a name the effect does
        /// not define.
        /// </summary>
        public T this[string name]
        {
            get
            {
                T item;
                if (!Items.TryGetValue(name, out item)) Items[name] = item = create(name);
                return item;
            }
        }
    }

    public class Effect
    {
        internal Effect(GraphicsDevice graphicsDevice, string firstTechnique)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new Named<EffectParameter>(name => new EffectParameter());
            Techniques = new Named<EffectTechnique>(name => new EffectTechnique(name));
            CurrentTechnique = Techniques[firstTechnique];
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public Named<EffectParameter> Parameters { get; private set; }
        public Named<EffectTechnique> Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }

        public Effect Clone(GraphicsDevice device)
        {
            Effect clone = new Effect(device, CurrentTechnique.Name);
            foreach (var p in Parameters.Items) clone.Parameters.Items[p.Key] = p.Value.Clone();
            return clone;
        }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) : base(device, "BasicEffect") { }

        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public float Alpha { get; set; }
        public Matrix World { get { return Parameters["World"].GetValueMatrix(); } set { Parameters["World"].SetValue(value); } }
        public Matrix View { get { return Parameters["View"].GetValueMatrix(); } set { Parameters["View"].SetValue(value); } }
        public Matrix Projection { get { return Parameters["Projection"].GetValueMatrix(); } set { Parameters["Projection"].SetValue(value); } }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; internal set; }
        public int PrimitiveCount { get; internal set; }
    }

    public class ModelMesh
    {
        internal ModelMesh() { MeshParts = new List<ModelMeshPart>(); }

        public BoundingSphere BoundingSphere { get; internal set; }
        public VertexBuffer VertexBuffer { get; internal set; }
        public IndexBuffer IndexBuffer { get; internal set; }
        public List<ModelMeshPart> MeshParts { get; private set; }
        public List<Effect> Effects { get { return MeshParts.Select(p => p.Effect).Distinct().ToList(); } }

        // Runs each part's current technique's passes; the renderer draws nothing.
        public void Draw(SaveStateMode saveStateMode)
        {
            foreach (ModelMeshPart part in MeshParts)
            {
                part.Effect.Begin();
                foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    pass.End();
                }
                part.Effect.End();
            }
        }
    }

    public class Model
    {
        internal Model() { Meshes = new List<ModelMesh>(); }

        public List<ModelMesh> Meshes { get; private set; }
        public object Tag { get; set; }
    }

    public class SpriteBatch : IDisposable
    {
        private bool begun;

        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// All three arguments are ignored, and a second Begin before End is accepted here, unlike
        /// XNA, which throws InvalidOperationException.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { begun = true; }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (!begun) throw new InvalidOperationException("Begin must be called before Draw.");
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, new Rectangle(), color);
        }

        /// <summary>
        /// End without a Begin is accepted here, unlike XNA, which throws
        /// InvalidOperationException.
        /// </summary>
        public void End() { begun = false; }

        public void Dispose() { }
    }
}
