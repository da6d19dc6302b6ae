using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace StarFightorDemo
{
    /// <summary>
    /// A model drawn with the scene's effect at every place one of its ManagedModel instances
    /// gives it, one by one or in shader-instanced batches of world transforms.
    /// </summary>
    public class ModelContainer
    {
        // Most world transforms handed to the effect in one instanced batch.
        private const int maxInstances = 60;
        private Model model;
        private int modelType;
        private bool motionBlur = true;
        private List<ManagedModel> instances = new List<ManagedModel>();
        private BoundingSphere bSphere;

        /// <summary>
        /// Puts the effect on every part of the model. Model type 5 is a single mesh, which
        /// shader instancing can't draw.
        /// </summary>
        public ModelContainer(Model model, int modelType, ref Effect effect)
        {
            this.model = model;
            this.modelType = modelType;
            bSphere = model.Meshes[0].BoundingSphere;
            foreach (ModelMesh mesh in model.Meshes)
            {
                bSphere = BoundingSphere.CreateMerged(bSphere, mesh.BoundingSphere);
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            }
        }

        #region Accessors
        public int ModelType
        {
            get { return modelType; }
        }

        public List<ManagedModel> Instances
        {
            get { return instances; }
        }

        /// <summary>
        /// When off, the previous-frame matrices equal the current ones, so the models write no
        /// velocity.
        /// </summary>
        public bool MotionBlur
        {
            get { return motionBlur; }
            set { motionBlur = value; }
        }

        /// <summary>
        /// The bounding sphere of all the model's meshes, merged once when the container is made.
        /// </summary>
        public BoundingSphere BSphere
        {
            get { return bSphere; }
        }
        #endregion

        #region Zeichnmethoden
        /// <summary>
        /// Draws one instance lit by all lights, with the blurred shadow map.
        /// </summary>
        public void drawNoInstancing(ref PlayerCamera cam, ref GraphicsDevice d, List<Light> lights, Texture2D blurMap, ManagedModel instance)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    setSceneParameters(currentEffect, cam, lights, blurMap);
                    currentEffect.Parameters["xWorld"].SetValue(instance.ModelTranslation);
                    currentEffect.Parameters["NoInstancingTransform"].SetValue(instance.ModelTranslation);
                    currentEffect.Parameters["OldNoInstancingTransform"].SetValue(instance.ModelTranslation);
                }
                mesh.Draw(SaveStateMode.None);
            }
        }

        /// <summary>
        /// Draws all instances lit by all lights, in batches of world transforms.
        /// </summary>
        public void drawShaderInstancing(ref PlayerCamera cam, ref GraphicsDevice d, List<Light> lights, Texture2D blurMap)
        {
            foreach (Effect currentEffect in effects())
            {
                setSceneParameters(currentEffect, cam, lights, blurMap);
            }
            drawBatches();
        }

        /// <summary>
        /// Draws all instances into the shadow map, seen from the light.
        /// </summary>
        public void drawShadowMapSI(Light light, PlayerCamera cam)
        {
            foreach (Effect currentEffect in effects())
            {
                currentEffect.CurrentTechnique = currentEffect.Techniques["ShadowMap"];
                currentEffect.Parameters["xLightWorldViewProj"].SetValue(light.LightsViewProjectionMatrix);
            }
            drawBatches();
        }

        /// <summary>
        /// Draws all instances into the screen map, lit by one light with the shadow map.
        /// </summary>
        public void drawScreenMapSI(ref PlayerCamera cam, Light light, ref GraphicsDevice d, Texture2D shadowMap)
        {
            foreach (Effect currentEffect in effects())
            {
                currentEffect.CurrentTechnique = currentEffect.Techniques["DrawUnlit"];
                currentEffect.Parameters["xView"].SetValue(cam.ViewMatrix);
                currentEffect.Parameters["xProjection"].SetValue(cam.ProjectionMatrix);
                currentEffect.Parameters["shadowMap"].SetValue(shadowMap);
                currentEffect.Parameters["xLightWorldViewProj"].SetValue(light.LightsViewProjectionMatrix);
                currentEffect.Parameters["depthBias"].SetValue(0.001f);
            }
            drawBatches();
        }

        private List<Effect> effects()
        {
            List<Effect> ret = new List<Effect>();
            foreach (ModelMesh mesh in model.Meshes)
            {
                ret.AddRange(mesh.Effects);
            }
            return ret;
        }

        private void setSceneParameters(Effect currentEffect, PlayerCamera cam, List<Light> lights, Texture2D blurMap)
        {
            currentEffect.CurrentTechnique = currentEffect.Techniques["MultiTexturedShadowMap"];
            currentEffect.Parameters["blurMap"].SetValue(blurMap);
            currentEffect.Parameters["xLightWorldViewProj"].SetValue(lights[0].LightsViewProjectionMatrix);
            Vector3[] tempDirections = new Vector3[lights.Count];
            for (int i = 0; i < lights.Count; i++)
            {
                tempDirections[i] = lights[i].LightDirection;
            }
            currentEffect.Parameters["xLightDirection"].SetValue(tempDirections);
            currentEffect.Parameters["vecEye"].SetValue(cam.Camerapos);
            currentEffect.Parameters["xView"].SetValue(cam.ViewMatrix);
            currentEffect.Parameters["xProjection"].SetValue(cam.ProjectionMatrix);
            currentEffect.Parameters["xViewProjection"].SetValue(cam.ViewProjectionMatrix);
            currentEffect.Parameters["xOldViewProjection"].SetValue(motionBlur ? cam.OldViewProjectionMatrix : cam.ViewProjectionMatrix);
        }

        private void drawBatches()
        {
            for (int first = 0; first < instances.Count; first += maxInstances)
            {
                Matrix[] transforms = new Matrix[Math.Min(maxInstances, instances.Count - first)];
                for (int i = 0; i < transforms.Length; i++)
                {
                    transforms[i] = instances[first + i].ModelTranslation;
                }
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["InstanceTransforms"].SetValue(transforms);
                    }
                    mesh.Draw(SaveStateMode.None);
                }
            }
        }
        #endregion
    }
}
