/*
 * Builds a fixed grid once, at construction, as an array of vertex pairs. Each Render runs the
 * base gizmo render and then hands that array and the grid's own vertex declaration to the shared
 * world-space line path in LineDrawer3D. Dispose releases the declaration and drops the array
 * before the base Dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using VallaDor.Core;

namespace VallaDor.Gizmos
{
    /// <summary>
    /// Reference grid on the ground plane through the origin: 2048 units across, a line every 16
    /// units, with the two centre lines brighter.
    /// </summary>
    public class GridGizmo : Gizmo
    {
        #region Class Members

        private VertexDeclaration m_Decl;                           // Vertex declaration
        private VertexPositionColor[] m_Lines;                      // Vertex buffer

        #endregion

        #region Class Constructors/Destructors
        public GridGizmo()
            : base()
        {
            m_Decl = new VertexDeclaration(Engine.Instance.Device, VertexPositionColor.VertexElements);
            // The grid never changes, so its geometry is built here once rather than every frame.
            BuildGridGeometry();
        }

        public override void Dispose()
        {
            if (m_Decl != null)
            {
                m_Decl.Dispose();
                m_Decl = null;
            }

            m_Lines = null;

            base.Dispose();
        }
        #endregion

        #region Private Methods
        // Render grid
        internal override void Render()
        {
            base.Render();

            // Render the grid
            LineDrawer3D.RenderLineList(m_Decl, m_Lines);
        }

        // Build grid geometry
        private void BuildGridGeometry()
        {
            // With a step of 16 and a half size of 1024, the loop runs 64 times (16, 32, ...
            // 1024). Both values are exact in float, so 1024 itself is reached. Four lines per
            // step give 256 lines, and with the 2 centre lines that makes 258 lines, or 516
            // vertices.
            float fStep = 16;
            float fGridSize = 2048;
            List<VertexPositionColor> lines = new List<VertexPositionColor>();

            // Each pair spans the full width through the origin: ForwardStart is (0,0,-1024),
            // ForwardEnd (0,0,1024), RightStart (1024,0,0) and RightEnd (-1024,0,0). The loop adds
            // sideways-shifted copies of them.
            Vector3 ForwardStart = Vector3.Forward * fGridSize * 0.5f;
            Vector3 ForwardEnd = -Vector3.Forward * fGridSize * 0.5f;
            Vector3 RightStart = Vector3.Right * fGridSize * 0.5f;
            Vector3 RightEnd = -Vector3.Right * fGridSize * 0.5f;

            // Four lines per step, one on each side of the two centre lines, out to 1024 on each
            // side.
            Color color = new Color(32, 32, 32);
            for (float i = fStep; i <= fGridSize * 0.5f; i += fStep)
            {
                AddLine(lines, ForwardStart + Vector3.Right * i, ForwardEnd + Vector3.Right * i, color);
                AddLine(lines, ForwardStart - Vector3.Right * i, ForwardEnd - Vector3.Right * i, color);
                AddLine(lines, RightStart + Vector3.Forward * i, RightEnd + Vector3.Forward * i, color);
                AddLine(lines, RightStart - Vector3.Forward * i, RightEnd - Vector3.Forward * i, color);
            }

            // The loop starts one step out, so the centre lines are added only here, once, in the
            // brighter colour.
            color = new Color(64, 64, 64);
            AddLine(lines, ForwardStart, ForwardEnd, color);
            AddLine(lines, RightStart, RightEnd, color);

            m_Lines = lines.ToArray();
        }

        private static void AddLine(List<VertexPositionColor> lines, Vector3 start, Vector3 end, Color color)
        {
            // VertexPositionColor is a struct, so each Add stores a copy, and the same local can
            // then be changed for the second end.
            VertexPositionColor vertex = new VertexPositionColor();
            vertex.Color = color;

            vertex.Position = start;
            lines.Add(vertex);
            vertex.Position = end;
            lines.Add(vertex);
        }
        #endregion
    }
}
