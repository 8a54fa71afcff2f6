/*
 * Draws an axis-aligned textured rectangle as two triangles through the engine's graphics device.
 * The constructor builds a vertex declaration and four vertices with fixed texture coordinates.
 * Render only rewrites the X and Y of those vertices from two corner points and issues one indexed
 * draw, so Z stays 0. Dispose drops the arrays and disposes the declaration, so Render cannot be
 * used after it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Core
{
    public class QuadRenderer : IDisposable
    {
        public QuadRenderer()
        {
            m_VertexDecl = new VertexDeclaration(Engine.Instance.Device, VertexPositionTexture.VertexElements);
            m_Vertices = new VertexPositionTexture[4];
            m_Vertices[0] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 1));
            m_Vertices[1] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1));
            m_Vertices[2] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 0));
            m_Vertices[3] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 0));

            // Indices 0,1,2 and 2,3,0 form two triangles that share the diagonal from vertex 0 to
            // vertex 2.
            m_IndexBuffer = new short[6]{0,1,2,2,3,0};
        }

        public void Dispose()
        {
            m_IndexBuffer = null;
            m_Vertices = null;

            if (m_VertexDecl != null)
            {
                m_VertexDecl.Dispose();
                m_VertexDecl = null;
            }
        }

        public void Render(Vector2 v1, Vector2 v2)
        {
            Engine.Instance.Device.VertexDeclaration = m_VertexDecl;

            // v1 gives the corner with texture coordinate (0,1) and v2 the corner with (1,0); for
            // example, v1=(-1,1) and v2=(1,-1) put vertex 0 at (1,1) with UV (1,1).
            m_Vertices[0].Position.X = v2.X;
            m_Vertices[0].Position.Y = v1.Y;

            m_Vertices[1].Position.X = v1.X;
            m_Vertices[1].Position.Y = v1.Y;

            m_Vertices[2].Position.X = v1.X;
            m_Vertices[2].Position.Y = v2.Y;

            m_Vertices[3].Position.X = v2.X;
            m_Vertices[3].Position.Y = v2.Y;

            Engine.Instance.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, m_Vertices, 0, 4, m_IndexBuffer, 0,2);
            
        }

        private VertexDeclaration m_VertexDecl;

        private VertexPositionTexture[] m_Vertices;
        private short[] m_IndexBuffer;
    }
}
