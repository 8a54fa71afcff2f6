using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Animation;
using VallaDor.Core;

namespace VallaDor.Models
{
    /// <summary>
    /// This class represents an engine's rendereable skinned mesh: the parts, collision shapes and
    /// bounds of a StaticMesh plus the skeleton that the animation players and trees pose.
    /// </summary>
    public class SkeletalMesh : Resource
    {
        private BoxSphereBounds m_Bounds = new BoxSphereBounds();

        /// <summary>
        /// Returns the SkeletalMesh bounding box, in the mesh's local space (bind pose).
        /// </summary>
        public BoxSphereBounds Bounds
        {
            get
            {
                // Cached and rebuilt only after Offset changes, as in StaticMesh.
                if (m_bBoundsDirty)
                {
                    Quaternion rot;
                    Vector3 scale, translation;
                    m_ObjectMatrix.Decompose(out scale, out rot, out translation);
                    m_Bounds.Origin = (m_ModelBoundingBox.Min + m_ModelBoundingBox.Max) * 0.5f + translation;
                    m_Bounds.SphereRadius = m_ModelBoundingSphere.Radius;
                    Vector3 max = Vector3.Transform(m_ModelBoundingBox.Max, rot);
                    Vector3 min = Vector3.Transform(m_ModelBoundingBox.Min, rot);
                    Vector3 newMax = new Vector3(System.Math.Max(max.X, min.X), System.Math.Max(max.Y, min.Y), System.Math.Max(max.Z, min.Z));
                    Vector3 newMin = new Vector3(System.Math.Min(max.X, min.X), System.Math.Min(max.Y, min.Y), System.Math.Min(max.Z, min.Z));
                    // BoxExtent holds the full size of the box, as in StaticMesh.
                    m_Bounds.BoxExtent = newMax - newMin;
                    m_bBoundsDirty = false;
                }
                return m_Bounds;
            }
        }

        /// <summary>
        /// List of mesh parts.
        /// </summary>
        private List<SkeletalMeshPart> m_ModelParts = new List<SkeletalMeshPart>();

        /// <summary>
        /// Offset of the skeletal mesh (to center it for rotation).
        /// </summary>
        private Matrix m_ObjectMatrix = Matrix.Identity;

        /// <summary>
        /// Whether the bounds must be recomputed.
        /// </summary>
        private bool m_bBoundsDirty = true;

        private BoundingSphere m_ModelBoundingSphere;
        private BoundingBox m_ModelBoundingBox;

        /// <summary>
        /// The skeleton, one entry per bone in each list: bone name, bind pose (relative to the
        /// parent bone), inverse bind pose (inverse of the bone's model-space bind pose) and parent
        /// index (-1 for the root, otherwise lower than the bone's own index).
        /// </summary>
        private List<string> m_BoneNames = new List<string>();
        private List<Matrix> m_BindPose = new List<Matrix>();
        private List<Matrix> m_InverseBindPose = new List<Matrix>();
        private List<int> m_SkeletonHierarchy = new List<int>();
        private SkinningData m_SkinningData;

        public Vector3 Offset
        {
            get { return m_ObjectMatrix.Translation; }
            set
            {
                m_bBoundsDirty = true;
                m_ObjectMatrix.Translation = value;
            }
        }

        public Matrix ObjectMatrix
        {
            get { return m_ObjectMatrix; }
        }

        /// <summary>
        /// The rendered parts; a part's index is the key of its material parameter overrides.
        /// </summary>
        public List<SkeletalMeshPart> Parts
        {
            get { return m_ModelParts; }
        }

        /// <summary>
        /// Collision shapes for collision detection; a shape with a BoneName follows that bone.
        /// </summary>
        private List<VallaDor.Collision.CollisionShape> m_CollisionShapes = new List<VallaDor.Collision.CollisionShape>();

        public List<VallaDor.Collision.CollisionShape> CollisionShapes
        {
            get { return m_CollisionShapes; }
        }

        /// <summary>
        /// Bone names, indexed as the bones of SkinningData.
        /// </summary>
        public List<string> BoneNames
        {
            get { return m_BoneNames; }
        }

        /// <summary>
        /// Bind pose, inverse bind pose and hierarchy of the skeleton.
        /// </summary>
        public SkinningData SkinningData
        {
            get { return m_SkinningData; }
        }

