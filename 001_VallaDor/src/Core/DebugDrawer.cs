/*
 * Collects debug drawing requests during a frame and draws them later. Text and sphere requests
 * are queued in lists, while lines go to 2D and 3D line drawers that are created on first use. The
 * box, circle, axis, arrow, grid and cylinder helpers break each shape into 3D line segments. The
 * internal render methods draw the queued text and clear it, render the line drawers, and turn
 * each queued sphere into circle lines before clearing that queue. Dispose releases the drawers
 * and the sprite batch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor.Math;

namespace VallaDor.Core
{
    public class DebugDrawer : IDisposable
    {
        /// <summary>
        /// Passed to the 2D line drawer, and read for the camera rotation when spheres are
        /// rendered.
        /// </summary>
        protected View m_View;

        /// <summary>
        /// One queued text request. When bShadow is set, a black copy is drawn first, one pixel
        /// right and one pixel down.
        /// </summary>
        public struct DebugTextData
        {
            public int x;
            public int y;
            public string text;
            public Color color;
            public bool bShadow;
        }
        /// <summary>
        /// Filled by DrawDebugText and emptied by each RenderDebugText call, so each request is
        /// drawn once.
        /// </summary>
        private List<DebugTextData> m_DebugText;

        /// <summary>
        /// One queued sphere request. VertexCount is the number of segments in the outline circle.
        /// </summary>
        public struct DebugSphereData
        {
            public Vector3 Location;
            public float Radius;
            public int VertexCount;
            public Color color;
        }
        private List<DebugSphereData> m_DebugSpheres;

        protected SpriteBatch m_SpriteBatch;

        /// <summary>
        /// Both drawers are created lazily on the first 2D or 3D line request. They stay null if
        /// unused, which is why Purge, the render methods and Dispose all check for null.
        /// </summary>
        private LineDrawer2D m_Line2DDrawer;
        private LineDrawer3D m_Line3DDrawer;

        public DebugDrawer(View view)
        {
            m_View = view;
            // Requires Engine.Instance and its device to exist before a DebugDrawer is
            // constructed.
            m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);
            m_DebugText = new List<DebugTextData>();
            m_DebugSpheres = new List<DebugSphereData>();
        }

        /// <summary>
        /// Each resource is released and then set to null, so a second call skips it. The render
        /// methods must not run after this, because the sprite batch and view are gone.
        /// </summary>
        public void Dispose()
        {
            if (m_Line3DDrawer != null)
            {
                m_Line3DDrawer.Dispose();
                m_Line3DDrawer = null;
            }

            if (m_Line2DDrawer != null)
            {
                m_Line2DDrawer.Dispose();
                m_Line2DDrawer = null;
            }

            if (m_SpriteBatch != null)
            {
                m_SpriteBatch.Dispose();
                m_SpriteBatch = null;
            }

            m_View = null;
        }

        /// <summary>
        /// Only queues the request; nothing appears until RenderDebugText runs. x and y are the
        /// screen position handed to DrawString.
        /// </summary>
        public void DrawDebugText(string text, int x, int y, Color color, bool bShadow)
        {
            DebugTextData DrawData = new DebugTextData();
            DrawData.x = x;
            DrawData.y = y;
            DrawData.color = color;
            DrawData.text = text;
            DrawData.bShadow = bShadow;
            m_DebugText.Add(DrawData);
        }

        /// <summary>
        /// Creates the 2D drawer with the view on first use. The shadow variant is delegated to the
        /// drawer.
        /// </summary>
        public void DrawLine2D(Point startPoint, Point endPoint, Color color, bool bShadow)
        {
            if (m_Line2DDrawer == null)
            {
                m_Line2DDrawer = new LineDrawer2D(m_View);
            }

            if (bShadow == true)
            {
                m_Line2DDrawer.AddLineWithShadow(startPoint, endPoint, color);
            }
            else
            {
                m_Line2DDrawer.AddLine(startPoint, endPoint, color);
            }
        }

        /// <summary>
        /// Each end has its own color, and the line drawer interpolates between them.
        /// </summary>
        public void DrawLine3D(Vector3 startPoint, Color startColor, Vector3 endPoint, Color endColor)
        {
            if (m_Line3DDrawer == null)
            {
                m_Line3DDrawer = new LineDrawer3D();
            }
            m_Line3DDrawer.AddLine(startPoint, startColor, endPoint, endColor);
        }

        public void DrawLine3D(Vector3 startPoint, Vector3 endPoint, Color color)
        {
            DrawLine3D(startPoint, color, endPoint, color);
        }

        /// <summary>
        /// Draws the rotation's X, Y and Z axes as red, green and blue lines, each Length units
        /// long.
        /// </summary>
        public void DrawAxis(Vector3 Location, Quaternion Rotation, int Length)
        {
            Vector3 Axis_X, Axis_Y, Axis_Z;
            QuatUtils.GetAxes(Rotation, out Axis_X, out Axis_Y, out Axis_Z);

            DrawLine3D(Location, Location + Axis_X * Length, Color.Red);
            DrawLine3D(Location, Location + Axis_Y * Length, Color.Green);
            DrawLine3D(Location, Location + Axis_Z * Length, Color.Blue);
        }

        /// <summary>
        /// Axis-aligned box whose Extent is the full size. Multiplying component-wise by a unit
        /// vector keeps one component per axis. For example, Extent (4,2,6) gives half vectors
        /// (0,0,-3), (2,0,0) and (0,1,0).
        /// </summary>
        public void DrawBox(Vector3 Center, Vector3 Extent, Color color)
        {
            Vector3[] ptVertices = new Vector3[8];

            Vector3 AxisX = Vector3.Forward * Extent * 0.5f;
            Vector3 AxisY = Vector3.Right * Extent * 0.5f;
            Vector3 AxisZ = Vector3.Up * Extent * 0.5f;

            // Vertices 0–3 form the bottom face and 4–7 the top face, in the same winding, so
            // vertex i sits directly below vertex i+4.
            ptVertices[0] = Center - AxisX - AxisY - AxisZ;
            ptVertices[1] = Center - AxisX + AxisY - AxisZ;
            ptVertices[2] = Center + AxisX + AxisY - AxisZ;
            ptVertices[3] = Center + AxisX - AxisY - AxisZ;

            ptVertices[4] = Center - AxisX - AxisY + AxisZ;
            ptVertices[5] = Center - AxisX + AxisY + AxisZ;
            ptVertices[6] = Center + AxisX + AxisY + AxisZ;
            ptVertices[7] = Center + AxisX - AxisY + AxisZ;

            // The twelve edges are drawn as the bottom loop, then the 0–4 edge with the top loop,
            // then the remaining verticals 1–5, 2–6 and 3–7.
            DrawLine3D(ptVertices[0], ptVertices[1], color);
            DrawLine3D(ptVertices[1], ptVertices[2], color);
            DrawLine3D(ptVertices[2], ptVertices[3], color);
            DrawLine3D(ptVertices[3], ptVertices[0], color);

            DrawLine3D(ptVertices[0], ptVertices[4], color);
            DrawLine3D(ptVertices[4], ptVertices[5], color);
            DrawLine3D(ptVertices[5], ptVertices[6], color);
            DrawLine3D(ptVertices[6], ptVertices[7], color);
            DrawLine3D(ptVertices[7], ptVertices[4], color);

            DrawLine3D(ptVertices[1], ptVertices[5], color);
            DrawLine3D(ptVertices[2], ptVertices[6], color);
            DrawLine3D(ptVertices[3], ptVertices[7], color);
        }

        /// <summary>
        /// Oriented box built from three half-axis vectors, using the same vertex layout and edge
        /// order as the other overload. It is a true box only when the vectors are perpendicular.
        /// </summary>
        public void DrawBox(Vector3 Center, Vector3 HalfForward, Vector3 HalfRight, Vector3 HalfUp, Color color)
        {
            Vector3[] ptVertices = new Vector3[8];

            ptVertices[0] = Center - HalfForward - HalfRight - HalfUp;
            ptVertices[1] = Center - HalfForward + HalfRight - HalfUp;
            ptVertices[2] = Center + HalfForward + HalfRight - HalfUp;
            ptVertices[3] = Center + HalfForward - HalfRight - HalfUp;

            ptVertices[4] = Center - HalfForward - HalfRight + HalfUp;
            ptVertices[5] = Center - HalfForward + HalfRight + HalfUp;
            ptVertices[6] = Center + HalfForward + HalfRight + HalfUp;
            ptVertices[7] = Center + HalfForward - HalfRight + HalfUp;

            DrawLine3D(ptVertices[0], ptVertices[1], color);
            DrawLine3D(ptVertices[1], ptVertices[2], color);
            DrawLine3D(ptVertices[2], ptVertices[3], color);
            DrawLine3D(ptVertices[3], ptVertices[0], color);

            DrawLine3D(ptVertices[0], ptVertices[4], color);
            DrawLine3D(ptVertices[4], ptVertices[5], color);
            DrawLine3D(ptVertices[5], ptVertices[6], color);
            DrawLine3D(ptVertices[6], ptVertices[7], color);
            DrawLine3D(ptVertices[7], ptVertices[4], color);

            DrawLine3D(ptVertices[1], ptVertices[5], color);
            DrawLine3D(ptVertices[2], ptVertices[6], color);
            DrawLine3D(ptVertices[3], ptVertices[7], color);
        }

        /// <summary>
        /// Rotates Right*Radius around Axis in equal angular steps. The result is a flat circle of
        /// the given radius only when Right is perpendicular to Axis. For example, VertexCount 4
        /// gives steps of 90° and a square. A count of 0 draws nothing, and a negative count throws
        /// when the array is allocated.
        /// </summary>
        public void DrawCircle(Vector3 Center, float Radius, Vector3 Axis, Vector3 Right, int VertexCount, Color color)
        {
            Vector3[] ptVertices = new Vector3[VertexCount];

            float fStep = MathHelper.TwoPi / VertexCount;
            for (int i = 0; i < VertexCount; ++i)
            {
                float fAngle = i * fStep;
                Quaternion quat = Quaternion.CreateFromAxisAngle(Axis, fAngle);
                ptVertices[i] = Center + Vector3.Transform(Right * Radius, quat);
            }

            for (int i = 0; i < VertexCount; ++i)
            {
                // The modulo wraps the last vertex back to vertex 0, which closes the loop.
                DrawLine3D(ptVertices[i], ptVertices[(i + 1) % VertexCount], color);
            }
        }

        /// <summary>
        /// Only queues the sphere. Its outline is built in RenderSpheres from the camera rotation
        /// at that time.
        /// </summary>
        public void DrawSphere(Vector3 Center, float Radius, int VertexCount, Color color)
        {
            DebugSphereData SphereData = new DebugSphereData();
            SphereData.Location = Center;
            SphereData.Radius = Radius;
            SphereData.VertexCount = VertexCount;
            SphereData.color = color;
            m_DebugSpheres.Add(SphereData);
        }

        /// <summary>
        /// The shaft runs along the rotation's X axis. Each of the four cap lines steps back
        /// fCapSize along X and out fCapSize along ±Y or ±Z, forming a four-pronged head. The
        /// initial axis values are overwritten by GetAxes.
        /// </summary>
        public void DrawArrow(Vector3 start, float fLength, Quaternion rotation, float fCapSize, Color color)
        {
            Vector3 Axis_X = Vector3.Zero;
            Vector3 Axis_Y = Vector3.Zero;
            Vector3 Axis_Z = Vector3.Up;
            QuatUtils.GetAxes(rotation, out Axis_X, out Axis_Y, out Axis_Z);
            Vector3 end = start + Axis_X * fLength;
            DrawLine3D(start, end, color);
            DrawLine3D(end, end - Axis_Y * fCapSize - Axis_X * fCapSize, color);
            DrawLine3D(end, end + Axis_Y * fCapSize - Axis_X * fCapSize, color);
            DrawLine3D(end, end - Axis_Z * fCapSize - Axis_X * fCapSize, color);
            DrawLine3D(end, end + Axis_Z * fCapSize - Axis_X * fCapSize, color);
        }

        /// <summary>
        /// Draws a fixed 2048-unit square grid centred on the origin in the Forward/Right plane,
        /// with a line every 16 units. i runs from 16 to 1024, which is 64 passes of 4 lines, or
        /// 256 dim lines. The two centre lines at offset 0 are drawn afterwards in a brighter gray.
        /// </summary>
        public void DrawGrid()
        {
            float fStep = 16;
            float fGridSize = 2048;
            Color color = new Color(32, 32, 32);
            for (float i = fStep; i <= fGridSize * 0.5f; i += fStep)
            {
                Vector3 ForwardStart = Vector3.Forward * fGridSize * 0.5f;
                Vector3 ForwardEnd = -Vector3.Forward * fGridSize * 0.5f;
                Vector3 RightStart = Vector3.Right * fGridSize * 0.5f;
                Vector3 RightEnd = -Vector3.Right * fGridSize * 0.5f;
                DrawLine3D(ForwardStart + Vector3.Right * i, ForwardEnd + Vector3.Right * i, color);
                DrawLine3D(ForwardStart - Vector3.Right * i, ForwardEnd - Vector3.Right * i, color);
                DrawLine3D(RightStart + Vector3.Forward * i, RightEnd + Vector3.Forward * i, color);
                DrawLine3D(RightStart - Vector3.Forward * i, RightEnd - Vector3.Forward * i, color);
            }

            color = new Color(64, 64, 64);
            DrawLine3D(Vector3.Forward * fGridSize * 0.5f, -Vector3.Forward * fGridSize * 0.5f, color);
            DrawLine3D(Vector3.Right * fGridSize * 0.5f, -Vector3.Right * fGridSize * 0.5f, color);
        }

        public void DrawCylinder(Vector3 start, Vector3 end, float radius, int segments, Color color)
        {
            // A starting value that is always replaced by one of the branches below.
            Vector3 up = Vector3.Right;
            Vector3[] points = new Vector3[segments];

            float fStep = MathHelper.TwoPi / segments;
            Vector3 direction = end - start;
            float lenght = direction.Length();
            direction.Normalize();

            // Picks the world axis least aligned with the direction and removes its component
            // along the direction, leaving a vector perpendicular to the cylinder. When values
            // tie, later branches overwrite earlier ones. For example, a direction of Up matches
            // the first two branches, and up ends as Right.
            float dotZ = System.Math.Abs(Vector3.Dot(direction, Vector3.Forward));
            float dotX = System.Math.Abs(Vector3.Dot(direction, Vector3.Right));
            float dotY = System.Math.Abs(Vector3.Dot(direction, Vector3.Up));
            if (dotZ <= dotX && dotZ <= dotY)
            {
                Vector3 projection = direction * Vector3.Dot(direction, Vector3.Forward);
                up = Vector3.Forward - projection;
            }
            if (dotX <= dotZ && dotX <= dotY)
            {
                Vector3 projection = direction * Vector3.Dot(direction, Vector3.Right);
                up = Vector3.Right - projection;
            }
            if (dotY <= dotZ && dotY <= dotX)
            {
                Vector3 projection = direction * Vector3.Dot(direction, Vector3.Up);
                up = Vector3.Up - projection;
            }
            up.Normalize();

            // Builds the ring at the start point by rotating the perpendicular vector around the
            // direction.
            for (int i = 0; i < segments; ++i)
            {
                float fAngle = i * fStep;
                Quaternion quat = Quaternion.CreateFromAxisAngle(direction, fAngle);
                points[i] = start + Vector3.Transform(up * radius, quat);
            }

            // Each segment draws three lines: its ring edge at the start, the same edge shifted by
            // the full length to the end, and one side line joining them. The total is segments ×
            // 3 lines.
            for (int i = 0; i < segments; ++i)
            {
                Vector3 start1 = points[i];
                Vector3 start2 = points[(i + 1) % segments];
                Vector3 end1 = start1 + direction * lenght;
                Vector3 end2 = start2 + direction * lenght;
                
                DrawLine3D(start1, start2, color);
                DrawLine3D(end1, end2, color);
                DrawLine3D(start1, end1, color);
            }
        }

        /// <summary>
        /// Only the line drawers are purged. The text and sphere queues are cleared by their own
        /// render methods.
        /// </summary>
        public void Purge()
        {
            if (m_Line2DDrawer != null)
            {
                m_Line2DDrawer.Purge();
            }
            if (m_Line3DDrawer != null)
            {
                m_Line3DDrawer.Purge();
            }
        }

        internal void RenderDebugText()
        {
            // Immediate mode draws in call order, so each shadow lands beneath its text. SaveState
            // restores the device state after End.
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            foreach (DebugTextData DrawData in m_DebugText)
            {
                if (DrawData.bShadow == true)
                {
                    m_SpriteBatch.DrawString(Engine.Instance.DebugFont, DrawData.text, new Vector2(DrawData.x + 1, DrawData.y + 1), Color.Black);
                }
                m_SpriteBatch.DrawString(Engine.Instance.DebugFont, DrawData.text, new Vector2(DrawData.x, DrawData.y), DrawData.color);
            }
            m_DebugText.Clear();

            m_SpriteBatch.End();
        }

        internal void RenderLines2D()
        {
            if (m_Line2DDrawer != null)
            {
                m_Line2DDrawer.Render();
            }
        }

        internal void RenderLines3D()
        {
            if (m_Line3DDrawer != null)
            {
                m_Line3DDrawer.Render();
            }
        }

        /// <summary>
        /// Turns each queued sphere into a circle around the camera's X axis, starting from its Y
        /// axis. The circles are added to the 3D line drawer, so this must run before RenderLines3D
        /// for them to be drawn in the same pass.
        /// </summary>
        internal void RenderSpheres()
        {
            Vector3 Axis_X;
            Vector3 Axis_Y;
            Vector3 Axis_Z;
            QuatUtils.GetAxes(m_View.Camera.Rotation, out Axis_X, out Axis_Y, out Axis_Z);
            foreach (DebugSphereData SphereData in m_DebugSpheres)
            {
                DrawCircle(SphereData.Location, SphereData.Radius, Axis_X, Axis_Y, SphereData.VertexCount, SphereData.color);
            }
            m_DebugSpheres.Clear();
        }
    }
}
