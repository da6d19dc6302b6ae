/*
 * Draws a cube-textured box that moves with the camera, so it always surrounds the viewer. The
 * constructor loads the box, its effect and its cube texture, and puts the skybox effect on every
 * mesh part. Because of that, Draw can fill in the effect parameters through mesh.Effects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace StarFightorDemo
{
    /// <summary>
    /// A box with a cube texture, drawn centred on the camera.
    /// </summary>
    public class Skybox
    {
        private Model skyboxModel;
        private Effect skyboxEffect;
        private TextureCube skyboxTexture;

        public Skybox(ContentManager content)
        {
            skyboxModel = content.Load<Model>("Skybox/cube");
            skyboxEffect = content.Load<Effect>("Skybox/skybox");
            skyboxTexture = content.Load<TextureCube>("Skybox/skyboxtexture");
            foreach (ModelMesh mesh in skyboxModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = skyboxEffect;
                }
            }
        }

        public void Draw(PlayerCamera cam)
        {
            foreach (ModelMesh mesh in skyboxModel.Meshes)
            {
                foreach (Effect fx in mesh.Effects)
                {
                    // The world transform is only a translation to the camera position. Camera
                    // rotation still shows through the view matrix, but moving the camera never
                    // brings the box closer.
                    fx.Parameters["World"].SetValue(Matrix.CreateTranslation(cam.Camerapos));
                    fx.Parameters["View"].SetValue(cam.ViewMatrix);
                    fx.Parameters["Projection"].SetValue(cam.ProjectionMatrix);
                    fx.Parameters["SkyBoxTexture"].SetValue(skyboxTexture);
                }
                mesh.Draw(SaveStateMode.SaveState);
            }
        }
    }
}
