/*
 * One drawable section of a SkeletalMesh: its vertex and index buffers, vertex declaration, counts
 * and material. The internal fields are filled by code elsewhere in the assembly. The MaterialName
 * setter obtains and returns materials through the engine's resource manager so each load is
 * paired with a release. Dispose frees the GPU buffers and returns the material.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Models
{
    public class SkeletalMeshPart : IDisposable
    {
        #region Fields

        //owner data
        protected SkeletalMesh m_Owner;

        //part data
        internal string m_Name;
        internal int m_TriangleCount;
        internal int m_VertexCount;
        internal int m_VertexStride;
        internal VertexDeclaration m_VertexDeclaration;
        internal VertexBuffer m_VertexBuffer;
        internal IndexBuffer m_IndexBuffer;

        //material
        internal ResourceName m_MaterialName = default(ResourceName);
        /// <summary>
        /// Null when the name is invalid, or when the owner was not valid at the time the name was
        /// set.
        /// </summary>
        internal BaseMaterial m_Material;

        public string Name
        {
            get { return m_Name;  }
        }

        public ResourceName MaterialName
        {
            get { return m_MaterialName; }
            set
            {
                // While the owner is not valid, only the name is recorded and no material is
                // loaded.
                if (m_Owner.IsValid == true)
                {
                    if (value.IsValid == true)
                    {
                        if (m_Material != null)
                        {
                            // Setting the same full name keeps the current material, with no
                            // release and reload.
                            if (value.FullName != m_Material.ResourceName.FullName)
                            {
                                // Releases the old material before loading its replacement so it
                                // is not held twice.
                                Engine.Instance.ResourceMgr.ReleaseMaterial(m_Material);
                                m_Material = Engine.Instance.ResourceMgr.LoadMaterial(value);
                            }
                        }
                        else
                        {
                            m_Material = Engine.Instance.ResourceMgr.LoadMaterial(value);
                        }
                    }
                    else
                    {
                        // An invalid name drops any current material.
                        if (m_Material != null)
                        {
                            Engine.Instance.ResourceMgr.ReleaseMaterial(m_Material);
                            m_Material = null;
                        }
                    }
                }

                // The name is stored in every case, even when no material was loaded.
                m_MaterialName = value;
            }
        }

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        internal SkeletalMeshPart(SkeletalMesh owner)
        {
            // Kept so the MaterialName setter can check whether the owner is valid.
            m_Owner = owner;
        }

        /// <summary>
        /// Release all resources taken
        /// </summary>
        public void Dispose()
        {
            // Each resource is nulled after freeing, so a second Dispose does nothing.
            if (m_VertexDeclaration != null)
            {
                m_VertexDeclaration.Dispose();
                m_VertexDeclaration = null;
            }

            if (m_VertexBuffer != null)
            {
                m_VertexBuffer.Dispose();
                m_VertexBuffer = null;
            }

            if (m_IndexBuffer != null)
            {
                m_IndexBuffer.Dispose();
                m_IndexBuffer = null;
            }

            if (m_Material != null)
            {
                // Handed back through the resource manager instead of disposed, matching how it
                // was obtained.
                Engine.Instance.ResourceMgr.ReleaseMaterial(m_Material);
                m_Material = null;
            }
        }
    }
}
