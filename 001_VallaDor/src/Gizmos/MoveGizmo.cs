/*
 * Provides a move handle: it draws three arrowed axis segments and three small corner squares,
 * lets a picking ray select one axis or one pair of axes, and turns the motion of a mouse ray into
 * a world-space displacement. The geometry is built once at unit size and kept in two vertex
 * arrays. Their colors are rewritten whenever the selected handle changes through AxisLoc.
 * IntersectRay and ComputeDeltaPos take rays into the gizmo's frame with a matrix that has no
 * scale and apply the screen-size scale separately, while Render draws with the scaled matrix.
 * ComputeDeltaPos yields zero until AxisLoc holds something other than None, so a pick result must
 * be stored in AxisLoc before dragging; the resulting delta is applied with MoveDeltaPos.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using VallaDor.Core;
using VallaDor.Math;

namespace VallaDor.Gizmos
{
    public class MoveGizmo : Gizmo
    {
        /// <summary>
        /// Handle that can be selected: nothing, one of three single axes, or one of three axis
        /// pairs. The single values are tested against the segments at m_Lines 0-1, 2-3 and 4-5,
        /// which lie along Vector3.Forward, Vector3.Right and Vector3.Up respectively. The pair
        /// values are tested against the corner squares.
        /// </summary>
        public enum EAxisLoc : int
        {
            None,
            AxisX,
            AxisY,
            AxisZ,
            AxisXY,
            AxisXZ,
            AxisYZ
        }

        #region Class Members

        private EAxisLoc m_eAxisLoc;                                // Selected axis
        private VertexDeclaration m_Decl;                           // Vertex declaration
        /// <summary>
        /// Holds 54 vertices, 18 per arrowhead in the order X, Y, Z. In each block the first 12
        /// form four side triangles and the last 6 form the two-triangle base.
        /// </summary>
        private VertexPositionColor[] m_Vertices;                   // Vertex buffer
        /// <summary>
        /// Holds 18 vertices drawn as 9 line segments. Entries 0-5 are the three axis segments, and
        /// entries 6-17 are six bracket edges, two from each axis.
        /// </summary>
        private VertexPositionColor[] m_Lines;                      // Vertex buffer
        private MagnitudeGrid m_Grid;                                 // Snap grid

        #endregion

        #region Class Properties
        public EAxisLoc AxisLoc
        {
            get 
            {
                return m_eAxisLoc;
            }
            set 
            {
                // Only a real change recolors anything. The old handle is reset before the new one
                // is highlighted, and this order matters because pair handles share vertices with
                // single axes. Going from AxisXY to AxisX resets both arrows and then turns X
                // yellow, whereas the opposite order would leave X red. None passes through
                // SetAxisColor without touching any color.
                if (value != m_eAxisLoc)
                {
                    SetAxisColor(m_eAxisLoc, false);
                    SetAxisColor(value, true);

                    m_eAxisLoc = value;
                }
            }
        }

        public MagnitudeGrid MagnitudeGrid 
        {
            get
            {
                return m_Grid;
            }
            set
            {
                m_Grid = value;
            }
        }

        #endregion

        #region Class Constructors/Destructors
        public MoveGizmo()
            : base()
        {
            // Engine.Instance.Device must already exist when a gizmo is built. The declaration is
            // the only graphics object this class creates, and Dispose releases it.
            m_Decl = new VertexDeclaration(Engine.Instance.Device, VertexPositionColor.VertexElements);
            // Fills both vertex arrays and gives them their unselected colors, so the gizmo can be
            // drawn and picked right after construction.
            BuildGizmoGeometry();
        }

        /// <summary>
        /// Releases the vertex declaration and clears the arrays and grid reference before the base
        /// cleanup. Picking, dragging and rendering all index these arrays, so none of them can run
        /// after this.
        /// </summary>
        public override void Dispose()
        {
            if (m_Decl != null)
            {
                m_Decl.Dispose();
                m_Decl = null;
            }

            m_Grid = null;
            m_Vertices = null;
            m_Lines = null;

            base.Dispose();
        }
        #endregion

        #region Class methods
        // Is specified ray intersecting gizmo
        public bool IntersectRay(Camera camera, ref Ray ray, out EAxisLoc axis)
        {
            bool bRet = false;
            axis = EAxisLoc.None;

            Ray localRay = new Ray();

            // The world matrix here has rotation and translation but scale 1, so the ray enters
            // the gizmo's frame at true size. The scale from ComputeScale is applied to the stored
            // endpoints instead, which keeps the hit tolerance in the same units.
            Matrix mat = ComputeWorldMatrix(camera, false);
            Matrix matInv = Matrix.Invert(mat);
            localRay.Position = Vector3.Transform(ray.Position, matInv);
            localRay.Direction = Vector3.TransformNormal(ray.Direction, matInv);

            // Gives the same value Render uses for drawing, so the picked shapes match the drawn
            // ones.
            float gizmoScale = ComputeScale(camera);

            Vector3 pa = m_Lines[0].Position * gizmoScale;
            Vector3 pb = m_Lines[1].Position * gizmoScale;

            // A segment counts as hit when the ray passes within 0.05 times the gizmo scale; with
            // a scale of 2 that is 0.1 units. Axes are tried X, then Y, then Z, and the first hit
            // wins, so where two segments fall within tolerance the earlier one is reported.
            if (RayUtils.DistanceToSegment(ref localRay, pa, pb) <= 0.05f * gizmoScale)
            {
                bRet = true;
                axis = EAxisLoc.AxisX;
            }

            if (!bRet)
            {
                pa = m_Lines[2].Position * gizmoScale;
                pb = m_Lines[3].Position * gizmoScale;
                if (RayUtils.DistanceToSegment(ref localRay, pa, pb) <= 0.05f * gizmoScale)
                {
                    bRet = true;
                    axis = EAxisLoc.AxisY;
                }
            }

            if (!bRet)
            {
                pa = m_Lines[4].Position * gizmoScale;
                pb = m_Lines[5].Position * gizmoScale;
                if (RayUtils.DistanceToSegment(ref localRay, pa, pb) <= 0.05f * gizmoScale)
                {
                    bRet = true;
                    axis = EAxisLoc.AxisZ;
                }
            }

            // Plane squares are tried only when no axis segment was hit, so axes take priority
            // over the squares between them.
            if (!bRet)
            {
                Vector3 pdelta;
                // -1 marks that no square has been hit yet. A squared distance cannot be negative,
                // so the first real hit always replaces it.
                float fbestdist = -1.0f;

                // Corners of the XY square: Forward*0.25, that point moved 0.25 to the Right, and
                // Right*0.25. This is the square in the Forward-Right plane outlined by m_Lines
                // 6-7 and 10-11.
                Vector3 pc0 = m_Lines[6].Position * gizmoScale;
                Vector3 pc1 = m_Lines[7].Position * gizmoScale;
                Vector3 pc2 = m_Lines[10].Position * gizmoScale;
                if (RayUtils.IntersectRectangle(ref localRay, pc0, pc1, pc2, out pdelta))
                {
                    Vector3 dir = pdelta - localRay.Position;
                    fbestdist = dir.LengthSquared();

                    bRet = true;
                    axis = EAxisLoc.AxisXY;
                }

                // Corners of the XZ square: Up*0.25, Up*0.25 plus Forward*0.25, and Forward*0.25.
                // This is the square in the Forward-Up plane outlined by m_Lines 8-9 and 14-15.
                pc0 = m_Lines[14].Position * gizmoScale;
                pc1 = m_Lines[15].Position * gizmoScale;
                pc2 = m_Lines[8].Position * gizmoScale;
                if (RayUtils.IntersectRectangle(ref localRay, pc0, pc1, pc2, out pdelta))
                {
                    Vector3 ldir = pdelta - localRay.Position;
                    float fdistTmp = ldir.LengthSquared();
                    // When several squares are crossed, the one nearest the ray origin wins. For
                    // example, with squared distances 9 for XY and 4 for XZ, XZ is kept.
                    if (fbestdist < 0 || fdistTmp < fbestdist)
                    {
                        fbestdist = fdistTmp;
                        bRet = true;
                        axis = EAxisLoc.AxisXZ;
                    }
                }

                // Corners of the YZ square: Up*0.25, Right*0.25 plus Up*0.25, and Right*0.25. This
                // is the square in the Right-Up plane outlined by m_Lines 12-13 and 16-17.
                pc0 = m_Lines[14].Position * gizmoScale;
                pc1 = m_Lines[13].Position * gizmoScale;
                pc2 = m_Lines[10].Position * gizmoScale;
                if (RayUtils.IntersectRectangle(ref localRay, pc0, pc1, pc2, out pdelta))
                {
                    float fdistTmp = (pdelta - localRay.Position).LengthSquared();
                    if (fbestdist < 0 || fdistTmp < fbestdist)
                    {
                        fbestdist = fdistTmp;
                        bRet = true;
                        axis = EAxisLoc.AxisYZ;
                    }
                }
            }

            return bRet;
        }

        // Compute move delta
        public void ComputeDeltaPos(Camera camera, ref Ray ini, ref Ray end, out Vector3 vDelta)
        {
            // The result stays zero when no handle is selected. It also stays zero when
            // SafeComputeDelta fails, because that method zeroes its output first and its return
            // value is not checked here.
            vDelta = Vector3.Zero;

            if (m_eAxisLoc != EAxisLoc.None)
            {
                Matrix mat = ComputeWorldMatrix(camera, false);
                Matrix matInv = Matrix.Invert(mat);
                Ray localRayIni = new Ray();
                localRayIni.Position = Vector3.Transform(ini.Position, matInv);
                localRayIni.Direction = Vector3.TransformNormal(ini.Direction, matInv);

                Ray localRayEnd = new Ray();
                localRayEnd.Position = Vector3.Transform(end.Position, matInv);
                localRayEnd.Direction = Vector3.TransformNormal(end.Direction, matInv);

                // Camera position in the gizmo's frame. Comparing its absolute coordinates picks
                // which of the planes containing the dragged direction faces the camera more
                // squarely, so rays do not meet that plane at a grazing angle.
                Vector3 camPos = Vector3.Transform(camera.Location, matInv);

                float xa = System.Math.Abs(camPos.X);
                float ya = System.Math.Abs(camPos.Y);
                float za = System.Math.Abs(camPos.Z);

                // Plane codes for SafeComputeDelta: 0 is local y = 0, 1 is local z = 0, and 2 is
                // local x = 0.
                switch (m_eAxisLoc)
                {
                    // The AxisX segment points along Forward, the local Z line, so the drag is
                    // projected onto y = 0 or x = 0 and only Z is kept. Example: local camera at
                    // (1, 8, 3) gives ya 8 >= xa 1, so plane y = 0 is used. Hits at (0.5, 0, -1)
                    // and (0.7, 0, -3) give (0.2, 0, -2), which is reduced to (0, 0, -2).
                    case EAxisLoc.AxisX:
                        if (ya >= xa) SafeComputeDelta(camera, 0, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        else SafeComputeDelta(camera, 2, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        vDelta.Y = 0.0f;
                        vDelta.X = 0.0f;
                        break;

                    // The AxisY segment points along Right, the local X line. The drag uses z = 0
                    // when |z| >= |y| and y = 0 otherwise, and only X is kept.
                    case EAxisLoc.AxisY:
                        if (za >= ya) SafeComputeDelta(camera, 1, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        else SafeComputeDelta(camera, 0, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        vDelta.Y = 0.0f;
                        vDelta.Z = 0.0f;
                        break;

                    // The AxisZ segment points along Up, the local Y line. The drag uses z = 0
                    // when |z| >= |x| and x = 0 otherwise, and only Y is kept.
                    case EAxisLoc.AxisZ:
                        if (za >= xa) SafeComputeDelta(camera, 1, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        else SafeComputeDelta(camera, 2, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        vDelta.X = 0.0f;
                        vDelta.Z = 0.0f;
                        break;

                    // Pair handles use the one plane that holds both directions. Zeroing the
                    // normal component clears any rounding left by the intersection; the same
                    // applies to the next two cases.
                    case EAxisLoc.AxisXY:
                        SafeComputeDelta(camera, 0, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        vDelta.Y = 0.0f;
                        break;

                    case EAxisLoc.AxisXZ:
                        SafeComputeDelta(camera, 2, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        vDelta.X = 0.0f;
                        break;

                    case EAxisLoc.AxisYZ:
                        SafeComputeDelta(camera, 1, camPos, ref localRayIni, ref localRayEnd, out vDelta);
                        vDelta.Z = 0.0f;
                        break;
                }
                // Returns the delta to world space with the same scale-free matrix.
                // TransformNormal ignores translation, so only the rotation is applied.
                vDelta = Vector3.TransformNormal(vDelta, mat);
            }
        }

        /// <summary>
        /// Adds a world-space delta, such as the one ComputeDeltaPos produces, straight to the
        /// location; no snapping to MagnitudeGrid happens here.
        /// </summary>
        public void MoveDeltaPos(Vector3 vDelta)
        {
            m_Location += vDelta;
        }
        #endregion

        #region Private Methods
        // Render gizmo
        internal override void Render()
        {
            base.Render();

            // Uses the scaled matrix, so the drawn size matches the scale IntersectRay applies to
            // the endpoints when picking.
            Matrix mat = ComputeWorldMatrix(Engine.Instance.RenderView.Camera, true);
            Engine.Instance.WorldMatrix = mat;

            // Set current vertex declaration
            Engine.Instance.Device.VertexDeclaration = m_Decl;

            // Render the gizmo
            Shaders.Shader shader = Engine.Instance.ResourceMgr.RenderGBufferUnlitShader;
            shader.Effect.Parameters["WorldViewProj"].SetValue(Engine.Instance.WorldViewProjectionMatrix);
            shader.Effect.Parameters["ViewDistance"].SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
            shader.Effect.Parameters["EmissiveColor"].SetValue(Color.White.ToVector3());
            shader.Effect.Parameters["EmissiveMap"].SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);

            shader.Render("VertexColor", delegate()
            {
                // The 9 line primitives consume all 18 entries of m_Lines, and the 18 triangles
                // consume all 54 entries of m_Vertices. These counts must change if the arrays do.
                Engine.Instance.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, m_Lines, 0, 9);
                Engine.Instance.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, m_Vertices, 0, 18);
            }, null);

            // Switches the shared shader back to its Default technique after drawing with
            // VertexColor, so later users of the shader do not draw with VertexColor.
            shader.Effect.CurrentTechnique = shader.Effect.Techniques["Default"];
        }

        // Compute gizmo scale
        private float ComputeScale(Camera camera)
        {
            // Without fixed screen size the scale is simply m_fSize. With it, the scale is a
            // distance estimate times tan(FOV/2) times m_fSize, so the handle keeps roughly the
            // same on-screen size. Example: distance 20, FOV of 90 degrees (tan 45 = 1) and size
            // 0.1 give a scale of 2.
            float gizmoScale = m_fSize;
            if (m_bFixedScreenSize)
            {
                float gizmoDistFromCam = 0.0f;
                if (camera.Projection == Camera.EProjection.Orthographic)
                {
                    // The camera's world position is the translation part of the inverse view
                    // matrix.
                    Vector3 camPos = Matrix.Invert(camera.ViewMatrix).Translation;
                    gizmoDistFromCam = Vector3.Distance(camPos, m_Location);
                }
                else
                {
                    // In this branch the estimate is 35% of the camera's distance to its target,
                    // not the actual distance to the gizmo.
                    gizmoDistFromCam = 0.35f * camera.DistanceToTarget;
                }
                gizmoScale = gizmoDistFromCam * (float)System.Math.Tan(camera.FOV * 0.5f) * m_fSize;
            }
            return gizmoScale;
        }

        // Compute world matrix
        private Matrix ComputeWorldMatrix(Camera camera, bool bScale)
        {
            float gizmoScale = bScale ? ComputeScale(camera) : 1.0f;
            // XNA uses row vectors, so vertices are scaled first, then rotated, then moved to
            // m_Location.
            Matrix matrix = Matrix.CreateScale(gizmoScale) * Matrix.CreateFromQuaternion(m_Rotation) * Matrix.CreateTranslation(m_Location);
            return matrix;
        }

        // Safe delta position computation
        private bool SafeComputeDelta(Camera camera, int uPlane, Vector3 localCamPos, ref Ray localRayIni, ref Ray localRayEnd, out Vector3 vDelta)
        {
            // Reports success and the vector between the two plane hits only when both rays meet
            // the plane and both hits lie closer to the camera than the far clip distance. In
            // every other case vDelta remains zero. The distance check rejects hits thrown far
            // away when a ray runs nearly parallel to the plane.
            bool bRet = false;
            vDelta = Vector3.Zero;

            float fFar = camera.FarClipPlane;
            float fDist = 0.0f;
            Vector3 pi0 = Vector3.Zero, pi1 = Vector3.Zero;
            Vector3 pi2 = Vector3.Zero, pe0 = Vector3.Zero;
            Vector3 pe2 = Vector3.Zero;

            // Each branch yields three points on a plane through the local origin. Code 0 spans
            // Forward and Right (y = 0), code 1 spans Up and Right (z = 0), and code 2 spans Up
            // and Forward (x = 0). Every call in this class passes 0, 1 or 2.
            if (uPlane == 0)
            {
                pe2 = Vector3.Zero;
                pe0 = Vector3.Forward;
                pi2 = Vector3.Forward + Vector3.Right;
            }
            else if (uPlane == 1)
            {
                pe2 = Vector3.Zero;
                pe0 = Vector3.Up;
                pi2 = Vector3.Up + Vector3.Right;
            }
            else if (uPlane == 2)
            {
                pe2 = Vector3.Zero;
                pe0 = Vector3.Up;
                pi2 = Vector3.Up + Vector3.Forward;
            }

            Plane plane = new Plane(pi2, pe0, pe2);
            if (RayUtils.Intersects(ref localRayIni, ref plane, out pi0))
            {
                // The distance is measured from the camera position in the same local frame as the
                // hit point, so both values share units.
                Vector3 dir = pi0 - localCamPos;
                fDist = dir.Length();
                if (fDist < fFar)
                {
                    if (RayUtils.Intersects(ref localRayEnd, ref plane, out pi1))
                    {
                        fDist = (pi1 - localCamPos).Length();
                        if (fDist < fFar)
                        {
                            // Example: a start hit at (1, 0, 0) and an end hit at (3, 0, -1) give
                            // a delta of (2, 0, -1). The caller then keeps only the components
                            // allowed for the selected handle.
                            vDelta = pi1 - pi0;
                            bRet = true;
                        }
                    }
                }
            }

            return bRet;
        }

        // Build move gizmo geometry
        private void BuildGizmoGeometry()
        {
            // All geometry is built at unit length. Size on screen comes from the world matrix
            // when drawing and from ComputeScale when picking.
            float fSize = 1.0f;

            // Sizes are fixed: 18 line vertices and 54 triangle vertices, matching the primitive
            // counts in Render.
            m_Lines = new VertexPositionColor[6 * 3];
            m_Vertices = new VertexPositionColor[18 * 3];

            Vector3 origin = Vector3.Zero;

            // Axis segments start at 0.1 rather than at the origin, leaving a small gap at the
            // centre.
            Vector3 pa = origin + Vector3.Forward * fSize * 0.10f;
            Vector3 pb = origin + Vector3.Forward * fSize;
            m_Lines[0].Position = pa;
            m_Lines[1].Position = pb;

            pa = origin + Vector3.Right * fSize * 0.10f;
            pb = origin + Vector3.Right * fSize;
            m_Lines[2].Position = pa;
            m_Lines[3].Position = pb;

            pa = origin + Vector3.Up * fSize * 0.10f;
            pb = origin + Vector3.Up * fSize;
            m_Lines[4].Position = pa;
            m_Lines[5].Position = pb;

            // Each axis carries a corner point at 0.25. From that point, two edges of length 0.25
            // run parallel to the other two axes. The edges from two different axes meet, and
            // together they outline a 0.25 square in each plane.
            Vector3 p = origin + Vector3.Forward * fSize * 0.25f;
            Vector3 px = origin + Vector3.Right * fSize  * 0.25f;
            Vector3 py = origin + Vector3.Up * fSize * 0.25f;
            m_Lines[6].Position = p;
            m_Lines[7].Position = p + Vector3.Right * fSize * 0.25f;
            m_Lines[8].Position = p;
            m_Lines[9].Position = p + Vector3.Up * fSize * 0.25f;

            m_Lines[10].Position = px;
            m_Lines[11].Position = px + Vector3.Forward * fSize * 0.25f;
            m_Lines[12].Position = px;
            m_Lines[13].Position = px + Vector3.Up * fSize * 0.25f;

            m_Lines[14].Position = py;
            m_Lines[15].Position = py + Vector3.Forward * fSize * 0.25f;
            m_Lines[16].Position = py;
            m_Lines[17].Position = py + Vector3.Right * fSize * 0.25f;

            // Each arrowhead has its tip at length 1 and a square base of four points at 0.75,
            // offset by 0.05 along the two other directions.
            Vector3 pp0 = origin + Vector3.Forward * fSize + Vector3.Zero;
            Vector3 pp0_1 = origin + Vector3.Forward * fSize * 0.75f + Vector3.Up * fSize * 0.05f;
            Vector3 pp0_2 = origin + Vector3.Forward * fSize * 0.75f + Vector3.Right * fSize * 0.05f;
            Vector3 pp0_3 = origin + Vector3.Forward * fSize * 0.75f - Vector3.Up * fSize * 0.05f;
            Vector3 pp0_4 = origin + Vector3.Forward * fSize * 0.75f - Vector3.Right * fSize * 0.05f;
            Vector3 pp1 = origin + Vector3.Right * fSize + Vector3.Zero;
            Vector3 pp1_1 = origin + Vector3.Right * fSize * 0.75f + Vector3.Up * fSize * 0.05f;
            Vector3 pp1_2 = origin + Vector3.Right * fSize * 0.75f + Vector3.Forward * fSize * 0.05f;
            Vector3 pp1_3 = origin + Vector3.Right * fSize * 0.75f - Vector3.Up * fSize * 0.05f;
            Vector3 pp1_4 = origin + Vector3.Right * fSize * 0.75f - Vector3.Forward * fSize * 0.05f;
            Vector3 pp2 = origin + Vector3.Up * fSize + Vector3.Zero;
            Vector3 pp2_1 = origin + Vector3.Up * fSize * 0.75f + Vector3.Right * fSize * 0.05f;
            Vector3 pp2_2 = origin + Vector3.Up * fSize * 0.75f + Vector3.Forward * fSize * 0.05f;
            Vector3 pp2_3 = origin + Vector3.Up * fSize * 0.75f - Vector3.Right * fSize * 0.05f;
            Vector3 pp2_4 = origin + Vector3.Up * fSize * 0.75f - Vector3.Forward * fSize * 0.05f;

            // For each arrowhead, the first four triangles join the tip to neighbouring base
            // points and the last two fill the square base. The color methods rely on these index
            // ranges to paint the sides and the base in different shades.
            m_Vertices[0].Position = pp0_1;
            m_Vertices[1].Position = pp0;
            m_Vertices[2].Position = pp0_2;

            m_Vertices[3].Position = pp0_2;
            m_Vertices[4].Position = pp0;
            m_Vertices[5].Position = pp0_3;

            m_Vertices[6].Position = pp0;
            m_Vertices[7].Position = pp0_4;
            m_Vertices[8].Position = pp0_3;

            m_Vertices[9].Position = pp0;
            m_Vertices[10].Position = pp0_1;
            m_Vertices[11].Position = pp0_4;

            m_Vertices[12].Position = pp0_4;
            m_Vertices[13].Position = pp0_1;
            m_Vertices[14].Position = pp0_2;

            m_Vertices[15].Position = pp0_2;
            m_Vertices[16].Position = pp0_3;
            m_Vertices[17].Position = pp0_4;

            m_Vertices[18].Position = pp1_2;
            m_Vertices[19].Position = pp1;
            m_Vertices[20].Position = pp1_1;

            m_Vertices[21].Position = pp1_3;
            m_Vertices[22].Position = pp1;
            m_Vertices[23].Position = pp1_2;

            m_Vertices[24].Position = pp1_3;
            m_Vertices[25].Position = pp1_4;
            m_Vertices[26].Position = pp1;

            m_Vertices[27].Position = pp1_4;
            m_Vertices[28].Position = pp1_1;
            m_Vertices[29].Position = pp1;

            m_Vertices[30].Position = pp1_2;
            m_Vertices[31].Position = pp1_1;
            m_Vertices[32].Position = pp1_4;

            m_Vertices[33].Position = pp1_4;
            m_Vertices[34].Position = pp1_3;
            m_Vertices[35].Position = pp1_2;

            m_Vertices[36].Position = pp2_1;
            m_Vertices[37].Position = pp2;
            m_Vertices[38].Position = pp2_2;

            m_Vertices[39].Position = pp2_2;
            m_Vertices[40].Position = pp2;
            m_Vertices[41].Position = pp2_3;

            m_Vertices[42].Position = pp2;
            m_Vertices[43].Position = pp2_4;
            m_Vertices[44].Position = pp2_3;

            m_Vertices[45].Position = pp2;
            m_Vertices[46].Position = pp2_1;
            m_Vertices[47].Position = pp2_4;

            m_Vertices[48].Position = pp2_4;
            m_Vertices[49].Position = pp2_1;
            m_Vertices[50].Position = pp2_2;

            m_Vertices[51].Position = pp2_2;
            m_Vertices[52].Position = pp2_3;
            m_Vertices[53].Position = pp2_4;

            // Applies the unselected colors. VertexPositionColor starts with an all-zero color, so
            // without this step every handle would be transparent black.
            SetAxisXColor(false);
            SetAxisYColor(false);
            SetAxisZColor(false);
        }

        // Set axis color
        private void SetAxisColor(EAxisLoc axis, bool bSelected)
        {
            // None, and any value outside the six named cases, leaves all colors unchanged.
            switch (axis)
            {
                case EAxisLoc.AxisX:
                    SetAxisXColor(bSelected);
                    break;

                case EAxisLoc.AxisY:
                    SetAxisYColor(bSelected);
                    break;

                case EAxisLoc.AxisZ:
                    SetAxisZColor(bSelected);
                    break;

                case EAxisLoc.AxisXY:
                    SetAxisXYColor(bSelected);
                    break;

                case EAxisLoc.AxisXZ:
                    SetAxisXZColor(bSelected);
                    break;

                case EAxisLoc.AxisYZ:
                    SetAxisYZColor(bSelected);
                    break;
            }
        }

        // Set axis color X
        private void SetAxisXColor(bool bSelected)
        {
            // Arrow sides and m_Lines 0-1 and 6-9 use c0, and the base triangles 12-17 use the
            // darker c1. Yellow and maroon mark the selected state. Entries 6-9 are the X-side
            // edges of both the XY and XZ squares, so both squares change with this axis.
            Color c0 = bSelected ? Color.Yellow : Color.Red;
            Color c1 = bSelected ? Color.Maroon : Color.DarkRed;
            m_Vertices[0].Color = c0;
            m_Vertices[1].Color = c0;
            m_Vertices[2].Color = c0;
            m_Vertices[3].Color = c0;
            m_Vertices[4].Color = c0;
            m_Vertices[5].Color = c0;
            m_Vertices[6].Color = c0;
            m_Vertices[7].Color = c0;
            m_Vertices[8].Color = c0;
            m_Vertices[9].Color = c0;
            m_Vertices[10].Color = c0;
            m_Vertices[11].Color = c0;
            m_Vertices[12].Color = c1;
            m_Vertices[13].Color = c1;
            m_Vertices[14].Color = c1;
            m_Vertices[15].Color = c1;
            m_Vertices[16].Color = c1;
            m_Vertices[17].Color = c1;
            m_Lines[0].Color = c0;
            m_Lines[1].Color = c0;
            m_Lines[6].Color = c0;
            m_Lines[7].Color = c0;
            m_Lines[8].Color = c0;
            m_Lines[9].Color = c0;
        }

        // Set axis color Y
        private void SetAxisYColor(bool bSelected)
        {
            // Same scheme for the second arrowhead: sides 18-29, base 30-35, segment 2-3, and
            // square edges 10-13.
            Color c0 = bSelected ? Color.Yellow : Color.Green;
            Color c1 = bSelected ? Color.Maroon : Color.DarkGreen;
            m_Vertices[18].Color = c0;
            m_Vertices[19].Color = c0;
            m_Vertices[20].Color = c0;
            m_Vertices[21].Color = c0;
            m_Vertices[22].Color = c0;
            m_Vertices[23].Color = c0;
            m_Vertices[24].Color = c0;
            m_Vertices[25].Color = c0;
            m_Vertices[26].Color = c0;
            m_Vertices[27].Color = c0;
            m_Vertices[28].Color = c0;
            m_Vertices[29].Color = c0;
            m_Vertices[30].Color = c1;
            m_Vertices[31].Color = c1;
            m_Vertices[32].Color = c1;
            m_Vertices[33].Color = c1;
            m_Vertices[34].Color = c1;
            m_Vertices[35].Color = c1;
            m_Lines[2].Color = c0;
            m_Lines[3].Color = c0;
            m_Lines[10].Color = c0;
            m_Lines[11].Color = c0;
            m_Lines[12].Color = c0;
            m_Lines[13].Color = c0;
        }

        // Set axis color Z
        private void SetAxisZColor(bool bSelected)
        {
            // Same scheme for the third arrowhead: sides 36-47, base 48-53, segment 4-5, and
            // square edges 14-17.
            Color c0 = bSelected ? Color.Yellow : Color.Blue;
            Color c1 = bSelected ? Color.Maroon : Color.DarkBlue;
            m_Vertices[36].Color = c0;
            m_Vertices[37].Color = c0;
            m_Vertices[38].Color = c0;
            m_Vertices[39].Color = c0;
            m_Vertices[40].Color = c0;
            m_Vertices[41].Color = c0;
            m_Vertices[42].Color = c0;
            m_Vertices[43].Color = c0;
            m_Vertices[44].Color = c0;
            m_Vertices[45].Color = c0;
            m_Vertices[46].Color = c0;
            m_Vertices[47].Color = c0;
            m_Vertices[48].Color = c1;
            m_Vertices[49].Color = c1;
            m_Vertices[50].Color = c1;
            m_Vertices[51].Color = c1;
            m_Vertices[52].Color = c1;
            m_Vertices[53].Color = c1;
            m_Lines[4].Color = c0;
            m_Lines[5].Color = c0;
            m_Lines[14].Color = c0;
            m_Lines[15].Color = c0;
            m_Lines[16].Color = c0;
            m_Lines[17].Color = c0;
        }

        // Set axis color XY
        private void SetAxisXYColor(bool bSelected)
        {
            // Highlights the X and Y arrows but only the edges of the XY square (6-7 and 10-11).
            // The XZ and YZ edges keep whatever color they had.
            Color c0 = bSelected ? Color.Yellow : Color.Red;
            Color c1 = bSelected ? Color.Maroon : Color.DarkRed;
            m_Vertices[0].Color = c0;
            m_Vertices[1].Color = c0;
            m_Vertices[2].Color = c0;
            m_Vertices[3].Color = c0;
            m_Vertices[4].Color = c0;
            m_Vertices[5].Color = c0;
            m_Vertices[6].Color = c0;
            m_Vertices[7].Color = c0;
            m_Vertices[8].Color = c0;
            m_Vertices[9].Color = c0;
            m_Vertices[10].Color = c0;
            m_Vertices[11].Color = c0;
            m_Vertices[12].Color = c1;
            m_Vertices[13].Color = c1;
            m_Vertices[14].Color = c1;
            m_Vertices[15].Color = c1;
            m_Vertices[16].Color = c1;
            m_Vertices[17].Color = c1;
            m_Lines[0].Color = c0;
            m_Lines[1].Color = c0;
            m_Lines[6].Color = c0;
            m_Lines[7].Color = c0;
            c0 = bSelected ? Color.Yellow : Color.Green;
            c1 = bSelected ? Color.Maroon : Color.DarkGreen;
            m_Vertices[18].Color = c0;
            m_Vertices[19].Color = c0;
            m_Vertices[20].Color = c0;
            m_Vertices[21].Color = c0;
            m_Vertices[22].Color = c0;
            m_Vertices[23].Color = c0;
            m_Vertices[24].Color = c0;
            m_Vertices[25].Color = c0;
            m_Vertices[26].Color = c0;
            m_Vertices[27].Color = c0;
            m_Vertices[28].Color = c0;
            m_Vertices[29].Color = c0;
            m_Vertices[30].Color = c1;
            m_Vertices[31].Color = c1;
            m_Vertices[32].Color = c1;
            m_Vertices[33].Color = c1;
            m_Vertices[34].Color = c1;
            m_Vertices[35].Color = c1;
            m_Lines[2].Color = c0;
            m_Lines[3].Color = c0;
            m_Lines[10].Color = c0;
            m_Lines[11].Color = c0;
        }

        // Set axis color XZ
        private void SetAxisXZColor(bool bSelected)
        {
            // Highlights the X and Z arrows with only the XZ square edges, 8-9 and 14-15.
            Color c0 = bSelected ? Color.Yellow : Color.Red;
            Color c1 = bSelected ? Color.Maroon : Color.DarkRed;
            m_Vertices[0].Color = c0;
            m_Vertices[1].Color = c0;
            m_Vertices[2].Color = c0;
            m_Vertices[3].Color = c0;
            m_Vertices[4].Color = c0;
            m_Vertices[5].Color = c0;
            m_Vertices[6].Color = c0;
            m_Vertices[7].Color = c0;
            m_Vertices[8].Color = c0;
            m_Vertices[9].Color = c0;
            m_Vertices[10].Color = c0;
            m_Vertices[11].Color = c0;
            m_Vertices[12].Color = c1;
            m_Vertices[13].Color = c1;
            m_Vertices[14].Color = c1;
            m_Vertices[15].Color = c1;
            m_Vertices[16].Color = c1;
            m_Vertices[17].Color = c1;
            m_Lines[0].Color = c0;
            m_Lines[1].Color = c0;
            m_Lines[8].Color = c0;
            m_Lines[9].Color = c0;
            c0 = bSelected ? Color.Yellow : Color.Blue;
            c1 = bSelected ? Color.Maroon : Color.DarkBlue;
            m_Vertices[36].Color = c0;
            m_Vertices[37].Color = c0;
            m_Vertices[38].Color = c0;
            m_Vertices[39].Color = c0;
            m_Vertices[40].Color = c0;
            m_Vertices[41].Color = c0;
            m_Vertices[42].Color = c0;
            m_Vertices[43].Color = c0;
            m_Vertices[44].Color = c0;
            m_Vertices[45].Color = c0;
            m_Vertices[46].Color = c0;
            m_Vertices[47].Color = c0;
            m_Vertices[48].Color = c1;
            m_Vertices[49].Color = c1;
            m_Vertices[50].Color = c1;
            m_Vertices[51].Color = c1;
            m_Vertices[52].Color = c1;
            m_Vertices[53].Color = c1;
            m_Lines[4].Color = c0;
            m_Lines[5].Color = c0;
            m_Lines[14].Color = c0;
            m_Lines[15].Color = c0;
        }

        // Set axis color YZ
        private void SetAxisYZColor(bool bSelected)
        {
            // Highlights the Y and Z arrows with only the YZ square edges, 12-13 and 16-17.
            Color c0 = bSelected ? Color.Yellow : Color.Green;
            Color c1 = bSelected ? Color.Maroon : Color.DarkGreen;
            m_Vertices[18].Color = c0;
            m_Vertices[19].Color = c0;
            m_Vertices[20].Color = c0;
            m_Vertices[21].Color = c0;
            m_Vertices[22].Color = c0;
            m_Vertices[23].Color = c0;
            m_Vertices[24].Color = c0;
            m_Vertices[25].Color = c0;
            m_Vertices[26].Color = c0;
            m_Vertices[27].Color = c0;
            m_Vertices[28].Color = c0;
            m_Vertices[29].Color = c0;
            m_Vertices[30].Color = c1;
            m_Vertices[31].Color = c1;
            m_Vertices[32].Color = c1;
            m_Vertices[33].Color = c1;
            m_Vertices[34].Color = c1;
            m_Vertices[35].Color = c1;
            m_Lines[2].Color = c0;
            m_Lines[3].Color = c0;
            m_Lines[12].Color = c0;
            m_Lines[13].Color = c0;
            c0 = bSelected ? Color.Yellow : Color.Blue;
            c1 = bSelected ? Color.Maroon : Color.DarkBlue;
            m_Vertices[36].Color = c0;
            m_Vertices[37].Color = c0;
            m_Vertices[38].Color = c0;
            m_Vertices[39].Color = c0;
            m_Vertices[40].Color = c0;
            m_Vertices[41].Color = c0;
            m_Vertices[42].Color = c0;
            m_Vertices[43].Color = c0;
            m_Vertices[44].Color = c0;
            m_Vertices[45].Color = c0;
            m_Vertices[46].Color = c0;
            m_Vertices[47].Color = c0;
            m_Vertices[48].Color = c1;
            m_Vertices[49].Color = c1;
            m_Vertices[50].Color = c1;
            m_Vertices[51].Color = c1;
            m_Vertices[52].Color = c1;
            m_Vertices[53].Color = c1;
            m_Lines[4].Color = c0;
            m_Lines[5].Color = c0;
            m_Lines[16].Color = c0;
            m_Lines[17].Color = c0;
        }

        #endregion
    }
}
