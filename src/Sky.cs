/*
 * Draws a textured sky model with the camera's view and projection, and loads that model and
 * texture from content through SkyReader.
 */
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace StarFightorDemo
{
    public class Sky
    {
        public Model Model;
        public Texture Texture;
        public void Draw(PlayerCamera cam)
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect fx in mesh.Effects)
                {
                    // Each effect on the model needs parameters named View, Projection and
                    // Texture; the same texture goes to every mesh.
                    fx.Parameters["View"].SetValue(cam.ViewMatrix);
                    fx.Parameters["Projection"].SetValue(cam.ProjectionMatrix);
                    fx.Parameters["Texture"].SetValue(Texture);
                
                }
                // SaveStateMode.SaveState restores the device's render state after each mesh is
                // drawn, so the sky's settings don't carry over into later draws.
                mesh.Draw(SaveStateMode.SaveState);
            }
        }
    }

    /// <summary>
    /// Reads the sky's model, then its texture.
    /// </summary>
    public class SkyReader : ContentTypeReader<Sky>
    {
        protected override Sky Read(ContentReader input, Sky existingInstance)
        {
            Sky sky = new Sky();
            sky.Model = input.ReadObject<Model>();
            sky.Texture = input.ReadObject<Texture>();
            return sky;
        }
    }
}
