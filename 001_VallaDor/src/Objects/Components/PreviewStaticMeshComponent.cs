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
    public class PreviewStaticMeshComponent : StaticMeshComponent
    {
        #region Properties

        /// <summary>
        /// Accesses the actual static mesh structure
        /// </summary>
        public StaticMesh StaticMesh
        {
            // This property hides the base ResourceName property, so assigning here skips the
            // resource manager entirely.
            get { return m_StaticMesh; }
            set { m_StaticMesh = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mesh">Static mesh from which to construct</param>
        public PreviewStaticMeshComponent(StaticMesh mesh)
        {
            // The mesh is handed in from outside and is not loaded through the resource manager.
            m_StaticMesh = mesh;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes component from octree
        /// </summary>
        public override void Dispose()
        {
            // The field is nulled before the base dispose, so the base does not release a mesh
            // this component never loaded.
            m_StaticMesh = null;
            
            base.Dispose();
        }

        /// <summary>
        /// Renders the static mesh
        /// </summary>
        internal override void RenderDeferred(Vector3 highLight)
        {
            // The base render already draws m_StaticMesh, so the mesh is submitted twice per call.
            base.RenderDeferred(highLight);
            
            if (m_StaticMesh != null)
            {
                m_StaticMesh.RenderDeferred(WorldMatrix, highLight, m_MaterialParameters);
            }
        }

        #endregion
    }
}
