/*
 * Builds a per-vertex tangent and binormal for an indexed triangle list so the mesh can be
 * normal-mapped. The constructor used decides the index width: the int one sets indexdata, the
 * short one leaves it null, and that null check routes the public init methods to the matching
 * private loops. initTangents copies position, texture coordinate and normal into the output and
 * fills Tangent, while initBinormals fills only Binormal. Both must therefore run before
 * VertexDataTB holds complete vertices. Each face vector comes from its triangle's edge and
 * texture-coordinate differences, is normalized, and is averaged over all triangles sharing the
 * vertex.
 */
using System;
using Microsoft.Xna.Framework;

namespace StarFightorDemo
{
    public class TangentSpace
    {
        /// <summary>
        /// Accumulator for one vertex: the running sum of unit face vectors and the number of
        /// triangles that added to it; it is used for binormals as well as tangents.
        /// </summary>
        public struct Tangents
        {
           public Vector3 tangent;
           public int count;

           
        }

        private Tangents[] tangents;
        private Tangents[] binormals;
        private VertexData[] vertexdata;
        /// <summary>
        /// Output array, allocated in each constructor with the same length as vertexdata and
        /// filled field by field by the init methods.
        /// </summary>
        private VertexDataTangentBinormal[] vertexdtb;
        private int[] indexdata;
        /// <summary>
        /// Set only by the short constructor; in that case indexdata stays null, which is what
        /// selects the short loops.
        /// </summary>
        private short[] indexdatashort;

        public TangentSpace(VertexData[] vertexdata, int[] indexdata)
        {
            this.vertexdata = vertexdata;
            this.indexdata = indexdata;
            vertexdtb = new VertexDataTangentBinormal[vertexdata.Length];
        }

        public TangentSpace(VertexData[] vertexdata, short[] indexdata)
        {
            this.vertexdata = vertexdata;
            this.indexdatashort = indexdata;
            vertexdtb = new VertexDataTangentBinormal[vertexdata.Length];
        }

        public VertexDataTangentBinormal[] VertexDataTB
        {
            get { return this.vertexdtb; }
            set { this.vertexdtb = value; }
        }

        /// <summary>
        /// Solves the triangle's texture mapping for the direction in which U grows. With edges dP1
        /// = v2−v1 and dP2 = v3−v1 and UV deltas (du1,dv1) and (du2,dv2), it returns (dP1·dv2 −
        /// dP2·dv1) / (du1·dv2 − dv1·du2). Example: v1 at the origin with UV (0,0), v2 at (2,0,0)
        /// with UV (1,0) and v3 at (0,0,2) with UV (0,1) give (2,0,0) / 1 = (2,0,0). The length is
        /// not unit, so callers normalize.
        /// </summary>
        public Vector3 computeTangent(VertexData v1, VertexData v2, VertexData v3)
        {

            float denominator = (v2.Texturecoord.X - v1.Texturecoord.X) * (v3.Texturecoord.Y -
            v1.Texturecoord.Y) - (v2.Texturecoord.Y - v1.Texturecoord.Y) * (v3.Texturecoord.X - v1.Texturecoord.X);
            Vector3 tangent = (v2.Position - v1.Position) * (v3.Texturecoord.Y - v1.Texturecoord.Y) -
            (v3.Position - v1.Position) * (v2.Texturecoord.Y - v1.Texturecoord.Y);
            tangent = tangent / denominator;
            return tangent;

        }

