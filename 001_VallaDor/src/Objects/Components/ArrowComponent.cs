/*
 * Draws a debug arrow along the component's world Forward axis after the base deferred render has
 * run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Audio;

namespace VallaDor.Objects.Components
{
    public class ArrowComponent : PrimitiveComponent
    {
        protected const float m_fArrowLength = 50.0f;

		internal override void RenderDeferred(Vector3 highLight)
		{
            base.RenderDeferred(highLight);

            Matrix mtxLocalToWorld = this.WorldMatrix;
            Vector3 from = mtxLocalToWorld.Translation;
            // The tip lies 50 units from the world position along Forward.
            Vector3 to = from + mtxLocalToWorld.Forward * m_fArrowLength;
            // The head lines are a quarter of the shaft length, 12.5 units. Each one runs back
            // from the tip by that much and out by that much along plus or minus Right or Up, so
            // the four lines form a pyramid-shaped head.
            float arrowHeadOffset = m_fArrowLength * 0.25f;
            Engine.Instance.RenderView.DebugDrawer.DrawLine3D(from, to, Color.White);
            Engine.Instance.RenderView.DebugDrawer.DrawLine3D(to, to - mtxLocalToWorld.Right * arrowHeadOffset - mtxLocalToWorld.Forward * arrowHeadOffset, Color.White);
            Engine.Instance.RenderView.DebugDrawer.DrawLine3D(to, to + mtxLocalToWorld.Right * arrowHeadOffset - mtxLocalToWorld.Forward * arrowHeadOffset, Color.White);
            Engine.Instance.RenderView.DebugDrawer.DrawLine3D(to, to - mtxLocalToWorld.Up * arrowHeadOffset - mtxLocalToWorld.Forward * arrowHeadOffset, Color.White);
            Engine.Instance.RenderView.DebugDrawer.DrawLine3D(to, to + mtxLocalToWorld.Up * arrowHeadOffset - mtxLocalToWorld.Forward * arrowHeadOffset, Color.White);
		}
    }
}
