/*
 * Holds one drawable piece of a static mesh: its vertex declaration, vertex and index buffers,
 * triangle and vertex counts, and a material loaded through the engine's resource manager. The
 * MaterialName setter keeps the stored name and the loaded material in step. It releases the old
 * material and loads the new one, but only while the owning mesh reports IsValid. Dispose frees
 * the three graphics objects and returns the material to the resource manager. It nulls each field
 * as it goes, so a second call finds nothing left to free.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Materials;
using VallaDor.Core;

namespace VallaDor.Models
{
    /// <summary>
    /// 静态模型的组成部分
    /// </summary>
    public class StaticMeshPart : IDisposable
    {
        #region Members
        /// <summary>
        /// Owning mesh; its IsValid flag decides whether changing MaterialName loads or releases a
        /// material at once.
        /// </summary>
        protected StaticMesh m_Owner;
        /// <summary>
        /// 静态模型部件名称
        /// </summary>
        internal string m_Name;
        /// <summary>
        /// 三角面数量
        /// </summary>
        internal int m_TriangleCount;
        /// <summary>
        /// 模型顶点数量
        /// </summary>
        internal int m_VertexCount;
        /// <summary>
        /// 模型顶点数据步长
        /// </summary>
        internal int m_VertexStride;
        /// <summary>
        /// 模型顶点定义
        /// </summary>
        internal VertexDeclaration m_VertexDeclaration;
        /// <summary>
        /// 模型顶点数据
        /// </summary>
        internal VertexBuffer m_VertexBuffer;
        /// <summary>
        /// 模型顶点索引数据
        /// </summary>
        internal IndexBuffer m_IndexBuffer;
        /// <summary>
        /// 静态模型材质资源引用
        /// </summary>
        internal ResourceName m_MaterialName = new ResourceName();
        /// <summary>
        /// Material loaded for m_MaterialName, or null when none is held; every non-null value came
        /// from LoadMaterial and is released and nulled before it is replaced or dropped.
        /// </summary>
        internal BaseMaterial m_Material = null;
        #endregion
        #region 属性
        /// <summary>
        /// 静态模型部件名
        /// </summary>
        public string Name { get { return m_Name; } }
        /// <summary>
        /// 材质名
        /// </summary>
        public ResourceName MaterialName
        {
            get
            {
                return m_MaterialName;
            }
            set
            {
                // While the owner is not valid, no load or release happens and only the name is
                // stored.
                if (m_Owner.IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_Material != null)
                        {
                            // 如果设置的资源路径与材质引用中的不同
                            if (value.FullName != m_Material.ResourceName.FullName)
                            {
                                // Reached only when the full name differs, so setting the same
                                // name again keeps the current material instead of releasing and
                                // reloading it.
                                Engine.Instance.ResourceMgr.ReleaseMaterial(m_Material);

                                // 重新请求资源加载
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
                        // An invalid name drops the current material, if there is one.
                        if (m_Material != null)
                        {
                            Engine.Instance.ResourceMgr.ReleaseMaterial(m_Material);
                            m_Material = null;
                        }
                    }
                }
                // The name is stored in every branch, even when no material was loaded, so the
                // getter returns the last value set.
                m_MaterialName = value;
            }
        }
        #endregion
        #region Construct & Destruct
        internal StaticMeshPart(StaticMesh owner)
        {
            m_Owner = owner;
        }
        public void Dispose()
        {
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

            // The material goes back through ReleaseMaterial rather than being disposed here,
            // matching how it was obtained from LoadMaterial.
            if (m_Material != null)
            {
                Engine.Instance.ResourceMgr.ReleaseMaterial(m_Material);
                m_Material = null;
            }
        }
        #endregion
    }
}
