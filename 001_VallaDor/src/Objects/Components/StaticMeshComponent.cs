using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Models;
using VallaDor.Math;

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// Represents a static mesh cmponent which basically holds
    /// all the stuff required to render a static mesh and have it
    /// placed in a game world.
    /// </summary>
    public class StaticMeshComponent : PrimitiveComponent
    {
        #region Members

        /// <summary>
        /// The static mesh we are referencing
        /// </summary>
        protected ResourceName m_StaticMeshTemplate;

        /// <summary>
        /// Loaded static mesh
        /// </summary>
        protected StaticMesh m_StaticMesh;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the name of the static mesh this component uses
        /// </summary>
        public ResourceName StaticMesh
        {
            get { return m_StaticMeshTemplate; }
            set
            {
                // A reload is needed when the name changes, or when the name is valid but nothing
                // is loaded, as after UnloadResources.
                bool bResourceChanged = m_StaticMeshTemplate.FullName != value.FullName || (value.IsValid && m_StaticMesh == null);

                // See if the loaded resourced is different from the one specified
                if (!bResourceChanged && m_StaticMesh != null)
                {
                    // The loaded mesh can differ from the template even when the names match, so
                    // its own name is compared too.
                    if (m_StaticMesh.ResourceName.FullName != value.FullName)
                    {
                        bResourceChanged = true;
                    }
                }

                // If so, unload the one we have and load the new one
                if (bResourceChanged)
                {
                    if (m_StaticMesh != null)
                    {
                        // The old mesh is released before the new load, so each mesh holds exactly
                        // one reference at a time.
                        Engine.Instance.ResourceMgr.ReleaseStaticMesh(m_StaticMesh);
                        m_StaticMesh = null;
                    }

                    if (value.IsValid)
                    {
                        // An invalid name leaves m_StaticMesh null, which render and bounds calls
                        // skip.
                        m_StaticMesh = Engine.Instance.ResourceMgr.LoadStaticMesh(value);
                    }
                }

                // The template is always stored, even when nothing changed.
                m_StaticMeshTemplate = value;
            }
        }

        /// <summary>
        /// Accesses the actual static mesh structure
        /// </summary>
        public StaticMesh Mesh
        {
            get { return m_StaticMesh; }
        }

        /// <summary>
        /// Returns the bounding sphere around visuals
        /// </summary>
        public override BoxSphereBounds Bounds
        {
            get
            {
                // With no mesh, default bounds are returned.
                BoxSphereBounds Bounds = new BoxSphereBounds();
                if (m_StaticMesh != null)
                {
                    Bounds = m_StaticMesh.Bounds;
                    Matrix tran = WorldMatrix;
                    // Mesh-local bounds are moved into world space through the current world
                    // matrix.
                    Bounds = Utils.TransformBounds(Bounds, ref tran);
                }
                return Bounds;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads static mesh
        /// </summary>
        public override void LoadResources()
        {
            base.LoadResources();

            // Assigning the template back to itself makes the setter's change check load the mesh
            // if it is missing.
            StaticMesh = m_StaticMeshTemplate;
        }

        /// <summary>
        /// Unloads any loaded resources
        /// </summary>
        public override void UnloadResources()
        {
            base.UnloadResources();

            if (m_StaticMesh != null)
            {
                Engine.Instance.ResourceMgr.ReleaseStaticMesh(m_StaticMesh);
                m_StaticMesh = null;
            }
        }

        /// <summary>
        /// Removes component from octree
        /// </summary>
        public override void Dispose()
        {
            if (m_StaticMesh != null)
            {
                // The mesh is released here as well as in UnloadResources. Nulling the field stops
                // a double release.
                Engine.Instance.ResourceMgr.ReleaseStaticMesh(m_StaticMesh);
                m_StaticMesh = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Renders the static mesh into the pick buffer
        /// </summary>
        internal override void RenderToPickBuffer()
        {
            base.RenderToPickBuffer();

            if (m_StaticMesh != null)
            {
                m_StaticMesh.RenderToPickBuffer(Owner.ActorId, WorldMatrix);
            }
        }

        /// <summary>
        /// Renders the static mesh
        /// </summary>
        internal override void RenderDeferred(Vector3 highLight)
        {
            base.RenderDeferred(highLight);
            if (m_StaticMesh != null)
            {
                m_StaticMesh.RenderDeferred(WorldMatrix, highLight, m_MaterialParameters);
            }
        }

        #endregion
    }
}
