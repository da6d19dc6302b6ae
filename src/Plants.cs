/*
 * Scatters tree model instances over a heightmapped terrain by walking a square grid, jittering
 * each grid point, rejecting steep slopes and masking placement with the red channel of a
 * restriction texture. The constructor sets the grid spacing on the terrain before asking it for
 * the tree count, which becomes the grid size on both axes. settreerestriction must run before
 * placetrees, because the mask check reads the pixel array it fills. Each accepted point yields a
 * new ManagedModel, built from the shared container and given a combined scale, random yaw and
 * translation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace StarFightorDemo
{
    public class Plants
    {
        private Terrain terrain;
        private SceneManager modelmanager;
        private HeightMapInfo heightmapinfo;
        private Texture2D treerestriction;
        private Color[] restrictioninfo;
        private int size;
        private int treespace;
        private int width;
        private int height;
        private Random random;

        public Plants(ref SceneManager m, HeightMapInfo hminfo, Terrain t)
        {
            modelmanager = m;
            heightmapinfo = hminfo;
            terrain = t;
            treespace = 80;
            terrain.TreeSpace = treespace;
            size=terrain.calctreecount();
            width = 0;
            height = 0;
            random = new Random();
        }

        /*
         * loads the image which is needed for the tree restriction
         * tree placement is allowed where the red channel exceeds the given border
         */ 
        public void settreerestriction(string path, ContentManager Content)
        {
            treerestriction=Content.Load<Texture2D>(path);
            width = treerestriction.Width;
            height = treerestriction.Height;
            // The pixels are stored row by row, so pixel (column, row) sits at index width * row +
            // column, as checkTreeAllowed reads it.
            restrictioninfo = new Color[height * width];
            treerestriction.GetData<Color>(restrictioninfo);
        }

        /*
         * places the trees approximate equal distributed over the terrain with random rotation
         * trees are only placed where the restriction (see above) allows it
         */
        public void placetrees(ModelContainer tree, int border, Vector3 scale,bool posatnormal, ref GraphicsDevice device)
        {
            Vector3 mapStartpos = heightmapinfo.getHeightMapStartpos();
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    // Grid points are spaced treespace apart from the heightmap start, e.g. x = 3
                    // gives mapStartpos.X + 240.
                    float posx = mapStartpos.X + x * treespace;
                    float posy = mapStartpos.Z + y * treespace;
                    if (checkTreeAllowed(posx, posy, border))
                    {
                        Matrix transcale= Matrix.CreateScale(scale);
                        Matrix tmp= placetreerandom(posx, posy,posatnormal);
                        // Identity is the rejection signal from placetreerandom; an accepted
                        // transform can never equal it, because its scale is at least 5.
                        if (tmp != Matrix.Identity)
                        {
                            // The caller's scale comes first in the product, so it is applied
                            // before the random scale, rotation and translation.
                            transcale *= tmp;
                            ManagedModel newtree = new ManagedModel(ref tree, ref device);
                            newtree.ModelTranslation=transcale;
                        }
                    }
                }
            }
        }

        //returns the transformation for a tree exact at given position
        public Matrix placetree(float x, float y)
        {
            Vector3 pos = new Vector3(x, heightmapinfo.getHeight(new Vector3(x, 0, y)), y);
            return Matrix.CreateScale(6, 6, 6) * Matrix.CreateTranslation(pos);
        }

        //returns the transformation for a tree at up to 0.7*treespace around the given position, or Identity if the slope is too steep
        public Matrix placetreerandom(float x, float y, bool posatnormal)
        {
            float rand1 = (float)random.NextDouble();
            float rand2 = (float)random.NextDouble();
            // NextDouble lies in [0, 1), so the offset lies in [0, 56) and only moves forward,
            // staying inside the 80-unit cell.
            x = x + rand1 * (treespace * 0.7f);
            y = y + rand2 * (treespace * 0.7f);
            Vector3 pos = new Vector3(x, heightmapinfo.getHeight(new Vector3(x, 0, y)), y);
            Vector3 normal = heightmapinfo.getNormal(new Vector3(x, 0, y));
            // Gives the angle between the surface normal and straight up, so a flat surface with
            // normal (0, 1, 0) gives 0.
            float euler = (float)Math.Acos(Vector3.Dot(normal,new Vector3(0, 1, 0)));
            float winkel = 180 * euler / (float)Math.PI;
            if (winkel < 50)
            {
                rand1 = (float)random.NextDouble();
                rand2 = (float)random.NextDouble();
                if (!posatnormal)
                    pos.Y = pos.Y - winkel * 0.1f;
                // The uniform scale runs from 5 to 8 and the yaw from 0 to 2π.
                return Matrix.CreateScale(5 + rand2 * 3, 5 + rand2 * 3, 5 + rand2 * 3) * Matrix.CreateRotationY(MathHelper.TwoPi * rand1) * Matrix.CreateTranslation(pos);
            }
            return Matrix.Identity;
        }

        //checks restriction picture for terrain (see above)
        private bool checkTreeAllowed(float x, float y,int border)
        {
            Vector2 terrainSize = terrain.getterrainsize();
            Vector4 dimensions = terrain.getterraindimensions();
            x = x + dimensions.Z;
            y = y + dimensions.W;
            // Multiplying before dividing keeps integer precision, e.g. width 512, terrain 4096
            // and x 1000 give column 125.
            int posx = width * (int)x / (int)terrainSize.X;
            int posy = height * (int)y / (int)terrainSize.Y;
            // The test is strict, so with border 128 only red values from 129 to 255 allow a tree.
            if ((restrictioninfo[width * posy + posx]).R > border)
                return true;
            return false;
        }


    }
}