        /// <summary>
        /// Same solve for the V direction; both numerator and denominator are negated forms, so the
        /// result equals (dP2·du1 − dP1·du2) / (du1·dv2 − dv1·du2). For the triangle in
        /// computeTangent the code gives (0,0,−2) / −1 = (0,0,2).
        /// </summary>
        public Vector3 computeBinormal(VertexData v1, VertexData v2, VertexData v3)
        {
            float denominator = (v2.Texturecoord.Y - v1.Texturecoord.Y) * (v3.Texturecoord.X -
            v1.Texturecoord.X) - (v2.Texturecoord.X - v1.Texturecoord.X) * (v3.Texturecoord.Y - v1.Texturecoord.Y);
            Vector3 binormal = (v2.Position - v1.Position) * (v3.Texturecoord.X - v1.Texturecoord.X) -
            (v3.Position - v1.Position) * (v2.Texturecoord.X - v1.Texturecoord.X);
            binormal = binormal / denominator;
            return binormal;

        }

        /// <summary>
        /// Both paths compute the same result and differ only in the index array they read.
        /// </summary>
        public void initTangents(){
            if (this.indexdata != null) initTangentsint();
            else initTangentsshort();
        }

        /// <summary>
        /// Writes only the Binormal field of the output, so it can be called before or after
        /// initTangents.
        /// </summary>
        public void initBinormals()
        {
            if (this.indexdata != null) initBinormalsint();
            else initBinormalsshort();
        }

        private void initTangentsshort()
        {
            // A fresh array, so sums and counts start at zero on every call.
            tangents = new Tangents[vertexdata.Length];
            for (int i = 0; i < vertexdata.Length; i++)
            {
                tangents[i].tangent = new Vector3(0, 0, 0);
                // The base attributes are copied here and nowhere else in the class.
                vertexdtb[i].Position = vertexdata[i].Position;
                vertexdtb[i].Texturecoord = vertexdata[i].Texturecoord;
                vertexdtb[i].Normal = vertexdata[i].Normal;
            }

            // Walks the indices three at a time, each triple being one triangle, so the length
            // must be a multiple of three.
            for (int i = 0; i < indexdatashort.Length; i += 3)
            {
                Vector3 temp;
                temp = computeTangent(vertexdata[indexdatashort[i]], vertexdata[indexdatashort[i + 1]], vertexdata[indexdatashort[i + 2]]);
                // Normalizing before summing gives every triangle equal weight at its corners,
                // whatever its area or UV scale.
                temp = Vector3.Normalize(temp);
                tangents[indexdatashort[i]].tangent = tangents[indexdatashort[i]].tangent + temp;
                tangents[indexdatashort[i]].count ++;
                tangents[indexdatashort[i + 1]].tangent = tangents[indexdatashort[i + 1]].tangent + temp;
                tangents[indexdatashort[i + 1]].count ++;
                tangents[indexdatashort[i + 2]].tangent = tangents[indexdatashort[i + 2]].tangent + temp;
                tangents[indexdatashort[i + 2]].count ++;
            }

            for (int i = 0; i < vertexdata.Length; i++)
            {
                // Dividing by the count gives the mean of the unit face tangents, and Normalize
                // restores length 1. For example, faces along (1,0,0) and (0,0,1) average to
                // (0.5,0,0.5), which is stored as about (0.707,0,0.707).
                tangents[i].tangent = tangents[i].tangent / tangents[i].count;
                tangents[i].tangent = Vector3.Normalize(tangents[i].tangent);
                vertexdtb[i].Tangent = tangents[i].tangent;
            }
        }

