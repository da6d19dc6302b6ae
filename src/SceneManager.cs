/*
 * Owns the scene's models, its lights (addLight accepts four at most), the terrain and the sky,
 * and renders them through a chain of off-screen passes that depend on each other in order.
 * generateShadowMap renders from lightList[0] into a 3072-square float target. generateScreenMap
 * reads that shadow map. generateBlurMap or generateBlurMapXBOX then blur the screen map in two
 * separable Gaussian passes, and draw and drawSI hand the blurred texture to every model and the
 * terrain. drawScene renders colour and velocity into two targets at once and blends them with the
 * previous call's velocity. Each pass swaps in its own depth buffer and puts the device's back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace StarFightorDemo
{
    public class SceneManager
    {
        /// <summary>
        /// Edge length in texels of the square shadow map target and its depth buffer.
        /// drawShadowMap scales it by 0.2, to about 614 pixels.
        /// </summary>
        private const int renderTargetSize = 3072;
        /// <summary>
        /// Read only by drawLightRep.
        /// </summary>
        private bool showLights = true;
        /// <summary>
        /// Chooses between the Skybox (true) and the loaded Sky (false) as the last step of draw
        /// and drawSI.
        /// </summary>
        private bool cubicEnv = true;
        /// <summary>
        /// True makes generateShadowMap build lightList[0]'s matrix with
        /// CreateLightViewProjectionMatrix; false uses CreateLightViewProjectionMatrixStaticLight.
        /// </summary>
        private bool dynamicShadows = true;

        #region Graphic Stuff
        #region Members
        #region Render Targets
        /// <summary>
        /// Every container here is drawn by draw, drawSI, the shadow pass and the screen-map pass,
        /// and is toggled by switchMotionBlur.
        /// </summary>
        private List<ModelContainer> mContList;
        /// <summary>
        /// Index 0 is the light used by the shadow and screen-map passes; the whole list goes to
        /// the main draws and drawLightRep.
        /// </summary>
        private List<Light> lightList;
        /// <summary>
        /// Shadow map target: a single-channel float surface, renderTargetSize square, paired with
        /// shadowDepthBuffer.
        /// </summary>
        private RenderTarget2D renderTarget;
        private RenderTarget2D screenMapRenderTarget;
        private RenderTarget2D blurredHMapRenderTarget;
        private RenderTarget2D blurredMapRenderTarget;
        //MotionBlur
        private RenderTarget2D motionBlurRenderTarget;
        /// <summary>
        /// Bound as the second simultaneous target in generateMotionBlur; its Rgba64 texture is
        /// read back as the velocity map.
        /// </summary>
        private RenderTarget2D motionBlurRenderTargetDepth;
        /// <summary>
        /// Output of the MotionBlur pass, which drawScene puts on screen.
        /// </summary>
        private RenderTarget2D motionBlured;
        #endregion
        #region Output
        private Effect currentEffect;
        private SpriteBatch sprite;
        private ContentManager content;
        
        /// <summary>
        /// Filled by GenerateGaussianOffsets. Slot 0 is the centre, odd slots hold positive offsets
        /// and even slots negative ones. Both blur directions share these arrays, so they hold
        /// whichever direction was generated last.
        /// </summary>
        private Vector2[] gSampleOffsets;
        private float[] gSampleWeights;

        /// <summary>
        /// Cached from PresentationParameters in the constructor and in recreateRenderTargets.
        /// Every full-screen sprite draw stretches to this rectangle.
        /// </summary>
        private int backBufferWidth, backBufferHeight;

        private GraphicsDevice dev;
        private Terrain terrainrep;

        //Depth and Stencil
        private DepthStencilBuffer shadowDepthBuffer;
        /// <summary>
        /// Together with shadowDepthBuffer, each off-screen pass has a depth buffer of its own
        /// target's size. This matters most for the 3072-square shadow target, which differs from
        /// the back buffer that the device's own buffer matches.
        /// </summary>
        private DepthStencilBuffer screenMapDepthBuffer;
        private DepthStencilBuffer blurMapDepthBufferH;
        private DepthStencilBuffer blurMapDepthBuffer;
        private DepthStencilBuffer motionBlurDepthBuffer;
        private DepthStencilBuffer motionBluredDepthBuffer;

        /// <summary>
        /// Each field is reassigned from its target's GetTexture at the end of the matching pass
        /// and read by the passes that follow.
        /// </summary>
        private Texture2D shadowMap;
        private Texture2D screenMap;
        private Texture2D blurredHScreenMap;
        private Texture2D blurredScreenMap;
        //MotionBlur
        private Texture2D motionBlurMap;
        /// <summary>
        /// Velocity maps of the current and previous generateMotionBlur call; the Old field takes
        /// the value the current one held before being overwritten.
        /// </summary>
        private Texture2D motionBlurVelocity;
        private Texture2D motionBlurVelocityOld;
        private Texture2D motionBluredScreen;

        #endregion

        #region Skybox and associated
        private Skybox skybox;
        #endregion

        private Model terrain;
        private DisplayNormals displaynormals;
        /// <summary>
        /// Taken from the terrain model's Tag in the constructor.
        /// </summary>
        private HeightMapInfo hmInfo;

        private Sky sky;
        #endregion

        #region Accessors

        public bool DynamicShadows
        {
            set { dynamicShadows = value; }
            get { return dynamicShadows; }
        }

        public bool ShowLights
        {
            set { showLights = value; }
            get { return showLights; }
        }

        public bool CubicEnv
        {
            set { cubicEnv = value; }
            get { return cubicEnv; }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so changes made through it reach every pass.
        /// </summary>
        public List<Light> GetLightList
        {
            get { return lightList; }
        }

        public Terrain Terrain { get { return terrainrep; } }

        public HeightMapInfo HeightMapInfo { get { return hmInfo; } }

        /// <summary>
        /// Null until generateBlurMap or generateBlurMapXBOX has run once.
        /// </summary>
        public Texture2D getBluredScreenMap { get { return blurredScreenMap; } }
        #endregion

        #region methods
        /// <summary>
        /// Constructor of scene manager.
        /// Sets up all of the rendering stuff and the light model.
        /// </summary>
        /// <param name="device">Location of the graphics device.</param>
        public SceneManager(ref GraphicsDevice device, ContentManager content, ref Effect effect)
        {
            // The back buffer size read here sizes every screen-space target and depth buffer
            // below; recreateRenderTargets repeats this part.
            dev = device;
            PresentationParameters presentation = dev.PresentationParameters;
            backBufferHeight = presentation.BackBufferHeight;
            backBufferWidth = presentation.BackBufferWidth;

            this.content = content;

            skybox = new Skybox(content);
            #region Render Targets Initializing
            //MotionBlur
            blurredHMapRenderTarget = new RenderTarget2D(device, backBufferWidth, backBufferHeight, 1, device.DisplayMode.Format);
            blurredMapRenderTarget = new RenderTarget2D(device, backBufferWidth, backBufferHeight, 1, device.DisplayMode.Format);
            screenMapRenderTarget = new RenderTarget2D(device, backBufferWidth, backBufferHeight, 1, device.DisplayMode.Format);
            motionBlurRenderTarget = new RenderTarget2D(device, backBufferWidth, backBufferHeight, 1, device.DisplayMode.Format);
            // Only this screen-sized target uses Rgba64 instead of the display format; it receives
            // the velocity output.
            motionBlurRenderTargetDepth = new RenderTarget2D(device, backBufferWidth, backBufferHeight, 1, SurfaceFormat.Rgba64);
            motionBlured = new RenderTarget2D(device, backBufferWidth, backBufferHeight, 1, device.DisplayMode.Format);

            // The shadow target ignores the back buffer size; SurfaceFormat.Single stores one
            // 32-bit float per texel.
            renderTarget = new RenderTarget2D(device, renderTargetSize, renderTargetSize, 1, SurfaceFormat.Single);
            #endregion
            sprite = new SpriteBatch(dev);
            // 15 taps: one centre sample plus seven pairs at ±1, ±3, ..., ±13 texels.
            gSampleOffsets = new Vector2[15];
            gSampleWeights = new float[15];

            // Both calls write into the same two arrays, so each blur pass generates its own
            // direction's offsets again before it hands them on.
            GenerateGaussianOffsets(false, new Vector2(1.0f / presentation.BackBufferWidth, 1.0f / presentation.BackBufferHeight));
            GenerateGaussianOffsets(true, new Vector2(1.0f / presentation.BackBufferWidth, 1.0f / presentation.BackBufferHeight));

            // A separate clone used only by generateBlurMapXBOX, so setting its technique there
            // leaves the effect given to the terrain and mesh parts untouched.
            currentEffect = effect.Clone(dev);
            #region Terrain

            mContList = new List<ModelContainer>();

            lightList = new List<Light>();

            terrain = content.Load<Model>("Textures/terrainc"); 
            // The asset's Tag is expected to carry a HeightMapInfo; the as cast yields null if it
            // carries something else.
            hmInfo = terrain.Tag as HeightMapInfo;
            terrainrep = new Terrain(terrain, hmInfo, device, content, ref effect);

            terrainrep.SpecularColor = new Vector3(0.93f, 0.45f, 0.05f);

            #endregion
            #region DS Buffer Stuff
            shadowDepthBuffer = new DepthStencilBuffer(device, renderTargetSize, renderTargetSize, DepthFormat.Depth24);
            screenMapDepthBuffer = new DepthStencilBuffer(device, screenMapRenderTarget.Width, screenMapRenderTarget.Height, DepthFormat.Depth24);
            blurMapDepthBufferH = new DepthStencilBuffer(device, screenMapRenderTarget.Width, screenMapRenderTarget.Height, DepthFormat.Depth24);
            blurMapDepthBuffer = new DepthStencilBuffer(device, screenMapRenderTarget.Width, screenMapRenderTarget.Height, DepthFormat.Depth24);
            motionBlurDepthBuffer = new DepthStencilBuffer(device, motionBlurRenderTarget.Width, motionBlurRenderTarget.Height, DepthFormat.Depth24);
            motionBluredDepthBuffer = new DepthStencilBuffer(device, motionBlurRenderTarget.Width, motionBlurRenderTarget.Height, DepthFormat.Depth24);
            #endregion
            
            #region Load all models

            terrainrep.SpecularIntensity = 0.0f;
            // Every terrain mesh part is switched to the passed effect, not to the clone.
            foreach (ModelMesh mesh in terrain.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            }

            #endregion

            #region terrain normals
            // The terrain's indices and vertex data go to DisplayNormals; its result is stored
            // back as TerrainDataTB before copyToBuffer is called.
            displaynormals = new DisplayNormals(ref device);
            displaynormals.setIndexData(terrainrep.TerrainIndex);
            terrainrep.TerrainDataTB = displaynormals.initNormals(terrainrep.TerrainData);
            terrainrep.copyToBuffer();
            #endregion

            sky = content.Load<Sky>("sky");
        }

        /// <summary>
        /// Rebuilds every size-dependent resource from the device's current PresentationParameters:
        /// targets, the sprite batch, the Gaussian arrays and depth buffers, paired as in the
        /// constructor. Content, terrain, the effect clone and both lists are kept.
        /// </summary>
        public void recreateRenderTargets()
        {
            PresentationParameters presentation = dev.PresentationParameters;
            backBufferHeight = presentation.BackBufferHeight;
            backBufferWidth = presentation.BackBufferWidth;
            #region Render Targets Initializing
            //MotionBlur  
            blurredHMapRenderTarget = new RenderTarget2D(dev, backBufferWidth, backBufferHeight, 1, dev.DisplayMode.Format);
            blurredMapRenderTarget = new RenderTarget2D(dev, backBufferWidth, backBufferHeight, 1, dev.DisplayMode.Format);
            screenMapRenderTarget = new RenderTarget2D(dev, backBufferWidth, backBufferHeight, 1, dev.DisplayMode.Format);
            motionBlurRenderTarget = new RenderTarget2D(dev, backBufferWidth, backBufferHeight, 1, dev.DisplayMode.Format);
            motionBlurRenderTargetDepth = new RenderTarget2D(dev, backBufferWidth, backBufferHeight, 1, SurfaceFormat.Rgba64);
            motionBlured = new RenderTarget2D(dev, backBufferWidth, backBufferHeight, 1, dev.DisplayMode.Format);

            renderTarget = new RenderTarget2D(dev, renderTargetSize, renderTargetSize, 1, SurfaceFormat.Single);
            #endregion
            sprite = new SpriteBatch(dev);
            gSampleOffsets = new Vector2[15];
            gSampleWeights = new float[15];

            GenerateGaussianOffsets(false, new Vector2(1.0f / presentation.BackBufferWidth, 1.0f / presentation.BackBufferHeight));
            GenerateGaussianOffsets(true, new Vector2(1.0f / presentation.BackBufferWidth, 1.0f / presentation.BackBufferHeight));
            #region DS Buffer Stuff
            shadowDepthBuffer = new DepthStencilBuffer(dev, renderTargetSize, renderTargetSize, DepthFormat.Depth24);
            screenMapDepthBuffer = new DepthStencilBuffer(dev, screenMapRenderTarget.Width, screenMapRenderTarget.Height, DepthFormat.Depth24);
            blurMapDepthBufferH = new DepthStencilBuffer(dev, screenMapRenderTarget.Width, screenMapRenderTarget.Height, DepthFormat.Depth24);
            blurMapDepthBuffer = new DepthStencilBuffer(dev, screenMapRenderTarget.Width, screenMapRenderTarget.Height, DepthFormat.Depth24);
            motionBlurDepthBuffer = new DepthStencilBuffer(dev, motionBlurRenderTarget.Width, motionBlurRenderTarget.Height, DepthFormat.Depth24);
            motionBluredDepthBuffer = new DepthStencilBuffer(dev, motionBlurRenderTarget.Width, motionBlurRenderTarget.Height, DepthFormat.Depth24);
            #endregion

        }

        /// <summary>
        /// Computes g·exp(-(x²+y²)/(2ρ²)) with g = 1/√(2πρ²). Example: (0,0,2) gives 1/√(8π) ≈
        /// 0.1995; (1,0,3) gives 0.1330·exp(-1/18) ≈ 0.1258.
        /// </summary>
        private float GetGaussianDistribution(float x, float y, float rho)
        {
            double g = 1.0 / Math.Sqrt(2.0 * Math.PI * rho * rho);
            double e = g * Math.Exp(-(x * x + y * y) / (2 * rho * rho));
            return (float)e;
        }

        /// <summary>
        /// Creates the gaussian blur offsets.
        /// </summary>
        /// <param name="horizontal">Signals if the pass is horizontal or vertical.</param>
        /// <param name="viewPortTexelSize">The viewport's texel size.</param>
        public void GenerateGaussianOffsets(bool horizontal, Vector2 viewPortTexelSize)
        {
            // The centre tap uses ρ=2 while the side taps use ρ=3, so weight 0 (≈0.1995) comes
            // from a different curve than its neighbours.
            gSampleWeights[0] = 1 * GetGaussianDistribution(0, 0, 2);
            gSampleOffsets[0] = new Vector2(0, 0);

            if (horizontal)
            {
                // i takes 1, 3, ..., 13; slot i gets +i texels and slot i+1 gets −i, so the last
                // step fills slots 13 and 14, the end of the arrays. Side weights are doubled: for
                // i=1, 2·0.1258 ≈ 0.2516. With a 1280-pixel-wide back buffer, i=3 gives ±3/1280 ≈
                // ±0.00234 in texture coordinates.
                for (int i = 1; i < 15; i += 2)
                {
                    gSampleOffsets[i] = new Vector2(i * viewPortTexelSize.X, 0);
                    gSampleOffsets[i + 1] = new Vector2(-i * viewPortTexelSize.X, 0);
                    gSampleWeights[i] = 2.0f * GetGaussianDistribution(i, 0, 3);
                    gSampleWeights[i + 1] = 2.0f * GetGaussianDistribution(i, 0, 3);
                }
            }
            else
            {
                // Same layout along Y, using the texel height.
                for (int i = 1; i < 15; i += 2)
                {
                    gSampleOffsets[i] = new Vector2(0, i * viewPortTexelSize.Y);
                    gSampleOffsets[i + 1] = new Vector2(0, -i * viewPortTexelSize.Y);

                    gSampleWeights[i] = 2.0f * GetGaussianDistribution(0, i, 3);
                    gSampleWeights[i + 1] = 2.0f * GetGaussianDistribution(0, i, 3);
                }
            }
        }

        /// <summary>
        /// Add geometry to the scene
        /// </summary>
        /// <param name="mc">The container of the model to add</param>
        public void addModelContainer(ModelContainer mc)
        {
            // No duplicate check, so a container added twice is drawn twice.
            mContList.Add(mc);
        }

        /// <summary>
        /// Adds a light to the scene
        /// </summary>
        /// <param name="l">The light to add</param>
        public void addLight(Light l)
        {

            // A count of 0 to 3 accepts the light, so the list stops at four and later calls are
            // ignored without notice.
            if (lightList.Count <= 3)
                lightList.Add(l);
        }

        /// <summary>
        /// Draws everything on the scene but the billboards
        /// </summary>
        /// <param name="cam">The active camera</param>
        /// <param name="d">The graphics device</param>
        public void draw(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            // Culls each instance by its bounding sphere against the view × projection frustum;
            // both Intersects and Contains draw, and only Disjoint is skipped.
            BoundingFrustum bf = new BoundingFrustum(cam.ViewMatrix * cam.ProjectionMatrix);
            // Clears whichever targets are bound, which from generateMotionBlur means both the
            // colour and velocity targets.
            dev.Clear(Color.Black);
            
            ContainmentType c;
            
            foreach (ModelContainer mc in mContList)
            {
                foreach (ManagedModel modelContInst in mc.Instances)
                {
                    c = bf.Contains(modelContInst.BSphere);

                    if (c!=ContainmentType.Disjoint)
                    {
                        // Each visible instance is drawn on its own, with the full light list and
                        // the latest blurred screen map.
                        mc.drawNoInstancing(ref cam, ref d, lightList, blurredScreenMap,modelContInst);
                    }
                }
            }

            // The terrain and sky come after the models and are not culled here.
            terrainrep.DrawTerrain(cam, lightList, blurredScreenMap);
            if (cubicEnv) skybox.Draw(cam);
            else sky.Draw(cam);
            
        }
        /// <summary>
        /// Draws everything on the scene but the billboards
        /// </summary>
        /// <param name="cam">The active camera</param>
        /// <param name="d">The graphics device</param>
        public void drawSI(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            // Unlike draw, a container whose ModelType is not 5 goes to drawShaderInstancing
            // whole, with no per-instance culling here. Only type 5 is culled and drawn instance
            // by instance, as in draw.
            dev.Clear(Color.Red);
            BoundingFrustum bf = new BoundingFrustum(cam.ViewMatrix * cam.ProjectionMatrix);
            ContainmentType c;
            foreach (ModelContainer mc in mContList)
            {
                if (mc.ModelType != 5)
                {
                    mc.drawShaderInstancing(ref cam, ref d, lightList, blurredScreenMap);
                }
                else
                {
                    foreach (ManagedModel modelContInst in mc.Instances)
                    {
                        c = bf.Contains(modelContInst.BSphere);

                        if (c!=ContainmentType.Disjoint)
                        {
                            //Instancing don't work with SingleMesh
                            mc.drawNoInstancing(ref cam, ref d, lightList, blurredScreenMap,modelContInst);
                        }
                    }
                }
            }

            terrainrep.DrawTerrain(cam, lightList, blurredScreenMap);
            if (cubicEnv) skybox.Draw(cam);
            else sky.Draw(cam);
        }

        public void generateMotionBlur(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            // Keeps the previous call's velocity texture before it is replaced. On the first call
            // motionBlurVelocity has not been set yet, so the old map is null then.
            motionBlurVelocityOld = motionBlurVelocity;

            // Slot 0 receives colour and slot 1 the velocity output, both written by the one draw
            // call with the motion-blur depth buffer in place.
            dev.SetRenderTarget(0, motionBlurRenderTarget);
            dev.SetRenderTarget(1, motionBlurRenderTargetDepth);
            DepthStencilBuffer oldDSBuffer = dev.DepthStencilBuffer;
            dev.DepthStencilBuffer = motionBlurDepthBuffer;
            dev.Clear(Color.Red);
            draw(ref cam, ref dev);
            // Both slots are unbound before GetTexture, and the earlier depth buffer is put back
            // so later drawing goes to the back buffer as before.
            dev.SetRenderTarget(0, null);
            dev.SetRenderTarget(1, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            motionBlurMap = motionBlurRenderTarget.GetTexture();
            motionBlurVelocity = motionBlurRenderTargetDepth.GetTexture();


        }

        /// <summary>
        /// Renders the scene with motion blur and draws the result to the screen.
        /// </summary>
        /// <param name="cam">The active camera</param>
        /// <param name="d">The graphics device</param>
        public void drawScene(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            // MotionBlur reads motionBlurMap and both velocity maps, so generateMotionBlur must
            // run first in the same call.
            generateMotionBlur(ref cam, ref dev);
            MotionBlur( ref cam, ref d);


            // Copies the blurred result to the current target at scale 1 with blending off. A new
            // SpriteBatch is made and disposed on each call, and SaveState restores device states
            // when the batch ends.
            using (SpriteBatch batch = new SpriteBatch(dev))
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.SaveState);
                batch.Draw(motionBluredScreen, new Vector2(0, 0), null, Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 1.0f);

                batch.End();
            }
        }

        #region MotionBlur Stuff
        public void MotionBlur(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            Effect motion = content.Load<Effect>("motionblur");
            motion.CurrentTechnique = motion.Techniques["MotionBlur"];
            // Renders into motionBlured with its own depth buffer, restored after the batch.
            DepthStencilBuffer oldDSBuffer = dev.DepthStencilBuffer;
            dev.DepthStencilBuffer = motionBluredDepthBuffer;
            dev.SetRenderTarget(0, motionBlured);
            dev.Clear(Color.White);
            using (SpriteBatch batch = new SpriteBatch(dev))
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);


                motion.Begin();
                // TextureSize and ViewportSize both get the colour map's size, which equals the
                // back buffer because that target was created at that size.
                Vector2 texSize = new Vector2(motionBlurMap.Width, motionBlurMap.Height);
                Matrix transform = Matrix.Identity;
                motion.Parameters["TextureSize"].SetValue(texSize);
                motion.Parameters["ViewportSize"].SetValue(texSize);
                motion.Parameters["MatrixTransform"].SetValue(transform);
                motion.Parameters["ScreenMap"].SetValue(motionBlurMap);

                // The shader gets this call's and the previous call's velocity maps together.
                motion.Parameters["VelocityMap"].SetValue(motionBlurVelocity);
                motion.Parameters["VelocityMapOld"].SetValue(motionBlurVelocityOld);
                foreach (EffectPass pass in motion.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    batch.Draw(motionBlurMap, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);//Blur
                    pass.End();
                }
                motion.End();
                
                batch.End();
            }
            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            // Read back after the target is unbound; drawScene draws this texture.
            motionBluredScreen = motionBlured.GetTexture();
        }


        /// <summary>
        /// Only sets the flag on every container; what the flag changes is up to ModelContainer.
        /// </summary>
        public void switchMotionBlur(bool onOff)
        {
            foreach (ModelContainer mc in mContList)
            {
                mc.MotionBlur = onOff;
            }
        }
        #endregion

        #region shadowMap
        /// <summary>
        /// Generates the texture containing the shadows rendered
        /// from the camera's view.
        /// </summary>
        /// <param name="cam">The camera to generate the map from.</param>
        public void generateShadowMap(PlayerCamera cam)
        {
            // lightList[0] must exist, so with no lights added this index throws. The flag changes
            // only how that light's view-projection matrix is built from the camera.
            if(dynamicShadows){
                lightList[0].CreateLightViewProjectionMatrix(cam);
            }else{
                lightList[0].CreateLightViewProjectionMatrixStaticLight(cam);
            }
            // Cleared to white, then the terrain and every container are drawn from lightList[0]
            // into the float target.
            dev.SetRenderTarget(0, renderTarget);
            DepthStencilBuffer oldDSBuffer = dev.DepthStencilBuffer;
            dev.DepthStencilBuffer = shadowDepthBuffer;
            dev.Clear(Color.White);
            terrainrep.drawShadowMap(lightList[0]);
            foreach (ModelContainer mc in mContList)
            {
                mc.drawShadowMapSI(lightList[0], cam);
            }

            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            // shadowMap is what generateScreenMap reads next; drawShadowMap shows it at 0.2 scale.
            shadowMap = renderTarget.GetTexture();
        }
        #endregion

        #region screenMap
        /// <summary>
        /// Generates the texture containing the depends on the 
        /// cameras view and lands on the directX RenderTarget.
        /// </summary>
        /// <param name="cam">The camera to generate the map from.</param>
        public void generateScreenMap(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            // Needs shadowMap from generateShadowMap, since it goes to every container and the
            // terrain. Here models are drawn before the terrain, the reverse of draw.
            dev.SetRenderTarget(0, screenMapRenderTarget);
            DepthStencilBuffer oldDSBuffer = dev.DepthStencilBuffer;
            dev.DepthStencilBuffer = screenMapDepthBuffer;
            dev.Clear(Color.CornflowerBlue);
            foreach (ModelContainer mc in mContList)
            {
                mc.drawScreenMapSI(ref cam, lightList[0], ref d, shadowMap);
            }
            terrainrep.DrawTerrainForScreenMap(cam, lightList[0], shadowMap);
            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            // This texture is the input of both blur methods.
            screenMap = screenMapRenderTarget.GetTexture();
        }
        #endregion

        #region blurMap
        /// <summary>
        /// Generates the texture containing the blured image depending on the 
        /// cameras view and lands on the directX RenderTarget.
        /// </summary>
        /// <param name="cam">The camera to generate the map from.</param>
        public void generateBlurMap(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            // Separable blur: a horizontal pass from screenMap into blurredHMapRenderTarget, then
            // a vertical pass over that result into blurredMapRenderTarget. That is 15 taps per
            // pass rather than 15×15 in one pass.
            Effect blur = content.Load<Effect>("spritebatch");
            blur.CurrentTechnique = blur.Techniques["BlurHorizontal"];
            DepthStencilBuffer oldDSBuffer = dev.DepthStencilBuffer;
            dev.DepthStencilBuffer = blurMapDepthBufferH;
            dev.SetRenderTarget(0, blurredHMapRenderTarget);
            dev.Clear(Color.White);

            sprite.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            blur.Begin();
            Vector2 texSize = new Vector2(screenMap.Width, screenMap.Height);
            Matrix transform = Matrix.Identity;
            blur.Parameters["TextureSize"].SetValue(texSize);
            blur.Parameters["ViewportSize"].SetValue(texSize);
            blur.Parameters["MatrixTransform"].SetValue(transform);
            blur.Parameters["screenMap"].SetValue(screenMap);
            // The arrays are rebuilt for the horizontal direction here because the vertical pass
            // below overwrites them in place.
            GenerateGaussianOffsets(true, new Vector2(1.0f / backBufferWidth, 1.0f / backBufferHeight));
            blur.Parameters["sampleOffsets"].SetValue(gSampleOffsets);
            blur.Parameters["sampleWeights"].SetValue(gSampleWeights);
            foreach (EffectPass pass in blur.CurrentTechnique.Passes)
            {
                pass.Begin();
                sprite.Draw(screenMap, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);//Blur
                pass.End();
            }
            blur.End();
            sprite.End();
            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            // The device's buffer is restored and then at once replaced with the vertical pass's
            // own depth buffer; oldDSBuffer still holds the original for the final restore.
            blurredHScreenMap = blurredHMapRenderTarget.GetTexture();
            //Vertical

            dev.DepthStencilBuffer = blurMapDepthBuffer;
            dev.SetRenderTarget(0, blurredMapRenderTarget);
            dev.Clear(Color.White);


            sprite.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            blur.CurrentTechnique = blur.Techniques["BlurVertical"];
            blur.Begin();
            blur.Parameters["TextureSize"].SetValue(texSize);
            blur.Parameters["ViewportSize"].SetValue(texSize);
            blur.Parameters["MatrixTransform"].SetValue(transform);
            // The vertical technique reads the horizontal result through blurHorizontalMap, so the
            // horizontal pass must finish and be read back first.
            blur.Parameters["blurHorizontalMap"].SetValue(blurredHScreenMap);
            GenerateGaussianOffsets(false, new Vector2(1.0f / backBufferWidth, 1.0f / backBufferHeight));
            blur.Parameters["sampleOffsets"].SetValue(gSampleOffsets);
            blur.Parameters["sampleWeights"].SetValue(gSampleWeights);
            foreach (EffectPass pass in blur.CurrentTechnique.Passes)
            {
                pass.Begin();
                sprite.Draw(blurredHScreenMap, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);//Blur
                pass.End();
            }
            blur.End();
            sprite.End();

            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            blurredScreenMap = blurredMapRenderTarget.GetTexture();
            // The SpriteBatch began with SaveStateMode.None, so the states it set stay after End.
            // These lines put back depth testing, no alpha blend or test, and wrap addressing for
            // the 3D draws that follow.
            dev.RenderState.DepthBufferEnable = true;
            dev.RenderState.AlphaBlendEnable = false;
            dev.RenderState.AlphaTestEnable = false;
            dev.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            dev.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }

        /// <summary>
        /// Same two-pass blur as generateBlurMap, but through the cloned effect with the NOVS
        /// techniques and without setting TextureSize, ViewportSize or MatrixTransform. The result
        /// lands in the same blurredScreenMap.
        /// </summary>
        public void generateBlurMapXBOX(ref PlayerCamera cam, ref GraphicsDevice d)
        {
            currentEffect.CurrentTechnique = currentEffect.Techniques["BlurHorizontalNOVS"];
            DepthStencilBuffer oldDSBuffer = dev.DepthStencilBuffer;
            dev.DepthStencilBuffer = blurMapDepthBufferH;
            dev.SetRenderTarget(0, blurredHMapRenderTarget);
            dev.Clear(Color.White);

            sprite.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            currentEffect.Begin();

            currentEffect.Parameters["screenMap"].SetValue(screenMap);
            GenerateGaussianOffsets(true, new Vector2(1.0f / backBufferWidth, 1.0f / backBufferHeight));
            currentEffect.Parameters["sampleOffsets"].SetValue(gSampleOffsets);
            currentEffect.Parameters["sampleWeights"].SetValue(gSampleWeights);
            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                sprite.Draw(screenMap, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);//Blur
                pass.End();
            }
            currentEffect.End();
            sprite.End();
            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            blurredHScreenMap = blurredHMapRenderTarget.GetTexture();
            dev.DepthStencilBuffer = blurMapDepthBuffer;
            dev.SetRenderTarget(0, blurredMapRenderTarget);
            dev.Clear(Color.White);


            sprite.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            currentEffect.CurrentTechnique = currentEffect.Techniques["BlurVerticalNOVS"];
            currentEffect.Begin();

            currentEffect.Parameters["blurHorizontalMap"].SetValue(blurredHScreenMap);
            GenerateGaussianOffsets(false, new Vector2(1.0f / backBufferWidth, 1.0f / backBufferHeight));
            currentEffect.Parameters["sampleOffsets"].SetValue(gSampleOffsets);
            currentEffect.Parameters["sampleWeights"].SetValue(gSampleWeights);
            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                sprite.Draw(blurredHScreenMap, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);//Blur
                pass.End();
            }
            currentEffect.End();
            sprite.End();
        
            dev.SetRenderTarget(0, null);
            dev.DepthStencilBuffer = oldDSBuffer;
            blurredScreenMap = blurredMapRenderTarget.GetTexture();
            dev.RenderState.DepthBufferEnable = true;
            dev.RenderState.AlphaBlendEnable = false;
            dev.RenderState.AlphaTestEnable = false;
            dev.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            dev.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }
        #endregion

        #region debugMaps
        /// <summary>
        /// Draws the shadow map.
        /// </summary>
        public void drawShadowMap(){
            // Each of these views creates and disposes its own SpriteBatch and draws at the
            // top-left corner; SaveState puts device states back when the batch ends.
            using (SpriteBatch batch = new SpriteBatch(dev))
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.SaveState);
                // 0.2 turns the 3072-texel map into about 614 pixels on screen.
                batch.Draw(shadowMap, new Vector2(0, 0), null, Color.White, 0, new Vector2(0, 0), 0.2f, SpriteEffects.None, 1.0f);
                batch.End();
            }

        }
        /// <summary>
        /// Draws the screen map
        /// </summary>
        public void drawScreenMap()
        {
            using (SpriteBatch batch = new SpriteBatch(dev))
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.SaveState);
                // Screen-space maps are back-buffer sized, so 0.4 shows them at 40%, e.g. 512×288
                // for a 1280×720 back buffer.
                batch.Draw(screenMap, new Vector2(0, 0), null, Color.White, 0, new Vector2(0, 0), 0.4f, SpriteEffects.None, 1.0f);

                batch.End();
            }

        }
        /// <summary>
        /// Draws the blured screen map
        /// </summary>
        public void drawBlurredHMap()
        {
            using (SpriteBatch batch = new SpriteBatch(dev))
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.SaveState);
                // Shows the horizontal-only blur result, before the vertical pass.
                batch.Draw(blurredHScreenMap, new Vector2(0, 0), null, Color.White, 0, new Vector2(0, 0), 0.4f, SpriteEffects.None, 1.0f);

                batch.End();
            }

        }

        public void drawBlurredScreenMap()
        {
            using (SpriteBatch batch = new SpriteBatch(dev))
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.SaveState);
                // Shows the final two-pass blur that the main draws receive.
                batch.Draw(blurredScreenMap, new Vector2(0, 0), null, Color.White, 0, new Vector2(0, 0), 0.4f, SpriteEffects.None, 1.0f);

                batch.End();
            }

        }
        #endregion

        #region drawLightRepresentation
        /// <summary>
        /// Draws the body of the light representation
        /// </summary>
        public void drawLightRep()
        {
            // Every light in the list draws its representation, and only while showLights is set.
            if (showLights)
            {
                foreach (Light l in lightList)
                {
                    l.DrawRepresentation();
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
