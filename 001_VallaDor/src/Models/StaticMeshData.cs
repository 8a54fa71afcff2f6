using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Collision;
using System.Xml.Serialization;

namespace VallaDor.Models
{
    /// <summary>
    /// Mesh data loaded for a static mesh: bounds, parts and collision shapes.
    /// </summary>
    public class StaticMeshData
    {
        public Vector3 Offset { get { return m_Offset; } set { m_Offset = value; } }
        public BoundingSphere BoundingSphere 
        {
            get { return m_BoundingSphere; }
            set { m_BoundingSphere = value; }
        }
        public BoundingBox BoundingBox 
        {
            get { return m_BoundingBox; }
            set { m_BoundingBox = value; }
        }
        /// <summary>
        /// The list is given out directly, so callers can change it without going through AddPart.
        /// </summary>
        public List<StaticMeshPartData> PartsData { get { return m_PartsData; } }
        public List<CollisionShape> CollisionShapes { get { return m_CollisionShapes; } }
        public void AddPart(StaticMeshPartData data)
        {
            m_PartsData.Add(data);
        }

        private Vector3 m_Offset;
        private BoundingSphere m_BoundingSphere = new BoundingSphere();
        private BoundingBox m_BoundingBox = new BoundingBox();
        private List<StaticMeshPartData> m_PartsData = new List<StaticMeshPartData>();
        private List<CollisionShape> m_CollisionShapes = new List<CollisionShape>();
    }

    public class StaticMeshPartData
    {
        public string Name = "[Unnamed]";
        /// <summary>
        /// An empty name is kept as it is; no check is made here.
        /// </summary>
        public string MaterialName = ""; // The material name to look for when loading a mesh.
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
