/*
 * Actor component with render-related state: bounds that are empty unless overridden, separate
 * hidden flags for game and editor, and per-part lists of material parameters. It also has picking
 * and deferred-render hooks that do nothing at this level.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Objects.Components
{
    // An ActorComponent is a piece of an actor and can be wrapped and attached to an actor.
    public class PrimitiveComponent : ActorComponent
    {
        public virtual BoxSphereBounds Bounds { get { return default(BoxSphereBounds); } }

        public bool HiddenGame
        {
            get { return m_bHiddenGame; }
            set { m_bHiddenGame = value; }
        }
        public bool HiddenEditor
        {
            get { return m_bHiddenEditor; }
            set { m_bHiddenEditor = value; }
        }

        // addes material parameter to component - the parameter gets applied to material prior to rendering
        public void AddMaterialParameter(MaterialParameter parameter, int partIndex)
        {
            List<MaterialParameter> parameters = null;
            if (m_MaterialParameters.TryGetValue(partIndex, out parameters))
            {
                parameters.Add(parameter);
            }
            else
            {
                parameters = new List<MaterialParameter>();
                parameters.Add(parameter);
                m_MaterialParameters[partIndex] = parameters;
            }
        }

        // removes material parameter
        public void RemoveMaterialParameter(MaterialParameter parameter, int partIndex)
        {
            List<MaterialParameter> parameters = null;
            if (m_MaterialParameters.TryGetValue(partIndex, out parameters))
            {
                parameters.Remove(parameter);
            }
        }

        internal virtual void RenderToPickBuffer()
        {
        }

        internal virtual void RenderDeferred(Vector3 highLight)
        {
        }

        protected bool m_bHiddenGame;
        protected bool m_bHiddenEditor;
        protected Dictionary<int, List<MaterialParameter>> m_MaterialParameters = new Dictionary<int,List<MaterialParameter>>();
    }
}
