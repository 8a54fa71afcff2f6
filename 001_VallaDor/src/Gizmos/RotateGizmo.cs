/*
 * Draws three colored rings of radius 0.5 in the gizmo's local frame and turns pointer movement
 * into rotation matrices about one ring's axis. RayLock picks a part by hitting a pick ray against
 * a sphere in local space, while UserLock and Unlock set the part directly. BeginDrag, Drag and
 * EndDrag form the drag sequence, and m_bDrag blocks lock changes between its ends. During a drag,
 * m_TransfOnDrag collects every increment, and ComputeWorldMatrix reads it in place of location
 * and rotation. RotateX, RotateY and RotateZ run the whole sequence for one fixed angle, and
 * Render draws the rings scaled by ComputeScale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Core;
using VallaDor.Shaders;

namespace VallaDor.Gizmos
{
    public class RotateGizmo : Gizmo
    {
        #region Enumerators

        /// <summary>
        /// Axial axis or Ball.
        /// </summary>
        public enum EAxisLoc
        {
            None,
            AxisX,
            AxisY,
            AxisZ,
            Ball
        }

        #endregion

        #region Private members

        /// <summary>
        /// Part currently locked for highlighting and dragging; None means nothing is picked.
        /// </summary>
        private EAxisLoc m_eAxisLoc;
        private bool m_bDrag;
        /// <summary>
        /// True when the lock came from UserLock rather than from RayLock; CalculateControlAxis
        /// checks it.
        /// </summary>
        private bool m_bUserLock;

        /// <summary>
        /// Unit screen-space direction along the picked ring's tangent; Drag projects pointer
        /// movement onto it.
        /// </summary>
        private Vector2 m_vControlAxis;
        /// <summary>
        /// Local-space point where the last RayLock ray hit the pick sphere; CalculateControlAxis
        /// uses it as the grab point on the ring.
        /// </summary>
        private Vector3 m_vLastPointIntscLocal;
        private MagnitudeGrid m_Grid;

        /// <summary>
        /// Gizmo world matrix at drag start, multiplied by every increment while dragging.
        /// </summary>
        private Matrix m_TransfOnDrag = new Matrix();
        private Matrix m_TransfPos = new Matrix();

        private VertexDeclaration m_Decl;

        /// <summary>
        /// Segments per ring; each ring array holds one more vertex so the strip closes.
        /// </summary>
        private int m_VertexCount = 32;
        private VertexPositionColor[] m_ArcX;
        private VertexPositionColor[] m_ArcY;
        private VertexPositionColor[] m_ArcZ;

        #endregion Private

        #region Public properties

        public EAxisLoc AxisLoc
        {
            get { return m_eAxisLoc; }
        }

        public MagnitudeGrid MagnitudeGrid
        {
            get { return this.m_Grid; }
            set { m_Grid = value; }
        }

        #endregion Public

        #region Public methods

        public RotateGizmo()
            : base()
        {
            // Create vertex Declaration
            m_Decl = new VertexDeclaration(Engine.Instance.Device, VertexPositionColor.VertexElements);

            BuildGizmoGeometry();
        }

        public override void Dispose()
        {
            if (m_Decl != null)
            {
                m_Decl.Dispose();
                m_Decl = null;
            }

            m_ArcX = null;
            m_ArcY = null;
            m_ArcZ = null;

            base.Dispose();
        }

        /// <summary>
        /// Returns true when the ray hits the unscaled pick sphere, and while not dragging records
        /// which part was hit. The lock and m_bUserLock are left unchanged during a drag, but the
        /// colors are refreshed on every call.
        /// </summary>
        public bool RayLock(Camera camera, ref Ray ray)
        {
            bool Result = false;

            if (!m_bDrag)
            {
                float fThickness = 0.2f;
                EAxisLoc eNewLock = EAxisLoc.None;
                Ray rLocal = new Ray();

                // Check if the ray intersects the gizmo            
                Matrix mtxWorld = ComputeWorldMatrix(camera, false);
                Matrix mtxInv = Matrix.Invert(mtxWorld);
                rLocal.Position = Vector3.Transform(ray.Position, mtxInv);
                rLocal.Direction = Vector3.TransformNormal(ray.Direction, mtxInv);

                // Compute Scale
                float fScale = ComputeScale(camera);

                BoundingSphere bs = new BoundingSphere(Vector3.Zero, 0.5f * fScale);
                float? fDistance = rLocal.Intersects(bs);
                if (fDistance.HasValue)
                {
                    m_vLastPointIntscLocal = rLocal.Position + (rLocal.Direction * fDistance.Value);

                    float fThicknessScaled = fThickness * fScale;
                    // The bands are checked in order X, Y, Z, so a hit near two ring planes goes
                    // to the first match. Example: scale 2 gives thickness 0.4, and hit (0.1,
                    // 0.95, 0.3) has |Z| 0.3 < 0.4, so ring X wins even though |X| 0.1 is also
                    // small.
                    if (System.Math.Abs(m_vLastPointIntscLocal.Z) < fThicknessScaled)
                    {
                        Result = true;
                        eNewLock = EAxisLoc.AxisX;
                    }
                    else if (System.Math.Abs(m_vLastPointIntscLocal.X) < fThicknessScaled)
                    {
                        Result = true;
                        eNewLock = EAxisLoc.AxisY;
                    }
                    else if (System.Math.Abs(m_vLastPointIntscLocal.Y) < fThicknessScaled)
                    {
                        Result = true;
                        eNewLock = EAxisLoc.AxisZ;
                    }
                    else
                    {
                        Result = true;
                        eNewLock = EAxisLoc.Ball;
                    }
                }

                // A miss leaves eNewLock at None, so the lock is cleared and the method returns
                // false.
                m_eAxisLoc = eNewLock;
                m_bUserLock = false;
            }

            // Color
            ColorByLock(m_eAxisLoc);

            return Result;
        }
        /// <summary>
        /// Forces a part without a ray; ignored while dragging.
        /// </summary>
        public void UserLock(EAxisLoc ePart)
        {
            if (!m_bDrag)
            {
                m_eAxisLoc = ePart;
                m_bUserLock = true;

                // Color
                ColorByLock(m_eAxisLoc);
            }
        }

        public void Unlock()
        {
            if (!m_bDrag)
            {
                m_eAxisLoc = EAxisLoc.None;
                m_bUserLock = false;

                // Color
                ColorByLock(m_eAxisLoc);
            }
        }

        /// <summary>
        /// Starts a drag only when some part is locked, and returns whether a drag is active, which
        /// is also true if one was already running.
        /// </summary>
        public bool BeginDrag(Camera camera)
        {
            if (!m_bDrag)
            {
                if (m_eAxisLoc != EAxisLoc.None)
                {
                    // Calculate control axis
                    CalculateControlAxis(camera);

                    // Snapshot taken before m_bDrag is set, so ComputeWorldMatrix still builds it
                    // from location and rotation.
                    m_TransfOnDrag = ComputeWorldMatrix(camera, false);

                    if (m_Grid != null)
                    {
                        m_Grid.Reset();
                    }

                    m_bDrag = true;
                }
            }

            return m_bDrag;
        }

        /// <summary>
        /// Returns through transform the increment for this call only, not the total since
        /// BeginDrag. The grid, when present, snaps the projected pointer delta.
        /// </summary>
        public void Drag(Vector2 vDragInc, ref Matrix transform, Camera camera)
        {
            if (m_bDrag)
            {
                // Projects the pointer delta onto the ring tangent and uses it as an angle in
                // radians. Example: delta (0.02, 0.05) with control axis (0.6, 0.8) gives 0.012 +
                // 0.04 = 0.052.
                float Increment = m_Grid != null ? 
                    m_Grid.IncGrid(Vector2.Dot(vDragInc, m_vControlAxis)) :
                    Vector2.Dot(vDragInc, m_vControlAxis);

                Quaternion q = new Quaternion();
                switch (m_eAxisLoc)
                {
                    case EAxisLoc.AxisX:
                        q = Quaternion.CreateFromAxisAngle(Vector3.Forward, Increment);
                        break;
                    case EAxisLoc.AxisY:
                        q = Quaternion.CreateFromAxisAngle(Vector3.Right, Increment);
                        break;
                    case EAxisLoc.AxisZ:
                        q = Quaternion.CreateFromAxisAngle(Vector3.Up, Increment);
                        break;
                    // Ball builds no rotation, and below the caller's transform is left as passed.
                    case EAxisLoc.Ball:
                        break;
                }

                if (m_eAxisLoc != EAxisLoc.Ball)
                {
                    // While dragging this returns m_TransfOnDrag, so each increment turns about
                    // the axes as already rotated.
                    transform = ComputeWorldMatrix(camera, false);
                    // Conjugating by the world matrix moves to local space, rotates about the ring
                    // axis, and moves back, so the rotation pivots on the gizmo center.
                    transform = Matrix.Invert(transform) * Matrix.CreateFromQuaternion(q) * transform;
                }

                // Collecting the increment makes the next ComputeWorldMatrix and Render show the
                // rotated gizmo.
                m_TransfOnDrag *= transform;
            }
        }

        /// <summary>
        /// Runs a one-step drag about ring X: lock, begin, apply fRadians, end. The result returns
        /// through transform, and nothing happens if a drag is already active.
        /// </summary>
        public void RotateX(float fRadians, ref Matrix transform, Camera camera)
        {
            if (!m_bDrag)
            {
                m_eAxisLoc = EAxisLoc.AxisX;
                // Makes m_bDrag true, so the ComputeWorldMatrix call below returns m_TransfOnDrag.
                BeginDrag(camera);

                Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Forward, fRadians);
                transform = ComputeWorldMatrix(camera, false);
                transform = Matrix.Invert(transform) * Matrix.CreateFromQuaternion(q) * transform;
                m_TransfOnDrag *= transform;

                EndDrag();
            }
        }

        /// <summary>
        /// Same one-step drag as RotateX, about ring Y's axis (Right).
        /// </summary>
        public void RotateY(float fRadians, ref Matrix transform, Camera camera)
        {
            if (!m_bDrag)
            {
                m_eAxisLoc = EAxisLoc.AxisY;
                BeginDrag(camera);

                Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Right, fRadians);
                transform = ComputeWorldMatrix(camera, false);
                transform = Matrix.Invert(transform) * Matrix.CreateFromQuaternion(q) * transform;
                m_TransfOnDrag *= transform;

                EndDrag();
            }
        }

        /// <summary>
        /// Same one-step drag as RotateX, about ring Z's axis (Up).
        /// </summary>
        public void RotateZ(float fRadians, ref Matrix transform, Camera camera)
        {
            if (!m_bDrag)
            {
                m_eAxisLoc = EAxisLoc.AxisZ;
                BeginDrag(camera);

                Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Up, fRadians);
                transform = ComputeWorldMatrix(camera, false);
                transform = Matrix.Invert(transform) * Matrix.CreateFromQuaternion(q) * transform;
                m_TransfOnDrag *= transform;

                EndDrag();
            }
        }

        /// <summary>
        /// Ends a drag and clears the lock. The colors are not reset here; the next RayLock,
        /// UserLock or Unlock call recolors them.
        /// </summary>
        public void EndDrag()
        {
            if (m_bDrag)
            {
                // In local mode the collected matrix is split back into location and rotation; its
                // scale part is dropped. In world mode nothing is written back, and the gizmo
                // keeps its position and world-aligned axes.
                if (m_bLocal)
                {
                    Vector3 v3Pos, v3Scale;
                    Quaternion v3Rot;

                    m_TransfOnDrag.Decompose(out v3Scale, out v3Rot, out v3Pos);
                    m_Location = v3Pos;
                    m_Rotation = v3Rot;
                }

                m_bUserLock = false;
                m_eAxisLoc = EAxisLoc.None;
                m_bDrag = false;
            }
        }

        #endregion Public

        #region Private methods

        /// <summary>
        /// Finds the screen direction in which pointer movement turns the locked ring. It projects
        /// the grab point and a point one tangent step from it through the camera view matrix and
        /// normalizes the difference. Ball and None leave m_vControlAxis unchanged.
        /// </summary>
        private void CalculateControlAxis(Camera camera)
        {
            if (m_eAxisLoc != EAxisLoc.None && m_eAxisLoc != EAxisLoc.Ball)
            {
                Vector3 planeNormal, rightDirLocal, crossDir;
                bool bUseScreenSpace = true;

                Matrix mtxWorld = ComputeWorldMatrix(camera, false);

                // If it's user locked, then use current camera.
                if (m_bUserLock)
                {
                    Matrix mtxInv = Matrix.Invert(mtxWorld);
                    planeNormal = Vector3.Transform(camera.Location, mtxInv);
                    planeNormal.Normalize();

                    throw new ApplicationException("Unhadled case!!");
                }

                crossDir = m_vLastPointIntscLocal;

                if (bUseScreenSpace)
                {
                    // The grab point lies on a sphere around the origin, so its normalized
                    // position is the outward normal there.
                    planeNormal = crossDir;
                    planeNormal.Normalize();

                    // Estimate
                    rightDirLocal = Vector3.Up;
                    if (m_eAxisLoc == EAxisLoc.AxisX)
                    {
                        // The cross product of the ring axis and the outward normal gives the
                        // ring's tangent at the grab point, the way the point moves when the ring
                        // turns.
                        rightDirLocal = Vector3.Cross(Vector3.Forward, planeNormal);
                    }
                    else if (m_eAxisLoc == EAxisLoc.AxisY)
                    {
                        rightDirLocal = Vector3.Cross(Vector3.Right, planeNormal);
                    }
                    else if (m_eAxisLoc == EAxisLoc.AxisZ)
                    {
                        rightDirLocal = Vector3.Cross(Vector3.Up, planeNormal);
                    }

                    // The grab point is transformed as a position; the normal and tangent are
                    // directions, so TransformNormal leaves out translation.
                    crossDir = Vector3.Transform(crossDir, mtxWorld);
                    planeNormal = Vector3.TransformNormal(planeNormal, mtxWorld);
                    rightDirLocal = Vector3.TransformNormal(rightDirLocal, mtxWorld);

                    Vector3 rightDirLocalEnd = crossDir + rightDirLocal;

                    Vector4 transformed = Vector4.Transform(new Vector4(crossDir, 1.0f), camera.ViewMatrix);
                    // Uses 1 when W is zero, so the divide cannot be by zero.
                    float invW = 1.0f / (transformed.W != 0.0f ? transformed.W : 1.0f);
                    // Y is negated so the axis follows a downward-growing screen Y.
                    Vector2 screenPos0 = new Vector2(transformed.X * invW, -transformed.Y * invW);

                    transformed = Vector4.Transform(new Vector4(rightDirLocalEnd, 1.0f), camera.ViewMatrix);
                    invW = 1.0f / (transformed.W != 0.0f ? transformed.W : 1.0f);
                    Vector2 screenPos1 = new Vector2(transformed.X * invW, -transformed.Y * invW);

                    // Scaling X by the aspect ratio gives equal units on both axes before
                    // normalizing.
                    screenPos0.X *= camera.AspectRatio;
                    screenPos1.X *= camera.AspectRatio;

                    m_vControlAxis = screenPos1 - screenPos0;
                    m_vControlAxis.Normalize();
                }
            }
        }

        #endregion Private

        #region Implementation of Gizmo

        /// <summary>
        /// Draws the three rings as line strips at the screen-size scale, using the unlit G-buffer
        /// shader's VertexColor technique, so vertex colors set by ColorByLock show.
        /// </summary>
        internal override void Render()
        {
            base.Render();

            // Compute World Matrix
            Matrix mtxWorld = ComputeWorldMatrix(Engine.Instance.RenderView.Camera, true);

            // Set Matrix world
            Engine.Instance.WorldMatrix = mtxWorld;
            Engine.Instance.Device.VertexDeclaration = m_Decl;
            Shader gizmo = Engine.Instance.ResourceMgr.RenderGBufferUnlitShader;

            gizmo.Effect.Parameters["WorldViewProj"].SetValue(Engine.Instance.WorldViewProjectionMatrix);
            // Passes the span between near and far clip planes to the shader.
            gizmo.Effect.Parameters["ViewDistance"].SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
            gizmo.Effect.Parameters["EmissiveColor"].SetValue(Color.White.ToVector3());
            gizmo.Effect.Parameters["EmissiveMap"].SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);

            gizmo.Render("VertexColor", delegate
            {
                // Draw X
                Engine.Instance.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, m_ArcX, 0, m_VertexCount);

                // Draw Y
                Engine.Instance.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, m_ArcY, 0, m_VertexCount);

                // Draw Z
                Engine.Instance.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, m_ArcZ, 0, m_VertexCount);
            }, null);

            // Puts the effect back on its Default technique after the VertexColor pass.
            gizmo.Effect.CurrentTechnique = gizmo.Effect.Techniques["Default"];
        }

        #endregion Implementation of Gizmo

        #region Private methods

        /// <summary>
        /// Returns m_fSize, or with a fixed screen size, m_fSize scaled by view distance times
        /// tan(FOV/2). Example: distance 10, FOV 0.8 and size 0.5 give 10 × tan(0.4) × 0.5 ≈ 2.11.
        /// </summary>
        private float ComputeScale(Camera camera)
        {
            float fScale = m_fSize;

            if (m_bFixedScreenSize)
            {
                float fDist = 0.0f;

                if (camera.Projection == Camera.EProjection.Perspective)
                {
                    // The inverse view matrix's translation is the camera position in world space.
                    fDist = Vector3.Distance(Matrix.Invert(camera.ViewMatrix).Translation, m_Location);
                }
                else
                {
                    // Orthographic views use a fixed share of the camera's distance to its target.
                    fDist = 0.35f * camera.DistanceToTarget;
                }

                fScale = fDist * ((float)System.Math.Tan(camera.FOV * 0.5)) * m_fSize;
            }

            return fScale;
        }

        /// <summary>
        /// Builds scale, then rotation, then translation, in XNA row-vector order. While dragging,
        /// the collected drag matrix takes the place of location and rotation. bScale false gives a
        /// unit-scale frame for picking and drag math.
        /// </summary>
        private Matrix ComputeWorldMatrix(Camera camera, bool bScale)
        {
            float fScale = bScale ? ComputeScale(camera) : 1.0f;

            if (m_bDrag)
            {
                return Matrix.CreateScale(fScale) * m_TransfOnDrag;
            }
            else
            {
                if (m_bLocal)
                {
                    return Matrix.CreateScale(fScale) * Matrix.CreateFromQuaternion(m_Rotation) *
                        Matrix.CreateTranslation(m_Location);
                }
                else
                {
                    // World mode uses translation only, so the rings stay aligned with world axes.
                    m_TransfPos = Matrix.CreateTranslation(m_Location);
                    return Matrix.CreateScale(fScale) * m_TransfPos;
                }
            }
        }

        /// <summary>
        /// Builds three closed rings of radius 0.5, matching the unscaled pick sphere, with
        /// m_VertexCount + 1 points each: 32 segments at 2π/32 steps.
        /// </summary>
        private void BuildGizmoGeometry()
        {
            float fRadius = 0.5f;
            float fStep = MathHelper.TwoPi / m_VertexCount;

            m_ArcX = new VertexPositionColor[m_VertexCount + 1];
            m_ArcY = new VertexPositionColor[m_VertexCount + 1];
            m_ArcZ = new VertexPositionColor[m_VertexCount + 1];

            Vector3 v3 = Vector3.Zero;
            for (int i = 0; i < m_VertexCount; i++)
            {
                float f = i * fStep;

                // Turning Right about Forward sweeps the local XY plane, the band RayLock tests
                // with |Z|.
                Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Forward, f);
                m_ArcX[i].Position = v3 + Vector3.Transform(Vector3.Right * fRadius, q);
            }

            // The extra last vertex repeats the first (angle 0), closing the strip;
            // DrawUserPrimitives draws m_VertexCount segments, which need all m_VertexCount + 1
            // vertices.
            m_ArcX[m_VertexCount].Position = v3 +
                Vector3.Transform(Vector3.Right * fRadius,
                Quaternion.CreateFromAxisAngle(Vector3.Forward, 0.0f));

            for (int i = 0; i < m_VertexCount; i++)
            {
                float f = i * fStep;

                // Turning Forward about Right sweeps the YZ plane.
                Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Right, f);
                m_ArcY[i].Position = v3 + Vector3.Transform(Vector3.Forward * fRadius, q);
            }

            m_ArcY[m_VertexCount].Position = v3 +
                Vector3.Transform(Vector3.Forward * fRadius,
                Quaternion.CreateFromAxisAngle(Vector3.Right, 0.0f));

            for (int i = 0; i < m_VertexCount; i++)
            {
                float f = i * fStep;

                // Turning Forward about Up sweeps the XZ plane.
                Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Up, f);
                m_ArcZ[i].Position = v3 + Vector3.Transform(Vector3.Forward * fRadius, q);
            }

            m_ArcZ[m_VertexCount].Position = v3 +
                Vector3.Transform(Vector3.Forward * fRadius,
                Quaternion.CreateFromAxisAngle(Vector3.Up, 0.0f));

            // All rings start unselected in their axis colors.
            SetAxisXColor(false);
            SetAxisYColor(false);
            SetAxisZColor(false);
        }
        /// <summary>
        /// Highlights the locked ring yellow and resets the others; Ball highlights all three and
        /// None clears all.
        /// </summary>
        private void ColorByLock(EAxisLoc ePart)
        {
            switch (ePart)
            {
                case EAxisLoc.AxisX:
                    SetAxisXColor(true);
                    SetAxisYColor(false);
                    SetAxisZColor(false);
                    break;

                case EAxisLoc.AxisY:
                    SetAxisXColor(false);
                    SetAxisYColor(true);
                    SetAxisZColor(false);
                    break;

                case EAxisLoc.AxisZ:
                    SetAxisXColor(false);
                    SetAxisYColor(false);
                    SetAxisZColor(true);
                    break;

                case EAxisLoc.Ball:
                    SetAxisXColor(true);
                    SetAxisYColor(true);
                    SetAxisZColor(true);
                    break;

                default:
                    SetAxisXColor(false);
                    SetAxisYColor(false);
                    SetAxisZColor(false);
                    break;
            }
        }

        /// <summary>
        /// Fills every vertex, including the closing one, so the whole strip changes color.
        /// </summary>
        private void SetAxisXColor(bool bSelected)
        {
            Color color = bSelected ? Color.Yellow : Color.Red;

            for (int i = 0; i <= m_VertexCount; i++)
            {
                m_ArcX[i].Color = color;
            }
        }

        private void SetAxisYColor(bool bSelected)
        {
            Color color = bSelected ? Color.Yellow : Color.Green;

            for (int i = 0; i <= m_VertexCount; i++)
            {
                m_ArcY[i].Color = color;
            }
        }
        private void SetAxisZColor(bool bSelected)
        {
            Color color = bSelected ? Color.Yellow : Color.Blue;

            for (int i = 0; i <= m_VertexCount; i++)
            {
                m_ArcZ[i].Color = color;
            }
        }

        #endregion Private

    }
}
