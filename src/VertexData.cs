using Microsoft.Xna.Framework;

namespace StarFightorDemo
{
    //vertexdata of the terrain model: position, normal and texture coordinate, in that order
    public struct VertexData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 Texturecoord;
    }
}
