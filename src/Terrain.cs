/*
 * Loads a terrain model's vertices and 32-bit indices, holds a tangent-space vertex array supplied
 * from outside, and draws the terrain. It offers a multi-textured normal-mapped lit pass, a
 * shadow-map pass and an unlit pass. The constructor reads the geometry and loads the textures. A
 * caller must then assign TerrainDataTB and call copyToBuffer before DrawTerrain, because
 * drawTerrain draws only from the buffers that copyToBuffer creates. The shadow and unlit passes
 * instead bind the model's own buffers through its first mesh part. The dimension helpers scan the
 * loaded vertex positions in the XZ plane.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace StarFightorDemo
{
    public class Terrain {
        #region fields

        /// <summary>
        /// Source of the geometry and of the effects whose parameters are set at draw time.
        /// </summary>
        Model terrain;
        VertexData[] terraindata;
        /// <summary>
        /// Tangent-space copy of the vertices, assigned from outside through TerrainDataTB;
        /// copyToBuffer and drawTerrain both need it.
        /// </summary>
        VertexDataTangentBinormal[] terraindatatb;
        int[] terrainindex;
        HeightMapInfo heightmapinfo;
        GraphicsDevice device;
        ContentManager content;
        Texture2D terraintexture1, terraintexture2, terraintexture3, heightmap;
        Texture2D normalmap1, normalmap2, normalmap3;
        Effect effect;
        /// <summary>
        /// Spacing in world units used by calctreecount; it is 70 unless changed through TreeSpace.
        /// </summary>
        float treespace;
        float specularIntensity;
        Vector3 specularColor;
        /// <summary>
        /// GPU copies created by copyToBuffer and used only by drawTerrain.
        /// </summary>
        VertexBuffer terrainvertexdata;
        IndexBuffer terrainindexdata;
        VertexDeclaration terrainvertexdeclaration;
        
        #endregion

        #region konstruktor

        public Terrain(Model t, HeightMapInfo h, GraphicsDevice d, ContentManager c, ref Effect effect){
            this.terrain = t;
            this.heightmapinfo = h;
            this.treespace = 70;
            // Runs before device and content are stored, which works because it touches only the
            // model.
            getTerrainData();

            this.device = d;
            this.content = c;
            this.effect = effect;
            this.terraintexture2 = content.Load<Texture2D>("Textures/rocks_0");
            this.terraintexture1 = content.Load<Texture2D>("Textures/grass");
            this.terraintexture3 = content.Load<Texture2D>("Textures/earth");
            this.heightmap = content.Load<Texture2D>("Textures/heightmap");

            this.normalmap2 = content.Load<Texture2D>("Textures/rocks_NRM");
            this.normalmap1 = content.Load<Texture2D>("Textures/grass_NRM");
            this.normalmap3 = content.Load<Texture2D>("Textures/earth_NRM");

            this.specularIntensity = 0.2f;
            this.specularColor = new Vector3(0.5f, 0.5f, 0.5f);
            // Declaration built from the tangent-binormal layout, so the device reads 56-byte
            // vertices from terrainvertexdata.
            terrainvertexdeclaration = new VertexDeclaration(device, VertexDataTangentBinormal.VertexElements);
        }
        #endregion

        #region berechnungen
        /// <summary>
        /// Reads each mesh's vertex and index data back into arrays. Each mesh overwrites the
        /// arrays, so with several meshes only the last one is kept, and its vertex count comes
        /// from its first mesh part.
        /// </summary>
        public void getTerrainData()
        {
            foreach (ModelMesh mesh in terrain.Meshes)
            {
                VertexBuffer tempvertexbuffer = mesh.VertexBuffer;
                int vertexcount = mesh.MeshParts[0].NumVertices;
                terraindata = new VertexData[vertexcount];
                tempvertexbuffer.GetData(terraindata);
                IndexBuffer tempindexbuffer = mesh.IndexBuffer;
                // The buffer is read as 32-bit indices, so 6000 bytes give 1500 entries.
                int indexcount = tempindexbuffer.SizeInBytes / sizeof(int);
                terrainindex = new int[indexcount];
                tempindexbuffer.GetData(terrainindex);
            }
            
        }

        /// <summary>
        /// Uploads terraindatatb and terrainindex to new write-only buffers sized to fit them, e.g.
        /// 1000 vertices × 56 bytes = 56000 bytes. terraindatatb must be assigned first, since the
        /// constructor leaves it null.
        /// </summary>
        public void copyToBuffer()
        {
            this.terrainvertexdata = new VertexBuffer(device, this.terraindatatb.Length *VertexDataTangentBinormal.SizeInBytes
            , BufferUsage.WriteOnly);
            terrainvertexdata.SetData(terraindatatb);

            this.terrainindexdata = new IndexBuffer(device, typeof(int), this.terrainindex.Length, BufferUsage.WriteOnly);
            terrainindexdata.SetData(terrainindex);
        }
        #endregion

        #region get und set definitionen
        public VertexData[] TerrainData
        {
            get { return terraindata; }
            set { terraindata = value; }
        }

        public VertexDataTangentBinormal[] TerrainDataTB
        {
            get { return terraindatatb; }
            set { terraindatatb = value; }
        }

        public int[] TerrainIndex
        {
            get { return terrainindex; }
            set { terrainindex = value; }
        }

        public float TreeSpace{
            get { return treespace; }
            set { treespace = value; }
        }

        public float SpecularIntensity{

            get { return specularIntensity; }
            set{specularIntensity = value;}
        }

        public Vector3 SpecularColor{
            get { return specularColor; }
            set { specularColor = value; }
        }

        #endregion

        #region terrain methoden

        /// <summary>
        /// Scans every vertex for the XZ bounding box, returned as (minX, minZ, maxX, maxZ). The
        /// bounds start at zero rather than at the first vertex, so the box always contains the
        /// origin: X values from 10 to 50 yield minX 0 and maxX 50.
        /// </summary>
        public Vector4 getterraindimensions()
        {
            float minx = 0;
            float minz = 0;
            float maxx = 0;
            float maxz = 0;

            foreach (VertexData point in terraindata)
            {
                if (point.Position.X < minx) minx = point.Position.X;
                if (point.Position.Z < minz) minz = point.Position.Z;
                if (point.Position.X > maxx) maxx = point.Position.X;
                if (point.Position.Z > maxz) maxz = point.Position.Z;
            }

            return new Vector4(minx, minz, maxx, maxz);
        }

        /// <summary>
        /// Width along X and depth along Z of that box; (−100, −50, 100, 150) gives (200, 200).
        /// </summary>
        public Vector2 getterrainsize()
        {
            Vector4 dim = getterraindimensions();
            return new Vector2(dim.Z - dim.X, dim.W - dim.Y);
        }
        
        /// <summary>
        /// Number of trees that fit across the X width. Both operands are cast to int before
        /// dividing, so a width of 1000.7 with a spacing of 70 gives 1000 / 70 = 14.
        /// </summary>
        public int calctreecount(){
            Vector4 temp = getterraindimensions();
            float width = temp.Z - temp.X;
            return ((int)width / (int)this.treespace);
        }

       
        #endregion

        #region Zeichnmethoden

        /// <summary>
        /// Sets the lighting parameters on every effect of every mesh, then draws the tangent-space
        /// buffers once per effect. lights needs at least one entry: only the first light's matrix
        /// drives xLightWorldViewProj, while every light contributes a direction.
        /// </summary>
        public void DrawTerrain(PlayerCamera cam, List<Light> lights, Texture2D blurMap)
        {
            foreach (ModelMesh mesh in terrain.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                  currentEffect.CurrentTechnique = currentEffect.Techniques["MultiTexturedShadowMap"];
                  currentEffect.Parameters["diffusePower"].SetValue(0.8f);

                  currentEffect.Parameters["blurMap"].SetValue(blurMap);
                  currentEffect.Parameters["xLightWorldViewProj"].SetValue(lights[0].LightsViewProjectionMatrix);

                  currentEffect.Parameters["texture1"].SetValue(terraintexture1);
                  currentEffect.Parameters["texture2"].SetValue(terraintexture2);
                  currentEffect.Parameters["texture3"].SetValue(terraintexture3);
                  currentEffect.Parameters["heightmap"].SetValue(heightmap);

                  currentEffect.Parameters["normalmap1"].SetValue(normalmap1);
                  currentEffect.Parameters["normalmap2"].SetValue(normalmap2);
                  currentEffect.Parameters["normalmap3"].SetValue(normalmap3);

                  currentEffect.Parameters["FogEnabled"].SetValue(1f);
                  currentEffect.Parameters["FogStart"].SetValue(300f);
                  currentEffect.Parameters["FogEnd"].SetValue(630f);
                  currentEffect.Parameters["FogColor"].SetValue(new Vector3(0.5f, 0.5f, 0.5f));
                  currentEffect.Parameters["vecEye"].SetValue(cam.Camerapos);

                  currentEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
                  // The world matrix is identity, so vertices are drawn at the positions stored in
                  // the model.
                  currentEffect.Parameters["xWorldViewProj"].SetValue(Matrix.Identity * cam.ViewMatrix * cam.ProjectionMatrix);
                  currentEffect.Parameters["xViewProjection"].SetValue(cam.ViewProjectionMatrix);
                  currentEffect.Parameters["xOldViewProjection"].SetValue(cam.OldViewProjectionMatrix);
                  currentEffect.Parameters["xProjection"].SetValue(cam.ProjectionMatrix);
                  currentEffect.Parameters["xView"].SetValue(cam.ViewMatrix);
                  currentEffect.Parameters["NoInstancingTransform"].SetValue(Matrix.Identity);
                  currentEffect.Parameters["OldNoInstancingTransform"].SetValue(Matrix.Identity);

                  // Directions keep the order of the lights list.
                  Vector3[] tempDirections = new Vector3[lights.Count];
                  for (int i = 0; i < lights.Count; i++)
                  {
                     tempDirections[i] = lights[i].LightDirection;
                  }
                  currentEffect.Parameters["xLightDirection"].SetValue(tempDirections);
                  currentEffect.Parameters["specularColor"].SetValue(this.specularColor);
                  currentEffect.Parameters["specularIntensity"].SetValue(this.specularIntensity);

                  drawTerrain(currentEffect);
               }
            }
        }

        /// <summary>
        /// Draws the model's own geometry with the DrawUnlit technique, passing the shadow map, the
        /// light's view-projection matrix and a depth bias of 0.001.
        /// </summary>
        public void DrawTerrainForScreenMap(PlayerCamera cam, Light light, Texture2D shadowMap)
        {
            foreach (ModelMesh mesh in terrain.Meshes)
            {
                // Binds the model's index buffer, vertex buffer and layout as described by its
                // first mesh part, not the tangent buffers from copyToBuffer.
                device.Indices = mesh.IndexBuffer;
                device.VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                device.Vertices[0].SetSource(mesh.VertexBuffer, mesh.MeshParts[0].StreamOffset, mesh.MeshParts[0].VertexStride);

                foreach(Effect currentEffect in mesh.Effects){

                currentEffect.CurrentTechnique = currentEffect.Techniques["DrawUnlit"];
                currentEffect.Parameters["xView"].SetValue(cam.ViewMatrix);
                currentEffect.Parameters["xProjection"].SetValue(cam.ProjectionMatrix);
            
                currentEffect.Parameters["shadowMap"].SetValue(shadowMap);
                currentEffect.Parameters["xLightWorldViewProj"].SetValue(light.LightsViewProjectionMatrix);
                currentEffect.Parameters["depthBias"].SetValue(0.001f);

                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh.MeshParts[0].BaseVertex, 0, mesh.MeshParts[0].NumVertices, mesh.MeshParts[0].StartIndex, mesh.MeshParts[0].PrimitiveCount);
                    pass.End();
                }
                effect.End();



                }
            }
        }

        /// <summary>
        /// Draws the model's first mesh part with the ShadowMap technique for every effect of every
        /// mesh; only the light's view-projection matrix is set here.
        /// </summary>
        public void drawShadowMap(Light light){
            foreach (ModelMesh mesh in terrain.Meshes)
            {
                device.Indices = mesh.IndexBuffer;
                device.VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                device.Vertices[0].SetSource(mesh.VertexBuffer, mesh.MeshParts[0].StreamOffset, mesh.MeshParts[0].VertexStride);

                foreach (Effect currentEffect in mesh.Effects)
                {
                    currentEffect.CurrentTechnique = currentEffect.Techniques["ShadowMap"];
                    currentEffect.Parameters["xLightWorldViewProj"].SetValue(light.LightsViewProjectionMatrix);

                    currentEffect.Begin();
                    foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh.MeshParts[0].BaseVertex, 0, mesh.MeshParts[0].NumVertices, mesh.MeshParts[0].StartIndex, mesh.MeshParts[0].PrimitiveCount);
                        pass.End();
                    }
                    currentEffect.End();
                }
            }

        }

        /// <summary>
        /// Runs every pass of the given effect's current technique, rebinding the tangent-space
        /// device state inside each pass before drawing.
        /// </summary>
        private void drawTerrain(Effect currentEffect){
            
                currentEffect.Begin();
                foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                {

                    pass.Begin();
                    device.VertexDeclaration = terrainvertexdeclaration;
                    device.Indices = terrainindexdata;
                    device.Vertices[0].SetSource(terrainvertexdata, 0, VertexDataTangentBinormal.SizeInBytes);
                    // Draws all tangent-space vertices as a triangle list of terrainindex.Length /
                    // 3 triangles, e.g. 1500 indices give 500 triangles.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, terraindatatb.Length, 0, terrainindex.Length
                    / 3);                  
                    pass.End();

                }

                currentEffect.End();

        }

        #endregion
       
    }
}