        /// <summary>
        /// Initialize the object.
        /// </summary>
        public override bool Init(ResourceName resname)
        {
            // Part material names are re-assigned through the MaterialName setter, which loads
            // only once the mesh is valid.
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                foreach (SkeletalMeshPart part in m_ModelParts)
                    part.MaterialName = part.m_MaterialName;
            }
            return m_bInit;
        }

        /// <summary>
        /// Release all resources used by this mesh. A second call finds nothing left to release.
        /// </summary>
        public override void Dispose()
        {
            while (m_ModelParts.Count > 0)
            {
                m_ModelParts[0].Dispose();
                m_ModelParts.Remove(m_ModelParts[0]);
            }
            m_CollisionShapes.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Reads the file's data. Layout (the StaticMesh layout with the skeleton after the bounds):
        ///   Int32 discarded (size placeholder)
        ///   Vector3 offset ; Vector3 sphereCenter ; ReadObject&lt;float&gt; sphereRadius ; Vector3 boxMin ; Vector3 boxMax
        ///   Int32 boneCount ; { String name ; Matrix bindPose ; Matrix inverseBindPose ; Int32 parent } * boneCount
        ///       (Matrix = ReadMatrix, 16 Singles M11..M44; bindPose is relative to the parent bone,
        ///        inverseBindPose is the inverse of the model-space bind pose; parent is -1 for the root)
        ///   Int32 partCount ; { String name ; Int32 triangleCount ; Int32 vertexCount ; Int32 vertexStride ;
        ///                       String materialFullName ; ReadObject&lt;VertexDeclaration&gt; ;
        ///                       ReadObject&lt;VertexBuffer&gt; ; ReadObject&lt;IndexBuffer&gt; } * partCount
        ///   Int32 shapeCount ; { String shapeTypeAQN ; Int32 propCount ;
        ///                        { String name ; String typeAQN ; String value } * propCount } * shapeCount
        /// </summary>
        /// <param name="input">The content reader.</param>
        internal void ReadData(ContentReader input)
        {
            // The size field is read only to move past it.
            Int32 FileSize = input.ReadInt32();

            // Read general info.
            Offset = input.ReadVector3();
            Vector3 Center = input.ReadVector3();
            float Radius = input.ReadObject<float>();
            m_ModelBoundingSphere = new BoundingSphere(Center, Radius);

            Vector3 Min = input.ReadVector3();
            Vector3 Max = input.ReadVector3();
            m_ModelBoundingBox = new BoundingBox(Min, Max);

            // Read the skeleton.
            int BoneCount = input.ReadInt32();
            for (int i = 0; i < BoneCount; ++i)
            {
                m_BoneNames.Add(input.ReadString());
                m_BindPose.Add(input.ReadMatrix());
                m_InverseBindPose.Add(input.ReadMatrix());
                m_SkeletonHierarchy.Add(input.ReadInt32());
            }
            m_SkinningData = new SkinningData(m_BindPose, m_InverseBindPose, m_SkeletonHierarchy);

            // Read model parts info.
            int ModelPartsCount = input.ReadInt32();
            for (int i = 0; i < ModelPartsCount; ++i)
            {
                SkeletalMeshPart Part = new SkeletalMeshPart(this);
                Part.m_Name = input.ReadString();
                Part.m_TriangleCount = input.ReadInt32();
                Part.m_VertexCount = input.ReadInt32();
                Part.m_VertexStride = input.ReadInt32();
                string PartMatName = input.ReadString();
                Part.m_MaterialName = new ResourceName(PartMatName);
                Part.m_VertexDeclaration = input.ReadObject<VertexDeclaration>();
                Part.m_VertexBuffer = input.ReadObject<VertexBuffer>();
                Part.m_IndexBuffer = input.ReadObject<IndexBuffer>();
                m_ModelParts.Add(Part);
            }

            // Read collision shapes.
            StaticMesh.ReadCollisionShapes(input, m_CollisionShapes);
        }

        /// <summary>
        /// Renders the skinned parts into the G-buffer with each material's skin shader.
        /// </summary>
        /// <param name="worldMatrix">The component's world matrix.</param>
        /// <param name="skinTransforms">The matrix palette; it already holds the world placement.</param>
        internal void RenderDeferred(Matrix worldMatrix,
            Matrix[] skinTransforms,
            Vector3 highLight,
            Dictionary<int, List<Materials.MaterialParameter>> materialParams)
        {
            if (m_ModelParts.Count == 0) return;
            Engine.Instance.WorldMatrix = m_ObjectMatrix * worldMatrix;
            GraphicsDevice device = Engine.Instance.Device;

            // Render each mesh part separately.
            int nMesh = 0;
            foreach (SkeletalMeshPart part in m_ModelParts)
            {
                // A material without a skin shader (water) cannot draw a skinned part, so the
                // default material is used instead, as for a part with no material.
                Materials.BaseMaterial material = part.m_Material;
                if (material == null || material.SkinShader == null)
                    material = Engine.Instance.ResourceMgr.DefaultMaterial;
                Shaders.ShaderSkin shader = material.SkinShader;

                // Overrides are keyed by the part's position in m_ModelParts.
                List<Materials.MaterialParameter> matParams = null;
                if (materialParams.TryGetValue(nMesh, out matParams))
                {
                    foreach (Materials.MaterialParameter param in matParams)
                        param.UpdateMaterial(material);
                }
                shader.SetBones(skinTransforms);
                shader.SetParameters(material, highLight);

                shader.Effect.Begin();
                shader.Effect.Techniques[0].Passes[0].Begin();

                device.VertexDeclaration = part.m_VertexDeclaration;
                device.Vertices[0].SetSource(part.m_VertexBuffer, 0, part.m_VertexStride);
                device.Indices = part.m_IndexBuffer;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.m_VertexCount, 0, part.m_TriangleCount);

                shader.Effect.Techniques[0].Passes[0].End();
                shader.Effect.End();

                // The overrides are undone after each draw so a shared material does not keep them.
                if (matParams != null)
                {
                    foreach (Materials.MaterialParameter param in matParams)
                        param.RestoreMaterial(material);
                }

                nMesh++;
            }
        }

