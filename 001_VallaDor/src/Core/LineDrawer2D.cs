using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Core
{
    /// <summary>
    /// Collects screen-space lines, in pixels of its view, and draws them as one line list with
    /// the engine's line shader. The lines last one frame: Render clears them.
    /// </summary>
    public class LineDrawer2D : IDisposable
    {
        protected View m_View;

        private VertexDeclaration m_Decl;

        /// <summary>
        /// Two vertices per line, positions in pixels.
        /// </summary>
        private List<VertexPositionColor> m_Vertices = new List<VertexPositionColor>();

        public LineDrawer2D(View view)
        {
            m_View = view;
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
            m_View = null;
        }

        public void AddLine(Point startPoint, Point endPoint, Color color)
        {
            VertexPositionColor vertex = new VertexPositionColor();
            vertex.Color = color;

            vertex.Position = new Vector3(startPoint.X, startPoint.Y, 0.0f);
            m_Vertices.Add(vertex);
            vertex.Position = new Vector3(endPoint.X, endPoint.Y, 0.0f);
            m_Vertices.Add(vertex);
        }

        /// <summary>
        /// A black copy one pixel right and down is added first, so the coloured line is drawn on
        /// top of it.
        /// </summary>
        public void AddLineWithShadow(Point startPoint, Point endPoint, Color color)
        {
            AddLine(new Point(startPoint.X + 1, startPoint.Y + 1), new Point(endPoint.X + 1, endPoint.Y + 1), Color.Black);
            AddLine(startPoint, endPoint, color);
        }

        public void Purge()
        {
            m_Vertices.Clear();
        }

        /// <summary>
        /// Draws the lines over whatever the view has drawn so far, without depth testing, then
        /// clears them.
        /// </summary>
        public void Render()
        {
            if (m_Vertices.Count > 0)
            {
                // Pixels are turned into clip space here, so the shader passes positions through
                // and the lines follow the view's current size.
                VertexPositionColor[] vertices = m_Vertices.ToArray();
                float width = m_View.Width;
                float height = m_View.Height;
                for (int i = 0; i < vertices.Length; ++i)
                {
                    Vector3 pixel = vertices[i].Position;
                    vertices[i].Position = new Vector3(pixel.X / width * 2.0f - 1.0f, 1.0f - pixel.Y / height * 2.0f, 0.0f);
                }

                GraphicsDevice device = Engine.Instance.Device;
                device.RenderState.DepthBufferEnable = false;
                device.VertexDeclaration = m_Decl;

                Shaders.Shader shader = Engine.Instance.ResourceMgr.LineShader;
                shader.Effect.Begin();
                for (int i = 0; i < shader.Effect.CurrentTechnique.Passes.Count; i++)
                {
                    EffectPass pass = shader.Effect.CurrentTechnique.Passes[i];
                    pass.Begin();
                    device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
                    pass.End();
                }
                shader.Effect.End();
            }

            m_Vertices.Clear();
        }
    }
}
