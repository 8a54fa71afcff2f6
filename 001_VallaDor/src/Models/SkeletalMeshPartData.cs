using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Models
{
    /// <summary>
    /// Data of one skinned mesh part, as StaticMeshPartData; the skin channels sit in Channels
    /// beside the others, under "BlendIndices" and "BlendWeight".
    /// </summary>
    public class SkeletalMeshPartData
    {
        public string Name = "[Unnamed]";
        // The material name to look for when loading a mesh.
        public string MaterialName = "";
        // The sum of this parts triangles.
        public int TriangleCount;
        // This part's vertex count.
        public int VertexCount;
        // Size of each vertex.
        public int VertexStride;
        // Size of each index.
        public int IndexSize;
        // The vertex elements.
        public List<VertexElement> VertexElements = new List<VertexElement>();
        // Map channel names to data.
        public Dictionary<string, object> Channels = new Dictionary<string, object>();
    }
}