        /// <summary>
        /// The same three passes with 32-bit indices: reset the sums and copy attributes, add each
        /// triangle's unit tangent to its three corners, then average and normalize into the
        /// output.
        /// </summary>
        private void initTangentsint()
        {
            tangents = new Tangents[vertexdata.Length];
            for (int i = 0; i < vertexdata.Length; i++)
            {
                tangents[i].tangent = new Vector3(0, 0, 0);
                vertexdtb[i].Position = vertexdata[i].Position;
                vertexdtb[i].Texturecoord = vertexdata[i].Texturecoord;
                vertexdtb[i].Normal = vertexdata[i].Normal;
            }

            for (int i = 0; i < indexdata.Length; i += 3)
            {
                Vector3 temp;
                temp = computeTangent(vertexdata[indexdata[i]], vertexdata[indexdata[i + 1]], vertexdata[indexdata[i + 2]]);
                temp = Vector3.Normalize(temp);
                tangents[indexdata[i]].tangent = tangents[indexdata[i]].tangent + temp;
                tangents[indexdata[i]].count ++;
                tangents[indexdata[i + 1]].tangent = tangents[indexdata[i + 1]].tangent + temp;
                tangents[indexdata[i + 1]].count ++;
                tangents[indexdata[i + 2]].tangent = tangents[indexdata[i + 2]].tangent + temp;
                tangents[indexdata[i + 2]].count ++;
            }

            for (int i = 0; i < vertexdata.Length; i++)
            {
                tangents[i].tangent = tangents[i].tangent / tangents[i].count;
                tangents[i].tangent = Vector3.Normalize(tangents[i].tangent);
                vertexdtb[i].Tangent = tangents[i].tangent;
            }
        }

        /// <summary>
        /// Binormal twin of the tangent loop; it resets only its accumulators and leaves the other
        /// output fields as the tangent pass set them.
        /// </summary>
        private void initBinormalsshort()
        {
            binormals = new Tangents[vertexdata.Length];
            for (int i = 0; i < vertexdata.Length; i++)
            {
                binormals[i].tangent = new Vector3(0, 0, 0);
            }

            for (int i = 0; i < indexdatashort.Length; i += 3)
            {
                Vector3 temp;
                temp = computeBinormal(vertexdata[indexdatashort[i]], vertexdata[indexdatashort[i + 1]], vertexdata[indexdatashort[i + 2]]);
                temp = Vector3.Normalize(temp);
                binormals[indexdatashort[i]].tangent = binormals[indexdatashort[i]].tangent + temp;
                binormals[indexdatashort[i]].count++;
                binormals[indexdatashort[i + 1]].tangent = binormals[indexdatashort[i + 1]].tangent + temp;
                binormals[indexdatashort[i + 1]].count++;
                binormals[indexdatashort[i + 2]].tangent = binormals[indexdatashort[i + 2]].tangent + temp;
                binormals[indexdatashort[i + 2]].count++;
            }

            for (int i = 0; i < vertexdata.Length; i++)
            {
                binormals[i].tangent = binormals[i].tangent / binormals[i].count;
                binormals[i].tangent = Vector3.Normalize(binormals[i].tangent);
                vertexdtb[i].Binormal = binormals[i].tangent;
            }
        }

        /// <summary>
        /// 32-bit binormal pass, with the same steps as initBinormalsshort.
        /// </summary>
        private void initBinormalsint(){
            binormals = new Tangents[vertexdata.Length];
            for (int i = 0; i < vertexdata.Length; i++)
            {
                binormals[i].tangent = new Vector3(0, 0, 0);
            }

            for (int i = 0; i < indexdata.Length; i += 3)
            {
                Vector3 temp;
                temp = computeBinormal(vertexdata[indexdata[i]], vertexdata[indexdata[i + 1]], vertexdata[indexdata[i + 2]]);
                temp = Vector3.Normalize(temp);
                binormals[indexdata[i]].tangent = binormals[indexdata[i]].tangent + temp;
                binormals[indexdata[i]].count++;
                binormals[indexdata[i + 1]].tangent = binormals[indexdata[i + 1]].tangent + temp;
                binormals[indexdata[i + 1]].count++;
                binormals[indexdata[i + 2]].tangent = binormals[indexdata[i + 2]].tangent + temp;
                binormals[indexdata[i + 2]].count++;
            }

            for (int i = 0; i < vertexdata.Length; i++)
            {
                binormals[i].tangent = binormals[i].tangent / binormals[i].count;
                binormals[i].tangent = Vector3.Normalize(binormals[i].tangent);
                vertexdtb[i].Binormal = binormals[i].tangent;
            }
        }

    }
}
