/*
 * Vertex layout for normal mapping: position, normal, texture coordinate, tangent and binormal,
 * with a matching byte size and element list for the graphics device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace StarFightorDemo
{
    //vertexdata for normal mapping
    public struct VertexDataTangentBinormal{

        public Vector3 Position;
        public Vector3 Normal;//definiert die normalenrichtung eines Punktes
        public Vector2 Texturecoord;
        public Vector3 Tangent;
        public Vector3 Binormal;

        /// <summary>
        /// 14 floats of 4 bytes each gives 56 bytes per vertex; this must stay in step with the
        /// fields and with VertexElements.
        /// </summary>
        public static int SizeInBytes = (3 + 3 + 2 + 3 + 3) * sizeof(float);

        /// <summary>
        /// Byte offsets 0, 12, 24, 32 and 44 follow the field order above, all in stream 0;
        /// reordering the fields without updating these offsets would misread the vertex data.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, sizeof(float)*(3), VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Normal,0),
        new VertexElement(0, sizeof(float) * (3 + 3), VertexElementFormat.Vector2,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,0),
        new VertexElement(0, sizeof(float) * (3 + 3 + 2), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
        new VertexElement(0, sizeof(float)*(3+3+2+3), VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Binormal,0)
        };
    }
}
