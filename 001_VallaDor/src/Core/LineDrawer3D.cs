using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Core
{
    /// <summary>
    /// Collects world-space lines with a colour at each end and draws them into the G-buffer as
    /// one unlit, vertex-coloured line list, the way the gizmos draw. The lines last one frame:
    /// Render clears them.
    /// </summary>
    public class LineDrawer3D : IDisposable
    {
        private VertexDeclaration m_Decl;

        /// <summary>
        /// Two vertices per line.
        /// </summary>
        private List<VertexPositionColor> m_Vertices = new List<VertexPositionColor>();

        public LineDrawer3D()
        {
            m_Decl = new VertexDeclaration(Engine.Instance.Device, VertexPositionColor.VertexElements);
        }

        /// <summary>
        /// Each field is set to null after disposal, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Decl != null)
            {
                m_Decl.Dispose();
                m_Decl = null;
            }

            m_Vertices.Clear();
        }

        public void AddLine(Vector3 startPoint, Color startColor, Vector3 endPoint, Color endColor)
        {
            VertexPositionColor vertex = new VertexPositionColor();

            vertex.Position = startPoint;
            vertex.Color = startColor;
            m_Vertices.Add(vertex);

            vertex.Position = endPoint;
            vertex.Color = endColor;
            m_Vertices.Add(vertex);
        }

        public void Purge()
        {
            m_Vertices.Clear();
        }

        /// <summary>
        /// Draws the lines with the render view's camera, then clears them.
        /// </summary>
        public void Render()
        {
            if (m_Vertices.Count > 0)
            {
                RenderLineList(m_Decl, m_Vertices.ToArray());
            }

            m_Vertices.Clear();
        }

        /// <summary>
        /// Draws a line list of world-space points with the render view's camera, unlit and
        /// vertex-coloured.
        /// </summary>
        internal static void RenderLineList(VertexDeclaration decl, VertexPositionColor[] vertices)
        {
            // The points are already in world space.
            Engine.Instance.WorldMatrix = Matrix.Identity;
            Engine.Instance.Device.VertexDeclaration = decl;

            Shaders.Shader shader = Engine.Instance.ResourceMgr.RenderGBufferUnlitShader;
            shader.Effect.Parameters["WorldViewProj"].SetValue(Engine.Instance.WorldViewProjectionMatrix);
            shader.Effect.Parameters["ViewDistance"].SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
            shader.Effect.Parameters["EmissiveColor"].SetValue(Color.White.ToVector3());
            shader.Effect.Parameters["EmissiveMap"].SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);

            shader.Render("VertexColor", delegate()
            {
                Engine.Instance.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
            }, null);

            // Restores the shared shader's default technique for later draws.
            shader.Effect.CurrentTechnique = shader.Effect.Techniques["Default"];
        }
    }
}
