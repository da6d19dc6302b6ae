/*
 * Writes small height maps with a BinaryWriter, loads them back by name through ContentManager,
 * and checks the grid start, the blended heights and normals, and the game's own terrain map. The
 * file holds the reader type name, the scale, two sizes, then one height and one normal per point
 * with X outermost; heights are x × 10 + z, and only the point x 1, z 0 has normal +X.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace StarFightorDemo.Tests
{
    public class HeightMapTests
    {
        static HeightMapInfo Map(float scale)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, "map.xnb"))))
            {
                w.Write("StarFightorDemo.HeightMapInfoReader, StarFightorDemo");
                w.Write(scale);
                w.Write(2);
                w.Write(3);
                for (int x = 0; x < 3; x++)
                    for (int z = 0; z < 2; z++)
                        w.Write(x * 10f + z);
                for (int x = 0; x < 3; x++)
                    for (int z = 0; z < 2; z++)
                        foreach (float c in x == 1 && z == 0 ? new[] { 1f, 0, 0 } : new[] { 0f, 1, 0 })
                            w.Write(c);
            }
            return new ContentManager(null, dir).Load<HeightMapInfo>("map");
        }

        [Fact]
        public void ReaderBuildsTheGridAndLookupsBlendBetweenPoints()
        {
            HeightMapInfo info = Map(10f);

            // Three rows along X, two along Z; the integer halving puts the Z start at 0.
            Start.Near(new Vector3(-10, 0, 0), info.getHeightMapStartpos());
            Assert.Equal(10f, info.getHeight(new Vector3(0, 0, 0)), 4);
            // Relative to the start (-10, 0, 0) this point sits half a cell into both X and Z, so
            // the four heights 0, 1, 10 and 11 average to 5.5.
            Assert.Equal(5.5f, info.getHeight(new Vector3(-5, 0, 5)), 4);
            // Halfway between an up normal and +X, the blend (0.5, 0.5, 0) normalises to the
            // expected value.
            Start.Near(Vector3.Normalize(new Vector3(1, 1, 0)), info.getNormal(new Vector3(-5, 0, 0)));
            // A point far off the grid is not clamped; the lookup throws.
            Assert.Throws<IndexOutOfRangeException>(() => info.getHeight(new Vector3(100, 0, 0)));

            // Cells 2.5 wide: X 2 lies 0.8 of the way from the second row to the third.
            info = Map(2.5f);
            Assert.Equal(18f, info.getHeight(new Vector3(2, 0, 0)), 4);
            Start.Near(Vector3.Normalize(new Vector3(0.2f, 0.8f, 0)), info.getNormal(new Vector3(2, 0, 0)));
        }

        [Fact]
        public void StartPositionIsAboveTheTerrainCentre()
        {
            Game1 game = Start.Game();
            HeightMapInfo info = game.scene.HeightMapInfo;

            Start.Near(new Vector3(-512, 0, -512), info.getHeightMapStartpos());
            // The camera starts 60 units above the terrain height at the origin.
            Assert.Equal(info.getHeight(Vector3.Zero) + 60, game.camera.Camerapos.Y, 3);
        }
    }
}
