using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace StarFightorDemo
{
    /// <summary>
    /// A directional light with the orthographic view-projection that its shadow map is drawn
    /// with, and a body model drawn where the light is.
    /// </summary>
    public class Light
    {
        private Vector3 lightDirection;
        private Vector3 position;
        private BoundingSphere area;
        private Matrix lightsViewProjectionMatrix;
        private Model body;
        private PlayerCamera camera;

        /// <summary>
        /// The area is what the static light's projection covers; the body is drawn with the
        /// camera's view and projection.
        /// </summary>
        public Light(Vector3 direction, BoundingSphere area, Model body, PlayerCamera cam)
        {
            this.lightDirection = Vector3.Normalize(direction);
            this.area = area;
            this.body = body;
            this.camera = cam;
            setViewProjection(area);
        }

        public Vector3 LightDirection
        {
            get { return lightDirection; }
        }

        public Matrix LightsViewProjectionMatrix
        {
            get { return lightsViewProjectionMatrix; }
        }

        /// <summary>
        /// Fits the projection around the camera's view frustum, so the shadows follow the camera.
        /// </summary>
        public void CreateLightViewProjectionMatrix(PlayerCamera cam)
        {
            Vector3[] corners = new BoundingFrustum(cam.ViewProjectionMatrix).GetCorners();
            Vector3 center = Vector3.Zero;
            foreach (Vector3 corner in corners)
            {
                center += corner;
            }
            center /= corners.Length;
            float radius = 0;
            foreach (Vector3 corner in corners)
            {
                radius = Math.Max(radius, Vector3.Distance(corner, center));
            }
            setViewProjection(new BoundingSphere(center, radius));
        }

        /// <summary>
        /// Uses the fixed projection over the light's area, so the shadow stays put as the camera
        /// moves.
        /// </summary>
        public void CreateLightViewProjectionMatrixStaticLight(PlayerCamera cam)
        {
            setViewProjection(area);
        }

        // The light looks along its direction at the sphere's centre from the sphere's edge.
        private void setViewProjection(BoundingSphere covered)
        {
            position = covered.Center - lightDirection * covered.Radius;
            Matrix view = Matrix.CreateLookAt(position, covered.Center, Vector3.Up);
            lightsViewProjectionMatrix = view * Matrix.CreateOrthographic(2 * covered.Radius, 2 * covered.Radius, 0, 2 * covered.Radius);
        }

        /// <summary>
        /// Draws the light's body where the light is.
        /// </summary>
        public void DrawRepresentation()
        {
            foreach (ModelMesh mesh in body.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = Matrix.CreateTranslation(position);
                    effect.View = camera.ViewMatrix;
                    effect.Projection = camera.ProjectionMatrix;
                }
                mesh.Draw(SaveStateMode.SaveState);
            }
        }
    }
}
