#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;
using VallaDor.Collision;
using VallaDor.Math;

#endregion Using Directives

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// Skeletal mesh collision component
    /// </summary>
    public class SkeletalMeshCollisionComponent : CollisionComponent
    {
        #region Variables

        /// <summary>
        /// Skeletal mesh component
        /// </summary>
        private SkeletalMeshComponent m_SkeletalMeshComponent = null;

        // Faster lookup table
        private List<int> m_BoneIndices = new List<int>();

        #endregion Variables

        /// <summary>
        /// Default constructor
        /// </summary>
        public SkeletalMeshCollisionComponent()
        {
        }

        #region Methods

        #region Draw methods

        /// <summary>
        /// Draw the component with the given color
        /// </summary>
        /// <param name="color">color to draw with</param>
        public override void Draw(Color color)
        {
            if (m_SkeletalMeshComponent != null && m_SkeletalMeshComponent.Mesh != null)
            {
                // The bone index table fills only on the first call after it is emptied; later
                // calls read it by position.
                bool bIndexMap = (m_BoneIndices.Count == 0);

                // Shapes not tied to a bone use the mesh object matrix followed by the component's
                // world matrix.
                Matrix localMatrix = m_SkeletalMeshComponent.Mesh.ObjectMatrix * m_SkeletalMeshComponent.WorldMatrix;
                Matrix[] bones = m_SkeletalMeshComponent.GetBoneWorldTransforms();

                int cShape = 0;
                foreach (CollisionShape shape in m_SkeletalMeshComponent.Mesh.CollisionShapes)
                {
                    if (shape.BoneName.Length > 0)
                    {
                        if (bIndexMap == true)
                        {
                            int boneIndex = m_SkeletalMeshComponent.Mesh.BoneNames.IndexOf(shape.BoneName);
                            // A bone name not found in the mesh is stored as -1 so that shape is
                            // skipped every time without a new lookup.
                            m_BoneIndices.Add(boneIndex);
                        }

                        // The table holds one entry per bone-bound shape in list order, so cShape
                        // counts only those shapes and unbound shapes are skipped.
                        int realIdx = m_BoneIndices[cShape];
                        // If no bone transforms are available, bone-bound shapes are not drawn,
                        // while unbound shapes still are.
                        if (realIdx != -1 && bones != null)
                        {
                            // Bone world matrices already carry the world placement, so the
                            // component world matrix is not applied.
                            Matrix matrix = m_SkeletalMeshComponent.GetBoneWorldMatrix(realIdx);
                            shape.Draw(matrix, color);
                        }

                        cShape++;
                    }
                    else
                    {
                        shape.Draw(localMatrix, color);
                    }
                }

            }
        }    

        #endregion Draw methods

        #region Trace

        /// <summary>
        /// Perform a ray trace against the collision shape.
        /// </summary>
        /// <param name="c">Trace start</param>
        /// <param name="r">Trace radius</param>
        /// <param name="d">Trace displacement</param>
        /// <returns>true if test passed, false otherwise</returns>
        public override bool TestTrace(Vector3 c, float r, Vector3 d)
        {
            bool bHit = false;

            if (m_SkeletalMeshComponent != null && m_SkeletalMeshComponent.Mesh != null)
            {
                // The same lazy index table is shared with Draw and TraceCylinder, so whichever
                // runs first fills it.
                bool bIndexMap = (m_BoneIndices.Count == 0);

                Matrix localMatrix = m_SkeletalMeshComponent.Mesh.ObjectMatrix * m_SkeletalMeshComponent.WorldMatrix;
                Matrix[] bones = m_SkeletalMeshComponent.GetBoneWorldTransforms();

                int cShape = 0;
                foreach (CollisionShape shape in m_SkeletalMeshComponent.Mesh.CollisionShapes)
                {
                    if (shape.BoneName.Length > 0)
                    {
                        if (bIndexMap == true)
                        {
                            int boneIndex = m_SkeletalMeshComponent.Mesh.BoneNames.IndexOf(shape.BoneName);
                            m_BoneIndices.Add(boneIndex);
                        }

                        int realIdx = m_BoneIndices[cShape];
                        // As in Draw, bone-bound shapes are skipped when no transforms are available.
                        if (realIdx != -1 && bones != null)
                        {
                            Matrix matrix = m_SkeletalMeshComponent.GetBoneWorldMatrix(realIdx);
                            if (bHit == false && shape.TestTrace(matrix, c, r, d) == true)
                            {
                                // Stops at the first shape hit once the table is filled; this gives
                                // only a yes or no, not the nearest hit.
                                if (bIndexMap == false)
                                {
                                    return true;
                                }
                                bHit = true;
                            }
                        }

                        cShape++;
                    }
                    else
                    {
                        if (bHit == false && shape.TestTrace(localMatrix, c, r, d) == true)
                        {
                            if (bIndexMap == false)
                            {
                                return true;
                            }
                            bHit = true;
                        }
                    }

                }
            }

            return bHit;
        }

        /// <summary>
        /// Check a cylinder against this component
        /// </summary>
        /// <param name="origin">Cylinder origin/base</param>
        /// <param name="height">Cylinder height</param>
        /// <param name="radius">Cylinder radius</param>
        /// <param name="time">When was collision detected?</param>
        /// <param name="hitNormal">Triggered normal</param>
        /// <returns>True if the given cylinder hit the component's insance</returns>
        public override bool TraceCylinder(Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
        {
            // Time 1 means the full displacement is free; it stays 1 when nothing is hit.
            time = 1f;
            hitNormal = Vector3.Zero;
            bool bHit = false;

            if (m_SkeletalMeshComponent != null && m_SkeletalMeshComponent.Mesh != null)
            {
                bool bIndexMap = (m_BoneIndices.Count == 0);

                Matrix localMatrix = m_SkeletalMeshComponent.Mesh.ObjectMatrix * m_SkeletalMeshComponent.WorldMatrix;
                Matrix[] bones = m_SkeletalMeshComponent.GetBoneWorldTransforms();
                if (bones == null)
                {
                    // With no bone transforms the whole trace reports no hit, even for shapes not
                    // tied to a bone.
                    return bHit;
                }

                int cShape = 0;
                foreach (CollisionShape shape in m_SkeletalMeshComponent.Mesh.CollisionShapes)
                {
                    float fTime = 0f;
                    Vector3 vNormal = Vector3.Zero;

                    if (shape.BoneName.Length > 0)
                    {
                        if (bIndexMap == true)
                        {
                            int boneIndex = m_SkeletalMeshComponent.Mesh.BoneNames.IndexOf(shape.BoneName);
                            m_BoneIndices.Add(boneIndex);
                        }

                        int realIdx = m_BoneIndices[cShape];
                        if (realIdx != -1)
                        {
                            Matrix matrix = m_SkeletalMeshComponent.GetBoneWorldMatrix(realIdx);
                            if (shape.Trace(matrix, origin, height, radius, displacement, out fTime, out vNormal) == true)
                            {
                                // Only the earliest hit over all shapes is kept; shapes hit at
                                // times 0.7 and 0.3 yield 0.3 and the normal from the second.
                                if (bHit == false || fTime < time)
                                {
                                    bHit = true;
                                    time = fTime;
                                    hitNormal = vNormal;
                                }
                            }
                        }

                        cShape++;
                    }
                    else
                    {
                        if (shape.Trace(localMatrix, origin, height, radius, displacement, out fTime, out vNormal) == true)
                        {
                            if (bHit == false || fTime < time)
                            {
                                bHit = true;
                                time = fTime;
                                hitNormal = vNormal;
                            }
                        }
                    }

                }
            }

            return bHit;
        }

        /// <summary>
        /// Check a box against this component
        /// </summary>
        /// <param name="box">Box to check</param>
        /// <param name="displacement">Intended box displacement</param>
        /// <param name="time">When was collision detected?</param>
        /// <returns>True if the given box hit the component's insance</returns>
        public override bool TraceBox(OBox box, Vector3 displacement, out float time)
        {
            time = 1f;
            Log.LogWarning("SkeletalMeshCollisionComponent - Unimplemented method TraceBox!");
            return false;
        }

        /// <summary>
        /// Check a sphere against this component
        /// </summary>
        /// <param name="sphere">Sphere to check</param>
        /// <param name="displacement">Intended sphere displacement</param>
        /// <param name="time">When was collision detected?</param>
        /// <returns>True if the given sphere hit the component's insance</returns>
        public override bool TraceSphere(BoundingSphere sphere, Vector3 displacement, out float time)
        {
            time = 1f;
            Log.LogWarning("SkeletalMeshCollisionComponent - Unimplemented method TraceSphere!");
            return false;
        }

        /// <summary>
        /// Check a component against this component
        /// </summary>
        /// <param name="traceComponent">Component to check</param>
        /// <param name="displacement">Intended component displacement</param>
        /// <param name="time">When was collision detected?</param>
        /// <returns>Always false, component traces are not supported</returns>
        public override bool TraceComponent(CollisionComponent traceComponent, Vector3 displacement, out float time)
        {
            time = 1f;
            return false;
        }

        #endregion Trace

        /// <summary>
        /// Set the skeletal mesh attached to this collision component
        /// </summary>
        /// <param name="component">New skeletal mesh component</param>
        public void SetSkeletalMeshComponent(SkeletalMeshComponent component)
        {
            // Clearing the table forces a fresh bone lookup, because the new mesh may order its
            // bones differently.
            m_BoneIndices.Clear();
            m_SkeletalMeshComponent = component;
        }

        public override BoundingSphere ComputeLocalBoundingSphere()
        {
            // The first shape's sphere is copied as it is, and each later one is merged in, so no
            // empty sphere at the origin is folded into the result.
            bool bFirst = false;
            BoundingSphere sphere = new BoundingSphere();

            if (m_SkeletalMeshComponent != null && m_SkeletalMeshComponent.Mesh != null)
            {
                foreach (CollisionShape shape in m_SkeletalMeshComponent.Mesh.CollisionShapes)
                {
                    BoundingSphere tempSphere = shape.BoundingSphere;
                    if (bFirst == false)
                    {
                        bFirst = true;
                        sphere = tempSphere;
                    }
                    else
                    {
                        sphere = BoundingSphere.CreateMerged(sphere, tempSphere);
                    }
                }
            }

            // With no mesh or no shapes, a default zero-radius sphere is returned.
            return sphere;
        }

        #endregion Methods
    }
}
