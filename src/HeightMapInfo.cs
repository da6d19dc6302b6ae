/*
 * Samples terrain height and surface normal at an X/Z position from a grid loaded through the
 * content pipeline. HeightMapInfoReader reads the scale and grid sizes, then every height and
 * every normal, and hands them to HeightMapInfo. HeightMapInfo offsets the grid toward the origin
 * and answers queries by bilinear interpolation between the four surrounding grid points.
 */
using System;

using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace StarFightorDemo
{
    public class HeightMapInfo
    {
        /// <summary>
        /// Indexed [x][z]: the outer array follows world X and the inner array follows world Z.
        /// </summary>
        private float[][] height;
        private Vector3[][] normals;
        private float scale;
        private Vector3 heightmapPos;

        public HeightMapInfo(float[][] height, Vector3[][] normals, float scale)
        {
            this.scale = scale;
            this.normals = normals;
            this.height = height;
            // Integer division happens before scaling. With 5 rows and scale 2 this gives −(4)/2*2
            // = −4; with 4 rows, −3/2 truncates to −1, giving −2.
            heightmapPos.X = -(height.Length - 1) / 2 * scale;
            heightmapPos.Z = -(height[0].Length - 1) / 2 * scale;
        }
        public float getHeight(Vector3 modelPos)
        {
            // Only X and Z are used; the model's Y doesn't affect the result.
            Vector3 vertPos = modelPos - heightmapPos;
            // Positions outside the grid, or on its last row or column, index out of range.
            int xCoord = (int)(vertPos.X / scale);
            int zCoord = (int)(vertPos.Z / scale);
            // Fraction across the cell: scale 2 and vertPos.X = 3 give xCoord 1 and xWeight 0.5,
            // halfway between rows 1 and 2.
            float xWeight = (vertPos.X % scale) / scale;
            float zWeight = (vertPos.Z % scale) / scale;
            float topHeight = MathHelper.Lerp(height[xCoord][zCoord], height[xCoord + 1][zCoord], xWeight);
            float bottomHeight = MathHelper.Lerp(height[xCoord][zCoord + 1], height[xCoord + 1][zCoord + 1], xWeight);
            return MathHelper.Lerp(topHeight, bottomHeight, zWeight);
        }
        public Vector3 getNormal(Vector3 modelPos)
        {
            Vector3 vertPos = modelPos - heightmapPos;
            int xCoord = (int)(vertPos.X / scale);
            int zCoord = (int)(vertPos.Z / scale);
            float xWeight = (vertPos.X % scale) / scale;
            float zWeight = (vertPos.Z % scale) / scale;
            float topNormalX = MathHelper.Lerp(normals[xCoord][zCoord].X, normals[xCoord + 1][zCoord].X, xWeight);
            float bottomNormalX = MathHelper.Lerp(normals[xCoord][zCoord + 1].X, normals[xCoord + 1][zCoord + 1].X, xWeight);
            float topNormalY = MathHelper.Lerp(normals[xCoord][zCoord].Y, normals[xCoord + 1][zCoord].Y, xWeight);
            float bottomNormalY = MathHelper.Lerp(normals[xCoord][zCoord + 1].Y, normals[xCoord + 1][zCoord + 1].Y, xWeight);
            float topNormalZ = MathHelper.Lerp(normals[xCoord][zCoord].Z, normals[xCoord + 1][zCoord].Z, xWeight);
            float bottomNormalZ = MathHelper.Lerp(normals[xCoord][zCoord + 1].Z, normals[xCoord + 1][zCoord + 1].Z, xWeight);
            float x = MathHelper.Lerp(topNormalX, bottomNormalX, zWeight);
            float y = MathHelper.Lerp(topNormalY, bottomNormalY, zWeight);
            float z = MathHelper.Lerp(topNormalZ, bottomNormalZ, zWeight);
            Vector3 ret = new Vector3(x, y, z);
            // Blending unit normals component by component yields a shorter vector, so it is
            // rescaled to unit length.
            ret.Normalize();
            return ret;
        }
        public Vector3 getHeightMapStartpos()
        {
            return heightmapPos;
        }
    }

    public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
    {
        protected override HeightMapInfo Read(ContentReader input, HeightMapInfo existingInstance)
        {
            // Read order must match the writer: scale, width, length, then length × width heights,
            // then normals in the same row order.
            float scale = input.ReadSingle();
            int width = input.ReadInt32();
            int length = input.ReadInt32();
            float[][] terrainHeights = new float[length][];
            Vector3[][] normals = new Vector3[length][];
            for (int x = 0; x < length; x++)
            {
                terrainHeights[x] = new float[width];
                for (int y = 0; y < width; y++)
                {
                    terrainHeights[x][y] = input.ReadSingle();
                }
            }
            for (int x = 0; x < length; x++)
            {
                normals[x] = new Vector3[width];
                for (int y = 0; y < width; y++)
                {
                    normals[x][y] = input.ReadVector3();
                }
            }
            return new HeightMapInfo(terrainHeights, normals, scale);
        }
    }
}
