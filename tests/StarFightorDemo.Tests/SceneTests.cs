/*
 * Puts the game's SceneManager through frames, terrain building, tree placement, lights and
 * shadows, screen and blur maps, Gaussian offsets, culled and instanced drawing, motion blur and
 * render-target rebuilding. Most checks read effect parameters after a scene call. ContentManager
 * returns its cached asset for a repeated name, so the effects loaded here from game.Content are
 * the same objects the game gets for those names. Private fields such as the blur offsets and the
 * cloned blur effect are read through Start.Field.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace StarFightorDemo.Tests
{
    public class SceneTests
    {
        Game1 game = Start.Game();
        GraphicsDevice device;
        Effect effect;
        Effect blur;

        public SceneTests()
        {
            device = game.GraphicsDevice;
            effect = game.Content.Load<Effect>("effects");
            blur = game.Content.Load<Effect>("spritebatch");
        }

        // A container of its own, with a copy of the tree model and of the scene's effect.
        ModelContainer Container(int modelType, out Effect own, params Vector3[] places)
        {
            // Cloning gives the container its own effect, so its parameters show only what was set
            // for this container.
            own = effect.Clone(device);
            ModelContainer mc = new ModelContainer(new ContentManager(game.Services, "Content").Load<Model>("Models/tree"), modelType, ref own);
            foreach (Vector3 place in places)
            {
                // Each ManagedModel is built with the container by reference, and the later draws
                // and asserts find these models through it.
                new ManagedModel(ref mc, ref device).ModelTranslation = Matrix.CreateTranslation(place);
            }
            // Registering the container with the scene makes it part of the scene's draws.
            game.scene.addModelContainer(mc);
            return mc;
        }

        [Fact]
        public async Task GameRunsFramesAndAHeldKeyMovesTheCamera()
        {
            // The window title carries the camera information.
            Assert.Contains("CamPos: " + game.camera.Camerapos, game.Window.Title);
            Vector3 before = game.camera.Camerapos;
            Keyboard.SetState(new KeyboardState(Keys.W));
            game.Tick();
            Start.Near(before + new Vector3(0, 0, -1.5f), game.camera.Camerapos);
            // The title shows this frame's input, and the position it moved from.
            Assert.Contains("MoveSpeedZ: -1.5\nCamPos: " + before, game.Window.Title);

            Keyboard.SetState(new KeyboardState(Keys.Escape));
            Task run = Task.Run(() => game.Run());
            // With Escape held, Run must return within 20 seconds; WhenAny yields the run task
            // only if the game loop ended first.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(20000)));
            // Clearing the keyboard keeps Escape from reaching later tests.
            Keyboard.SetState(new KeyboardState());
        }

        [Fact]
        public void TerrainComesFromTheModelWithTangentsAndBuffers()
        {
            Terrain terrain = game.scene.Terrain;
            // A 33 by 33 vertex grid has 32 by 32 cells of two triangles, six indices each.
            Assert.Equal(33 * 33, terrain.TerrainData.Length);
            Assert.Equal(32 * 32 * 6, terrain.TerrainIndex.Length);
            Assert.Equal(new Vector4(-512, -512, 512, 512), terrain.getterraindimensions());
            // Extents of -512 to 512 give a 1024-unit square, 32 units per cell.
            Assert.Equal(new Vector2(1024, 1024), terrain.getterrainsize());
            Assert.Equal(80f, terrain.TreeSpace);
            // 1024 / 80 is 12.8, and the count is 12.
            Assert.Equal(12, terrain.calctreecount());
            // Vertex 34 is the second vertex in the second row of 33, at -512 + 32 = -480 on both
            // axes.
            Assert.Equal(game.scene.HeightMapInfo.getHeight(new Vector3(-480, 0, -480)), terrain.TerrainData[34].Position.Y, 3);
            foreach (VertexDataTangentBinormal v in terrain.TerrainDataTB)
            {
                Assert.Equal(1f, v.Tangent.Length(), 3);
                Assert.Equal(1f, v.Binormal.Length(), 3);
            }

            // The scene draw leaves the terrain's own buffers bound.
            VertexBuffer vertices = device.Vertices[0].VertexBuffer;
            Assert.Equal(VertexDataTangentBinormal.SizeInBytes, device.Vertices[0].VertexStride);
            VertexDataTangentBinormal[] copy = new VertexDataTangentBinormal[terrain.TerrainDataTB.Length];
            vertices.GetData(copy);
            Assert.Equal(terrain.TerrainDataTB, copy);
            // Four bytes per index, so the index buffer holds 32-bit indices.
            Assert.Equal(terrain.TerrainIndex.Length * 4, device.Indices.SizeInBytes);
        }

        [Fact]
        public void TreesStandWhereTheMapAllowsOnGentleSlopes()
        {
            Effect own;
            ModelContainer trees = Container(1, out own);
            Plants plants = new Plants(ref game.scene, game.scene.HeightMapInfo, game.scene.Terrain);
            plants.settreerestriction("Textures/treerestriction", game.Content);
            plants.placetrees(trees, 128, Vector3.One, false, ref device);

            // The map allows the half with X < 0; the cliff band rejects some of its places.
            Assert.InRange(trees.Instances.Count, 10, 7 * 12 - 7);
            foreach (ManagedModel tree in trees.Instances)
            {
                Matrix m = tree.ModelTranslation;
                Assert.InRange(m.M41, -512, 56);
                Vector3 normal = game.scene.HeightMapInfo.getNormal(m.Translation);
                Assert.True(Math.Acos(normal.Y) < MathHelper.ToRadians(50));
                // Trees from placetrees carry a scale between 5 and 8 in the first row of their
                // matrix and stand only where the slope is under 50 degrees.
                Assert.InRange(new Vector3(m.M11, m.M12, m.M13).Length(), 5, 8);
            }
            // placetree on its own puts the tree at that point's map height, with scale 6.
            Matrix exact = plants.placetree(-100, 20);
            Assert.Equal(game.scene.HeightMapInfo.getHeight(new Vector3(-100, 0, 20)), exact.M42, 4);
            Assert.Equal(6f, exact.M11);
        }

        [Fact]
        public void LightsAreCappedAndCastDynamicOrStaticShadows()
        {
            Light first = game.scene.GetLightList[0];
            // Four more lights are added, yet the list stays at four.
            for (int i = 0; i < 4; i++)
            {
                game.scene.addLight(new Light(new Vector3(1, -1, 0), new BoundingSphere(Vector3.Zero, 100), game.Content.Load<Model>("Models/lightbody"), game.camera));
            }
            Assert.Equal(4, game.scene.GetLightList.Count);

            // The dynamic projection holds the whole view frustum.
            game.scene.generateShadowMap(game.camera);
            foreach (Vector3 corner in new BoundingFrustum(game.camera.ViewProjectionMatrix).GetCorners())
            {
                Vector3 p = Vector3.Transform(corner, first.LightsViewProjectionMatrix);
                Assert.InRange(p.X, -1.001f, 1.001f);
                Assert.InRange(p.Y, -1.001f, 1.001f);
                // X and Y run from -1 to 1 and depth from 0 to 1 in the projection; the small
                // margin absorbs rounding.
                Assert.InRange(p.Z, -0.001f, 1.001f);
            }
            Matrix dynamic = first.LightsViewProjectionMatrix;
            game.camera.MoveSpeedZ = -50;
            game.camera.updateCamera();
            game.scene.generateShadowMap(game.camera);
            // Moving the camera 50 units changes the dynamic projection.
            Assert.NotEqual(dynamic, first.LightsViewProjectionMatrix);

            game.scene.DynamicShadows = false;
            game.scene.generateShadowMap(game.camera);
            Matrix fixedMatrix = first.LightsViewProjectionMatrix;
            game.camera.MoveSpeedZ = -50;
            game.camera.updateCamera();
            game.scene.generateShadowMap(game.camera);
            // With dynamic shadows off, the projection no longer follows the camera.
            Assert.Equal(fixedMatrix, first.LightsViewProjectionMatrix);
        }

        [Fact]
        public void LightBodiesAreDrawnOnlyWhileShown()
        {
            BasicEffect body = (BasicEffect)game.Content.Load<Model>("Models/lightbody").Meshes[0].Effects[0];
            Assert.Equal(game.camera.ViewMatrix, body.View);
            game.camera.MoveSpeedZ = -10;
            game.camera.updateCamera();
            game.scene.ShowLights = false;
            game.scene.drawLightRep();
            // With lights hidden, drawLightRep leaves the body's old view. The model comes from
            // the content cache, so its effect is the one the scene draws with.
            Assert.NotEqual(game.camera.ViewMatrix, body.View);
            game.scene.ShowLights = true;
            game.scene.drawLightRep();
            Assert.Equal(game.camera.ViewMatrix, body.View);
        }

        [Fact]
        public void ShadowAndScreenMapsFeedTheBlur()
        {
            RenderTarget2D target = device.GetRenderTarget(0);
            DepthStencilBuffer depth = device.DepthStencilBuffer;
            game.scene.generateShadowMap(game.camera);
            // generateShadowMap hands the first light's matrix to the scene effect and puts back
            // the render target and depth buffer it found.
            Assert.Equal(game.scene.GetLightList[0].LightsViewProjectionMatrix, effect.Parameters["xLightWorldViewProj"].GetValueMatrix());
            Assert.Same(target, device.GetRenderTarget(0));
            Assert.Same(depth, device.DepthStencilBuffer);

            game.scene.generateScreenMap(ref game.camera, ref device);
            Assert.Equal("DrawUnlit", effect.CurrentTechnique.Name);
            // The screen-map pass samples a 3072-wide shadow map and ends on the DrawUnlit
            // technique.
            Assert.Equal(3072, effect.Parameters["shadowMap"].GetValueTexture2D().Width);
            Assert.Same(depth, device.DepthStencilBuffer);

            game.scene.generateBlurMap(ref game.camera, ref device);
            // The blur reads the 800-wide screen map, writes a map of the back-buffer height, and
            // leaves target 0 unbound.
            Assert.Equal(800, blur.Parameters["screenMap"].GetValueTexture2D().Width);
            Assert.Equal(600, game.scene.getBluredScreenMap.Height);
            Assert.Same(depth, device.DepthStencilBuffer);
            Assert.Null(device.GetRenderTarget(0));
        }

        [Fact]
        public void GaussianOffsetsRunAlongOneAxisWithMirroredWeights()
        {
            // true picks the X axis; X steps use 0.5 and Y steps use 0.25.
            game.scene.GenerateGaussianOffsets(true, new Vector2(0.5f, 0.25f));
            Vector2[] offsets = Start.Field<Vector2[]>(game.scene, "gSampleOffsets");
            float[] weights = Start.Field<float[]>(game.scene, "gSampleWeights");
            Assert.Equal(Vector2.Zero, offsets[0]);
            Assert.Equal(0.199f, weights[0], 3);
            Assert.Equal(0.252f, weights[1], 3);
            for (int i = 1; i < 15; i += 2)
            {
                // Each odd tap i sits i steps to the right, and the next tap sits i steps to the
                // left with the same weight; weights shrink outward.
                Assert.Equal(new Vector2(i * 0.5f, 0), offsets[i]);
                Assert.Equal(new Vector2(-i * 0.5f, 0), offsets[i + 1]);
                Assert.Equal(weights[i], weights[i + 1]);
                Assert.True(i == 13 || weights[i] > weights[i + 2]);
            }
            game.scene.GenerateGaussianOffsets(false, new Vector2(0.5f, 0.25f));
            // The same arrays are refilled in place: vertical tap 4 sits at -3 × 0.25 = -0.75.
            Assert.Equal(new Vector2(0, -0.75f), offsets[4]);
        }

        [Fact]
        public void VerticalBlurPassesAreHandedVerticalOffsets()
        {
            // The clone is read before the calls, so the asserts rely on the scene keeping this
            // same object.
            Effect clone = Start.Field<Effect>(game.scene, "currentEffect");
            game.scene.generateBlurMap(ref game.camera, ref device);
            game.scene.generateBlurMapXBOX(ref game.camera, ref device);
            foreach (Effect pass in new[] { blur, clone })
            {
                Vector2[] offsets = pass.Parameters["sampleOffsets"].GetValueVector2Array(15);
                for (int i = 1; i < 15; i++)
                {
                    Assert.Equal(0f, offsets[i].X);
                    // Tap i sits at an odd multiple of 1/600, one texel of the 600-pixel height:
                    // taps 1 and 2 at 1, taps 3 and 4 at 3.
                    Assert.Equal((i + 1) / 2 * 2 - 1, Math.Abs(offsets[i].Y) * 600, 3);
                }
            }
        }

        [Fact]
        public void VerticalBlurTechniqueBelongsToTheEffectThatRunsIt()
        {
            game.scene.generateBlurMap(ref game.camera, ref device);
            // The current technique must be the blur effect's own BlurVertical, not one of the
            // same name from another effect.
            Assert.Same(blur.Techniques["BlurVertical"], blur.CurrentTechnique);
        }

        [Fact]
        public void XboxBlurRunsOnTheCloneAndLeavesTheSceneEffect()
        {
            EffectTechnique technique = effect.CurrentTechnique;
            Texture2D before = game.scene.getBluredScreenMap;
            game.scene.generateBlurMapXBOX(ref game.camera, ref device);
            // The Xbox path makes a new blurred map, changes only the clone's technique, and
            // leaves the scene effect's technique as it was.
            Assert.NotSame(before, game.scene.getBluredScreenMap);
            Assert.Same(technique, effect.CurrentTechnique);
            Effect clone = Start.Field<Effect>(game.scene, "currentEffect");
            Assert.Equal("BlurVerticalNOVS", clone.CurrentTechnique.Name);
        }

        [Fact]
        public void SceneDrawCullsOutsideTheFrustumAndDrawsTheSky()
        {
            Vector3 ahead = game.camera.Camerapos + new Vector3(0, 0, -100);
            Effect own;
            Container(1, out own, ahead, game.camera.Camerapos + new Vector3(0, 0, 300));
            game.scene.draw(ref game.camera, ref device);
            // The camera looks down -Z, so the model 300 units behind it is culled, and the last
            // transform set is the one ahead.
            Assert.Equal(Matrix.CreateTranslation(ahead), own.Parameters["NoInstancingTransform"].GetValueMatrix());

            Effect skybox = game.Content.Load<Effect>("Skybox/skybox");
            Sky sky = game.Content.Load<Sky>("sky");
            // The skybox is centred on the camera.
            Assert.Equal(Matrix.CreateTranslation(game.camera.Camerapos), skybox.Parameters["World"].GetValueMatrix());
            game.camera.MoveSpeedZ = -10;
            game.camera.updateCamera();
            game.scene.CubicEnv = false;
            game.scene.draw(ref game.camera, ref device);
            Assert.Equal(game.camera.ViewMatrix, sky.Model.Meshes[0].Effects[0].Parameters["View"].GetValueMatrix());
            // With CubicEnv off, the sky model gets the new view and the skybox keeps the old one.
            Assert.NotEqual(game.camera.ViewMatrix, skybox.Parameters["View"].GetValueMatrix());
        }

        [Fact]
        public void InstancedDrawBatchesAllButSingleMeshModels()
        {
            Vector3 a = game.camera.Camerapos + new Vector3(0, 0, -100), b = a + new Vector3(5, 0, 0);
            Effect instanced, single;
            Container(1, out instanced, a, b);
            Container(5, out single, a, b);
            game.scene.drawSI(ref game.camera, ref device);
            // Type 1 batches both translations into InstanceTransforms in order; type 5 sets one
            // transform per model and ends on b.
            Assert.Equal(new[] { Matrix.CreateTranslation(a), Matrix.CreateTranslation(b) }, instanced.Parameters["InstanceTransforms"].GetValueMatrixArray(2));
            Assert.Equal(Matrix.CreateTranslation(b), single.Parameters["NoInstancingTransform"].GetValueMatrix());
        }

        [Fact]
        public void MotionBlurUsesTheVelocityOfThisAndTheLastFrame()
        {
            Effect motion = game.Content.Load<Effect>("motionblur");
            Texture2D velocity = motion.Parameters["VelocityMap"].GetValueTexture2D();
            game.Tick();
            // After a tick, the previous velocity texture becomes VelocityMapOld, and render
            // target 1 is left unbound.
            Assert.Same(velocity, motion.Parameters["VelocityMapOld"].GetValueTexture2D());
            Assert.Equal(800, motion.Parameters["ScreenMap"].GetValueTexture2D().Width);
            Assert.Null(device.GetRenderTarget(1));

            Effect first, second;
            ModelContainer one = Container(1, out first, game.camera.Camerapos + new Vector3(0, 0, -100));
            ModelContainer two = Container(1, out second);
            game.scene.switchMotionBlur(false);
            // switchMotionBlur sets the flag on every registered container.
            Assert.False(one.MotionBlur || two.MotionBlur);
            game.camera.MoveSpeedZ = -10;
            game.camera.updateCamera();
            game.scene.drawScene(ref game.camera, ref device);
            // Without motion blur, the old view-projection equals the current one, so no motion
            // shows.
            Assert.Equal(first.Parameters["xViewProjection"].GetValueMatrix(), first.Parameters["xOldViewProjection"].GetValueMatrix());
            game.scene.switchMotionBlur(true);
            game.scene.drawScene(ref game.camera, ref device);
            // With motion blur on, the camera's previous view-projection is passed instead.
            Assert.Equal(game.camera.OldViewProjectionMatrix, first.Parameters["xOldViewProjection"].GetValueMatrix());
        }

        [Fact]
        public void DebugMapsAreDrawnFromTheGeneratedMaps()
        {
            game.scene.drawShadowMap();
            game.scene.drawScreenMap();
            game.scene.drawBlurredHMap();
            game.scene.drawBlurredScreenMap();
            // A fresh SceneManager has no shadow map yet, so drawing it throws.
            Assert.Throws<ArgumentNullException>(() => new SceneManager(ref device, game.Content, ref effect).drawShadowMap());
        }

        [Fact]
        public void RenderTargetsFollowANewBackBufferSize()
        {
            device.PresentationParameters.BackBufferWidth = 640;
            device.PresentationParameters.BackBufferHeight = 480;
            // The render targets are rebuilt from the new back-buffer size before the frame runs.
            game.scene.recreateRenderTargets();
            game.Tick();
            Assert.Equal(640, game.scene.getBluredScreenMap.Width);
            Assert.Equal(480, blur.Parameters["screenMap"].GetValueTexture2D().Height);
            // The blur also receives the new size as TextureSize.
            Assert.Equal(new Vector2(640, 480), blur.Parameters["TextureSize"].GetValueVector2());
        }
    }
}
