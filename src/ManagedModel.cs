using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace StarFightorDemo
{
    /// <summary>
    /// One placed instance of a container's model. It registers itself in the container's
    /// Instances, which is all that keeps it.
    /// </summary>
    public class ManagedModel
    {
        private ModelContainer container;
        private Matrix modelTranslation;

        public ManagedModel(ref ModelContainer mc, ref GraphicsDevice device)
        {
            container = mc;
            modelTranslation = Matrix.Identity;
            mc.Instances.Add(this);
        }

        /// <summary>
        /// The instance's world transform.
        /// </summary>
        public Matrix ModelTranslation
        {
            get { return modelTranslation; }
            set { modelTranslation = value; }
        }

        /// <summary>
        /// The model's bounding sphere moved by the world transform, for frustum culling.
        /// </summary>
        public BoundingSphere BSphere
        {
            get { return container.BSphere.Transform(modelTranslation); }
        }
    }
}
