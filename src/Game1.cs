/*
 * Builds the demo scene once in LoadContent, then each frame moves the camera and renders the
 * scene. LoadContent loads the shared effect and the SceneManager, places the camera 60 units
 * above the terrain height at the origin, and adds one light and a container of trees. It then
 * opens the audio banks that InputControls plays from. Update lets exactly one driver move the
 * camera each frame, and Draw runs the scene's render passes in a fixed order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace StarFightorDemo
{
    /// <summary>
    /// Builds the scene and flies the camera over it, steered by gamepad, keyboard and mouse, or
    /// along a timed keyframe path.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        GraphicsDevice device;
        Effect effect;
        internal SceneManager scene;
        internal PlayerCamera camera;
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        InputControls controls;
        bool flyPath;

        public Game1(bool flyPath)
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            this.flyPath = flyPath;
        }

        protected override void LoadContent()
        {
            device = GraphicsDevice;
            effect = Content.Load<Effect>("effects");
            scene = new SceneManager(ref device, Content, ref effect);

            camera = new PlayerCamera(device.Viewport.AspectRatio);
            // The camera gets its position before setupCamera runs. It must exist before the Light
            // is made, because the light keeps it to draw its body with the camera's view.
            camera.Camerapos = new Vector3(0, scene.HeightMapInfo.getHeight(Vector3.Zero) + 60, 0);
            camera.setupCamera();

            Vector2 size = scene.Terrain.getterrainsize();
            // The light's fixed area is a sphere at the origin whose radius is half the length of
            // the terrain size vector; a size of 512 by 512 gives a length of about 724 and so a
            // radius of about 362.
            scene.addLight(new Light(new Vector3(-1, -1, -1), new BoundingSphere(Vector3.Zero, size.Length() / 2), Content.Load<Model>("Models/lightbody"), camera));

            ModelContainer trees = new ModelContainer(Content.Load<Model>("Models/tree"), 1, ref effect);
            Plants plants = new Plants(ref scene, scene.HeightMapInfo, scene.Terrain);
            plants.settreerestriction("Textures/treerestriction", Content);
            plants.placetrees(trees, 128, Vector3.One, false, ref device);
            scene.addModelContainer(trees);

            audioEngine = new AudioEngine("Content/Audio/engine.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Audio/Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Audio/Sound Bank.xsb");
            // The sound bank has to be loaded before this line, since InputControls takes it in
            // its constructor.
            controls = new InputControls(ref camera, ref device, ref soundBank);
            controls.initMouse();

            if (flyPath)
            {
                camera.addPair = new CameraPathValuePair(0, 0, 0, 0, 0, 0, 0, -1.5f);
                camera.addPair = new CameraPathValuePair(0, 4, 0, 0.01f, 0, 0, 0, -1.5f);
                camera.addPair = new CameraPathValuePair(0, 8, 0, 0, -0.005f, 0.01f, 0.5f, -1f);
                camera.addPair = new CameraPathValuePair(0, 12, 0, 0, 0, 0, 0, 0);
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();
            float timeDiff = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Precedence runs from the keyframe path, to a connected gamepad, to keyboard and
            // mouse.
            if (flyPath)
                camera.updateMovement(gameTime);
            else if (GamePad.GetState(PlayerIndex.One).IsConnected)
                controls.processControllerInput(timeDiff);
            else
            {
                controls.invoke();
                controls.processMouseInput(timeDiff);
            }
            Window.Title = camera.CameraInfo();
            camera.updateCamera();
            audioEngine.Update();
        }

        protected override void Draw(GameTime gameTime)
        {
            // The passes run in this order because later passes use the results of earlier ones:
            // models draw into the screen map with the shadow map, and the final scene draws them
            // with the blur map. The light's body is drawn last, over the scene.
            scene.generateShadowMap(camera);
            scene.generateScreenMap(ref camera, ref device);
            scene.generateBlurMap(ref camera, ref device);
            scene.drawScene(ref camera, ref device);
            scene.drawLightRep();
        }
    }
}