        internal void RenderToPickBuffer(int id, Matrix worldMatrix, Matrix[] skinTransforms)
        {
            if (m_ModelParts.Count == 0) return;
            Engine.Instance.WorldMatrix = m_ObjectMatrix * worldMatrix;
            GraphicsDevice device = Engine.Instance.Device;
            // Every part is drawn with the shared skinned pick shader, with no per-part material.
            Shaders.ShaderFillPickBufferSkin Shader = Engine.Instance.ResourceMgr.PickBufferFillSkinShader;
            Shader.SetId(id);
            Shader.SetBones(skinTransforms);
            Shader.SetParameters(null);

            Shader.Effect.Begin();
            Shader.Effect.Techniques[0].Passes[0].Begin();
            foreach (SkeletalMeshPart part in m_ModelParts)
            {
                device.VertexDeclaration = part.m_VertexDeclaration;
                device.Vertices[0].SetSource(part.m_VertexBuffer, 0, part.m_VertexStride);
                device.Indices = part.m_IndexBuffer;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.m_VertexCount, 0, part.m_TriangleCount);
            }
            Shader.Effect.Techniques[0].Passes[0].End();
            Shader.Effect.End();
        }

        /// <summary>
        /// Draws a debug line from each bone to its parent.
        /// </summary>
        /// <param name="boneWorldTransforms">World transforms of the bones, indexed as BoneNames.</param>
        public void RenderSkeleton(Matrix[] boneWorldTransforms)
        {
            for (int i = 0; i < boneWorldTransforms.Length; ++i)
            {
                int parent = m_SkeletonHierarchy[i];
                if (parent >= 0)
                {
                    Engine.Instance.RenderView.DebugDrawer.DrawLine3D(boneWorldTransforms[parent].Translation,
                        boneWorldTransforms[i].Translation, Color.Yellow);
                }
            }
        }

        /// <summary>
        /// Creates a skeletal mesh object indiferently from an editor or in game context; null
        /// when loading or Init fails.
        /// </summary>
        public static SkeletalMesh CreateSkeletalMesh(ResourceName resname)
        {
            SkeletalMesh skeletalMesh = Engine.Instance.LoadAsset<SkeletalMesh>(resname.LoadPath);

            if (skeletalMesh != null && skeletalMesh.Init(resname)) return skeletalMesh;
            return null;
        }
    }
}
