/*
 * Builds a flat 3 by 3 grid, runs it through DisplayNormals and TangentSpace, and checks the
 * tangent-space vectors and the arrow lines drawn for them. The two paths, one given int indices
 * and one short indices, must yield identical vertices.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace StarFightorDemo.Tests
{
    public class NormalsTests
    {
        // A flat 3 x 3 grid in X and Z, its texture coordinates running with X and Z.
        static VertexData[] Grid(out int[] indices)
        {
            VertexData[] grid = new VertexData[9];
            List<int> index = new List<int>();
            for (int i = 0; i < 9; i++)
            {
                // Vertex i lies at X i / 3 and Z i % 3, so vertices are numbered along Z within
                // each X row.
                grid[i].Position = new Vector3(i / 3, 0, i % 3);
                grid[i].Normal = Vector3.Up;
                grid[i].Texturecoord = new Vector2(i / 3, i % 3);
                // Only the four cells whose corner has X and Z below 2 get two triangles, 24
                // indices in all.
                if (i / 3 < 2 && i % 3 < 2)
                    index.AddRange(new[] { i, i + 3, i + 1, i + 3, i + 4, i + 1 });
            }
            indices = index.ToArray();
            return grid;
        }

        // The normals display over the grid, as SceneManager sets it up for the terrain.
        static DisplayNormals Display(VertexData[] grid, int[] indices, out VertexDataTangentBinormal[] tb)
        {
            GraphicsDevice device = Start.Game().GraphicsDevice;
            DisplayNormals normals = new DisplayNormals(ref device);
            // The index data is set before initNormals is called, and initNormals returns the
            // tangent and binormal vertices.
            normals.setIndexData(indices);
            tb = normals.initNormals(grid);
            return normals;
        }

        [Fact]
        public void TangentsFollowUAndBinormalsFollowV()
        {
            int[] indices;
            VertexDataTangentBinormal[] tb;
            VertexData[] grid = Grid(out indices);
            Display(grid, indices, out tb);

            TangentSpace shortIndices = new TangentSpace(grid, System.Array.ConvertAll(indices, i => (short)i));
            shortIndices.initTangents();
            shortIndices.initBinormals();
            for (int i = 0; i < 9; i++)
            {
                Assert.Equal(grid[i].Position, tb[i].Position);
                Assert.Equal(grid[i].Texturecoord, tb[i].Texturecoord);
                Start.Near(Vector3.Up, tb[i].Normal);
                // U grows with X and V with Z, so the tangent is +X and the binormal is +Z.
                Start.Near(new Vector3(1, 0, 0), tb[i].Tangent);
                Start.Near(new Vector3(0, 0, 1), tb[i].Binormal);
                Assert.Equal(tb[i], shortIndices.VertexDataTB[i]);
            }
        }

        [Fact]
        public void EachDirectionGetsAnArrowOfFourVerticesAndThreeLines()
        {
            int[] indices;
            VertexDataTangentBinormal[] tb;
            VertexData[] grid = Grid(out indices);
            DisplayNormals normals = Display(grid, indices, out tb);
            List<VertexPositionColor> vertices = Start.Field<List<VertexPositionColor>>(normals, "vertices");
            List<int> lines = Start.Field<List<int>>(normals, "indices");

            // Nine vertices with three directions each, and each arrow has four vertices and three
            // two-index lines: 108 vertices and 162 indices.
            Assert.Equal(9 * 3 * 4, vertices.Count);
            Assert.Equal(9 * 3 * 6, lines.Count);
            // The second arrow of the first vertex: its tangent, four units long.
            Start.Near(grid[0].Position, vertices[4].Position);
            Start.Near(grid[0].Position + new Vector3(4, 0, 0), vertices[5].Position);
            Assert.Equal(Color.Blue, vertices[5].Color);
            // The head point lies one unit from the tip.
            Assert.Equal(1f, Vector3.Distance(vertices[5].Position, vertices[6].Position), 4);
            // Indices 6 to 11 belong to the second arrow: the shaft from 4 to 5, then two head
            // lines from the tip 5 to vertices 6 and 7.
            Assert.Equal(new[] { 4, 5, 5, 6, 5, 7 }, lines.GetRange(6, 6));
        }
    }
}
