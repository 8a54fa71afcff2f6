/*
 * Holds a skeletal mesh's loaded data: a placement offset, a bounding sphere and box, and the
 * skeleton as separate lists of bone names, bind-pose and inverse bind-pose matrices and hierarchy
 * indices. It also holds the mesh parts and collision shapes. The list properties hand out the
 * live lists, so callers fill and change them directly; only parts have an AddPart helper.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Animation;
using VallaDor.Collision;

namespace VallaDor.Models
{
    public class SkeletalMeshData
    {
        public Vector3 Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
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
        /// Returns the backing list itself, so edits made by a caller are seen by every holder of
        /// this object.
        /// </summary>
        public List<string> BoneNames { get { return m_Bones; } }
        public List<Matrix> BindPose { get { return m_BindPose; } }
        public List<Matrix> InverseBindPose { get { return m_InverseBindPose; } }
        public List<int> SkeletonHierarchy { get { return m_SkeletonHierarchy; } }

        public List<SkeletalMeshPartData> PartsData { get { return m_PartsData; } }
        public List<CollisionShape> CollisionShapes { get { return m_CollisionShapes; } }

        public void AddPart(SkeletalMeshPartData data)
        {
            m_PartsData.Add(data);
        }

        private Vector3 m_Offset;
        /// <summary>
        /// These constructors give zero-sized bounds at the origin until real values are assigned.
        /// </summary>
        private BoundingSphere m_BoundingSphere = new BoundingSphere();
        private BoundingBox m_BoundingBox = new BoundingBox();

        private List<string> m_Bones = new List<string>();
        private List<Matrix> m_BindPose = new List<Matrix>();
        private List<Matrix> m_InverseBindPose = new List<Matrix>();
        private List<int> m_SkeletonHierarchy = new List<int>();

        private List<SkeletalMeshPartData> m_PartsData = new List<SkeletalMeshPartData>();
        private List<CollisionShape> m_CollisionShapes = new List<CollisionShape>();
    }
}
