/*
 * Builds and draws a debug overlay of arrows showing each vertex's normal, tangent and binormal.
 * Each arrow is stored as four colored vertices and six indices in two lists that only grow.
 * initNormals fills the lists either from vertices that already carry tangent frames, or by
 * running TangentSpace on plain vertex data, which needs setIndexData first. DrawNormals sends the
 * accumulated lists to the device as a line list with a vertex-colored, unlit BasicEffect.
 */
using System;
using System.Collections.Generic;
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
    public class DisplayNormals
    {
        GraphicsDevice gd;
        VertexDeclaration vertexDeclaration;
        BasicEffect basicEffect;
        List<VertexPositionColor> vertices = new List<VertexPositionColor>();
        List<int> indices = new List<int>();
        TangentSpace ts;
        int[] indexdata;

        public DisplayNormals(ref GraphicsDevice gd)
        {
            this.gd = gd;
            basicEffect = new BasicEffect(gd, null);
            // Vertex colors are on and lighting is off, so each arrow keeps its exact color:
            // magenta for the normal, blue for the tangent, red for the binormal, and white for
            // the head.
            basicEffect.VertexColorEnabled = true;
            basicEffect.Alpha = 1.0f;
            basicEffect.LightingEnabled = false;
            vertexDeclaration = new VertexDeclaration(gd, VertexPositionColor.VertexElements);
        }
        /// <summary>
        /// Adds three arrows per vertex without computing anything. Nothing in this class clears
        /// the lists, so every call appends to the arrows already stored.
        /// </summary>
        public void initNormals(VertexDataTangentBinormal[] vertexdtb)
        {
            foreach (VertexDataTangentBinormal vertex in vertexdtb)
            {
                addNormal(vertex.Position, vertex.Normal, Color.Magenta);
                addNormal(vertex.Position, vertex.Tangent, Color.Blue);
                addNormal(vertex.Position, vertex.Binormal, Color.Red);
            }
        }
        public VertexDataTangentBinormal[] initNormals(VertexData[] vertexdata)
        {
            // indexdata comes from setIndexData, which has to run before this call; until then the
            // field is null.
            ts = new TangentSpace(vertexdata, indexdata);
            ts.initTangents();
            ts.initBinormals();
            VertexDataTangentBinormal[] ret = ts.VertexDataTB;
            foreach (VertexDataTangentBinormal vertex in ret)
            {
                addNormal(vertex.Position, vertex.Normal, Color.Magenta);
                addNormal(vertex.Position, vertex.Tangent, Color.Blue);
                addNormal(vertex.Position, vertex.Binormal, Color.Red);
            }
            return ret;
        }
        public void setIndexData(int[] i)
        {
            indexdata = i;
        }
        public void addNormal(Vector3 position, Vector3 normal, Color color)
        {
            Vector3 end = normal;
            Vector3 end2 = end;
            Vector3 end3 = end;

            // Picks a helper axis to cross with the normal: the Y axis when the normal has any Z
            // component, otherwise the Z axis. The cross product below is then perpendicular to
            // the normal.
            Vector3 secondNode;
            //Command: Wertet aus ob es sich um eine Wand handelt, und erstellt die Koordinate für das Hilfsdreieck entsprechend aus
            if (end.Z != 0)
            {
                secondNode = new Vector3(0, 1, 0);
            }

                    else secondNode = new Vector3(0, 0, 1);

            Vector3 hilfsDreieckCross = Vector3.Cross(end, secondNode);

            //Command: Multipliziert den Normalen-Vektor, bissl länger damit mans besser sieht

            end *= 4;

            hilfsDreieckCross.Normalize();
            // Rotating by ±2.54 rad tips the barbs back toward the base. For the unit normal
            // (0,1,0) the axis is (1,0,0), and each barb ends at about (0, 4 − 0.83, ±0.57), just
            // below the tip at (0,4,0).
            float angle = 2.54f;

            end2 = Vector3.Transform(end2, Matrix.CreateFromAxisAngle(hilfsDreieckCross, angle));
            // Normalizing after the rotation makes each barb one unit long whatever the normal's
            // length, while the translation by end moves it to the tip.
            end2.Normalize();
            end2 = Vector3.Transform(end2, Matrix.CreateTranslation(end));

            end3 = Vector3.Transform(end3, Matrix.CreateFromAxisAngle(hilfsDreieckCross, -angle));
            end3.Normalize();
            end3 = Vector3.Transform(end3, Matrix.CreateTranslation(end));

            vertices.Add(new VertexPositionColor(position, color));
            vertices.Add(new VertexPositionColor(position+end, color));
            vertices.Add(new VertexPositionColor(position+end2, Color.White));
            vertices.Add(new VertexPositionColor(position+end3, Color.White));
            // The last index written so far is firstIndex + 3 of the previous arrow, so one more
            // than it is the first vertex of this arrow. This holds only while every arrow adds
            // exactly four vertices.
            int count = indices.Count;
            int firstIndex;
            if (count > 0)
            {
                firstIndex = indices[count - 1];
                firstIndex++;
            }
            else firstIndex = 0;
            
            // Three line segments as index pairs over the vertex order above: base to tip, tip to
            // first barb, and tip to second barb.
            indices.Add(firstIndex);
            indices.Add(firstIndex + 1);
            indices.Add(firstIndex + 1);
            indices.Add(firstIndex + 2);
            indices.Add(firstIndex + 1);
            indices.Add(firstIndex + 3);
        }
        /// <summary>
        /// Each line uses two indices, hence indices.Count / 2 primitives. Both lists are copied to
        /// arrays on every draw.
        /// </summary>
        public void DrawNormals(Matrix world, Matrix projection, PlayerCamera cam)
        {
            basicEffect.World = world;
            basicEffect.Projection = projection;
            basicEffect.View = cam.ViewMatrix;
            gd.VertexDeclaration = vertexDeclaration;
            gd.RenderState.FillMode = FillMode.Solid;
            basicEffect.Begin();
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                gd.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices.ToArray(), 0, vertices.Count, indices.ToArray(), 0, indices.Count / 2);
                pass.End();
            }
            basicEffect.End();
        }
        /// <summary>
        /// Same as the other overload, but sets the declaration and draws on the device passed in;
        /// the effect is still the one built in the constructor.
        /// </summary>
        public void DrawNormals(GraphicsDevice gd, Matrix world, Matrix projection, PlayerCamera cam)
        {
            basicEffect.World = world;
            basicEffect.Projection = projection;
            basicEffect.View = cam.ViewMatrix;
            gd.VertexDeclaration = vertexDeclaration;
            gd.RenderState.FillMode = FillMode.Solid;
            basicEffect.Begin();
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                gd.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices.ToArray(), 0, vertices.Count, indices.ToArray(), 0, indices.Count / 2);
                pass.End();
            }
            basicEffect.End();
        }
    }
}
