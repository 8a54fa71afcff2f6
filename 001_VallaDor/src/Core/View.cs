/*
 * Renders one viewport: it holds a camera, a world, gizmos, shock-wave and fade effects and a set
 * of UI scenes, and draws them through a deferred pipeline built on render targets owned by the
 * engine singleton. RenderDeferred fills a four-target G-buffer, adds up lights and combines them
 * into the back buffer, then layers optional bloom, shock waves, the fade overlay and UI on top. A
 * separate pass, RenderPickBuffer, writes actor ids into a float target that GetActorId reads
 * back, and GetWorldLocation rebuilds a world position from the G-buffer depth target. Tick
 * advances shock waves and, through UpdateUIScenes, fades and scenes. Dispose releases the GPU
 * objects the view creates itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Gizmos;
using VallaDor.Shaders;
using VallaDor.Objects;
using VallaDor.UI;

namespace VallaDor.Core
{
    /// <summary>
    /// Camera, World and GridGizmo are assigned from outside, and Dispose leaves them alone; the
    /// sprite batch, pick buffer, quad renderer, drawers and font are created by this class and
    /// released by Dispose.
    /// </summary>
    public class View : IDisposable
    {
        /// <summary>
        /// Viewport rectangle in back-buffer pixels; the render stages set it on the device again
        /// and again, because binding render targets resets the device viewport.
        /// </summary>
        private Viewport m_Viewport;
        private Color m_ClearColor;
        private Camera m_Camera;
        private DebugDrawer m_DebugDrawer;
        private SpriteDrawer m_SpriteDrawer;
        private SpriteBatch m_SpriteBatch;
        private GridGizmo m_GridGizmo;
        private World m_World;
        /// <summary>
        /// Half a texel in the viewport's normalized units, 0.5/width and 0.5/height; for 800x600
        /// that is about (0.000625, 0.000833). It goes to the final combine shader and is
        /// recomputed whenever the size changes.
        /// </summary>
        private Vector2 m_HalfPixel = new Vector2();
        private QuadRenderer m_QuadRenderer;
        /// <summary>
        /// Single-channel float target of the view's size into which RenderPickBuffer writes actor
        /// ids; it is created on the first pick render and disposed whenever the size changes.
        /// </summary>
        private RenderTarget2D m_PickBuffer;
        /// <summary>
        /// CPU copy of the pick buffer, read back lazily by GetActorId and dropped by every pick
        /// render or resize so the next query fetches fresh data.
        /// </summary>
        private float[] m_PickTexture;
        private bool m_bRenderGridGizmo = true;
        /// <summary>
        /// These debug flags are pushed into the World only for the duration of DrawScene, so each
        /// view can show its own overlays over a shared world.
        /// </summary>
        private bool m_bRenderCollisionShapes = false;
        private bool m_bRenderPaths = false;
        private bool m_bRenderCollisions = false;
        private List<Gizmo> m_Gizmos = new List<Gizmo>();
        /// <summary>
        /// Bloom is applied only when this is set and the camera is perspective; otherwise the lit
        /// frame goes straight on to the shock wave and UI stages.
        /// </summary>
        private bool m_bBloomEnabled = true;
        /// <summary>
        /// Bloom tuning: BlurAmount feeds ComputeGaussian, and the two intensities and two
        /// saturations are packed into one Vector4 for the combine shader.
        /// </summary>
        private float BlurAmount = 3;
        private float BloomIntensity = 1.75f;
        private float BaseIntensity = 1;
        private float BloomSaturation = 1;
        private float BaseSaturation = 1;
        /// <summary>
        /// Bloom shader parameters are looked up by name once in the constructor, so the per-frame
        /// code only sets values on them.
        /// </summary>
        private EffectParameter m_BloomParamEmissiveChannel;
        private EffectParameter m_BloomParamPackedParams;
        private EffectParameter m_BloomParamBaseTexture;
        private EffectParameter m_BloomParamBloomTexture;
        private EffectParameter m_BloomParamhalfPixel;
        private EffectParameter m_BloomParamsWeightsParameter;
        private EffectParameter m_BloomParamsOffsetsParameter;
        /// <summary>
        /// One running shock wave: its center, as passed to the shader's xcenter and ycenter, and
        /// alpha, a progress value starting at 0 that Tick advances by speed per second until it
        /// reaches 1.
        /// </summary>
        private struct TShockWave
        {
            public float pX;
            public float pY;
            public float alpha;
            public float speed;
        }
        /// <summary>
        /// Held as structs, so an update must copy an element out, change it and write it back, as
        /// Tick does.
        /// </summary>
        private List<TShockWave> m_ShockWaves = new List<TShockWave>();

        /// <summary>
        /// FADE_NONE hides the overlay; FADE_OUT raises its alpha and stays active at the end, so
        /// the overlay keeps drawing; FADE_IN lowers it and returns to FADE_NONE once finished.
        /// </summary>
        private enum EFadeMode
        {
            FADE_NONE,
            FADE_IN,
            FADE_OUT
        };

        private EFadeMode m_eFadeMode;
        /// <summary>
        /// Seconds left in the fade, counted down by UpdateUIScenes; its ratio to m_fFadeDuration
        /// drives the overlay alpha.
        /// </summary>
        private float m_fFadeTimeToGo;
        private float m_fFadeDuration;
        /// <summary>
        /// Clamped to 0..1; the overlay alpha peaks at 255*(1-target), so a target of 0.25 limits
        /// it to 191.
        /// </summary>
        private float m_fFadeTarget;

        /// <summary>
        /// Scenes in the order they were opened; they are updated and drawn in this order, so later
        /// scenes paint over earlier ones.
        /// </summary>
        private List<UIScene> m_OpenedUIScenes = new List<UIScene>();

        private TextureFont m_TextureFont;
        /// <summary>
        /// Only the RGB part carries over from tick to tick; UpdateUIScenes rewrites the alpha on
        /// every step of a fade.
        /// </summary>
        private Color m_FadeColor = Color.Black;

        /// <summary>
        /// Needs Engine.Instance with its device and resource manager already loaded, since the
        /// sprite batch and all shader parameters are taken from it here. A zero width or height
        /// makes the half-pixel values infinite.
        /// </summary>
        public View(int x, int y, int width, int height, Color clrColor)
        {
            m_Viewport.X = x;
            m_Viewport.Y = y;
            m_Viewport.Width = width;
            m_Viewport.Height = height;
            m_Viewport.MinDepth = 0.0f;
            m_Viewport.MaxDepth = 1.0f;
            m_ClearColor = clrColor;

            m_HalfPixel = new Vector2(0.5f / (float)m_Viewport.Width, 0.5f / (float)m_Viewport.Height);
            m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);

            m_BloomParamEmissiveChannel = Engine.Instance.ResourceMgr.BloomExtractShader.Effect.Parameters["EmissiveChannel"];
            m_BloomParamPackedParams = Engine.Instance.ResourceMgr.BloomCombineShader.Effect.Parameters["PackedParams"];
            m_BloomParamBaseTexture = Engine.Instance.ResourceMgr.BloomCombineShader.Effect.Parameters["BaseTexture"];
            m_BloomParamBloomTexture = Engine.Instance.ResourceMgr.BloomCombineShader.Effect.Parameters["BloomTexture"];
            m_BloomParamhalfPixel = Engine.Instance.ResourceMgr.BloomCombineShader.Effect.Parameters["halfPixel"];
            m_BloomParamsWeightsParameter = Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.Parameters["SampleWeights"];
            m_BloomParamsOffsetsParameter = Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.Parameters["SampleOffsets"];

            m_TextureFont = new TextureFont();
        }

        #region Properties
        public int Width { get { return m_Viewport.Width; } }
        public int Height { get { return m_Viewport.Height; } }
        public Color ClearColor { get { return m_ClearColor; } set { m_ClearColor = value; } }
        public Camera Camera { get { return m_Camera; } set { m_Camera = value; } }
        /// <summary>
        /// DebugDrawer and SpriteDrawer are built on first access; RenderDeferred checks the field
        /// rather than the property, so debug drawing runs only once some code has asked for the
        /// drawer.
        /// </summary>
        public DebugDrawer DebugDrawer { get { if (m_DebugDrawer == null) { m_DebugDrawer = new DebugDrawer(this); } return m_DebugDrawer; } }
        public SpriteDrawer SpriteDrawer { get { if (m_SpriteDrawer == null) { m_SpriteDrawer = new SpriteDrawer(this); } return m_SpriteDrawer; } }
        public GridGizmo GridGizmo { get { return m_GridGizmo; } set { m_GridGizmo = value; } }
        public World World { get { return m_World; } set { m_World = value; } }
        /// <summary>
        /// Created on first access through this property; ClearGBuffer and ClearPickBuffer go
        /// through it, which creates the instance that DrawPostProcessBloom later reads through the
        /// field.
        /// </summary>
        public QuadRenderer QuadRenderer { get { if (m_QuadRenderer == null) { m_QuadRenderer = new QuadRenderer(); } return m_QuadRenderer; } }
        public Viewport Viewport { get { return m_Viewport; } }
        public Vector2 HalfPixel { get { return m_HalfPixel; } }
        /// <summary>
        /// After Dispose clears m_TextureFont, reading this property makes a new font.
        /// </summary>
        public TextureFont TextureFont { get { if (m_TextureFont == null) { m_TextureFont = new TextureFont(); } return m_TextureFont; } }
        /// <summary>
        /// The live list, not a copy; adding to it directly skips the scene.Open call that
        /// OpenUIScene makes.
        /// </summary>
        public List<UIScene> OpenedUIScenes { get { return m_OpenedUIScenes; } }
        public bool ShowGridGizmo { get { return m_bRenderGridGizmo; } set { m_bRenderGridGizmo = value; } }
        public bool ShowCollisionShapes { get { return m_bRenderCollisionShapes; } set { m_bRenderCollisionShapes = value; } }
        public bool ShowPaths { get { return m_bRenderPaths; } set { m_bRenderPaths = value; } }
        public bool PostProcessBloomEnabled { get { return m_bBloomEnabled; } set { m_bBloomEnabled = value; } }
        public bool ShowCollisions { get { return m_bRenderCollisions; } set { m_bRenderCollisions = value; } }
        #endregion

        /// <summary>
        /// Scenes are closed one at a time from the front because CloseUIScene removes each from
        /// the list, which shrinks until the loop ends. Each owned resource is set to null after
        /// disposal, so a second Dispose call finds nothing left to release.
        /// </summary>
        public void Dispose()
        {
            if (m_TextureFont != null)
            {
                m_TextureFont.Dispose();
                m_TextureFont = null;
            }

            while (m_OpenedUIScenes.Count > 0)
            {
                CloseUIScene(m_OpenedUIScenes[0]);
            }

            m_Gizmos.Clear();
            m_ShockWaves.Clear();

            m_PickTexture = null;
            if (m_PickBuffer != null)
            {
                m_PickBuffer.Dispose();
                m_PickBuffer = null;
            }

            if (m_QuadRenderer != null)
            {
                m_QuadRenderer.Dispose();
                m_QuadRenderer = null;
            }

            if (m_SpriteDrawer != null)
            {
                m_SpriteDrawer.Dispose();
                m_SpriteDrawer = null;
            }

            if (m_SpriteBatch != null)
            {
                m_SpriteBatch.Dispose();
                m_SpriteBatch = null;
            }

            if (m_DebugDrawer != null)
            {
                m_DebugDrawer.Dispose();
                m_DebugDrawer = null;
            }
        }

        /// <summary>
        /// Does nothing when the rectangle is unchanged. Otherwise it recomputes the half pixel and
        /// drops the pick buffer and its CPU copy, because GetActorId indexes that copy with the
        /// view width; the next RenderPickBuffer recreates the buffer at the new size.
        /// </summary>
        public void ResizeView(int x, int y, int width, int height)
        {
            if (m_Viewport.X != x || m_Viewport.Y != y || m_Viewport.Width != width || m_Viewport.Height != height)
            {
                m_Viewport.X = x;
                m_Viewport.Y = y;
                m_Viewport.Width = width;
                m_Viewport.Height = height;

                m_HalfPixel = new Vector2(0.5f / (float)m_Viewport.Width, 0.5f / (float)m_Viewport.Height);

                m_PickTexture = null;
                if (m_PickBuffer != null)
                {
                    m_PickBuffer.Dispose();
                    m_PickBuffer = null;
                }
            }
        }

        /// <summary>
        /// Maps a world position to screen pixels plus a depth in the viewport's 0..1 range, using
        /// the camera's matrices and an identity world matrix.
        /// </summary>
        public Vector3 ProjectWorldLocation(Vector3 position)
        {
            return m_Viewport.Project(position, this.Camera.ProjectionMatrix, this.Camera.ViewMatrix, Matrix.Identity);
        }

        /// <summary>
        /// Builds a picking ray from a screen position by unprojecting two depths and normalizing
        /// their difference. Perspective uses depths 0.25 and 0.75; orthographic uses 0 and 1, so
        /// the ray origin lies on the near plane. A camera must be set.
        /// </summary>
        public Ray ComputeVisualRay(Vector2 position)
        {
            Vector3 nearSource = new Vector3(position,0.25f);
            Vector3 farSource = new Vector3(position,0.75f);

            if (m_Camera.Projection == Camera.EProjection.Orthographic)
            {
                nearSource.Z = 0.0f;
                farSource.Z = 1.0f;
            }

            Vector3 nearPoint = m_Viewport.Unproject(nearSource, this.Camera.ProjectionMatrix, this.Camera.ViewMatrix, Matrix.Identity);
            Vector3 farPoint = m_Viewport.Unproject(farSource, this.Camera.ProjectionMatrix, this.Camera.ViewMatrix, Matrix.Identity);
            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();

            return new Ray(nearPoint, direction);
        }

        /// <summary>
        /// Returns the id stored in the pick buffer under the given pixel, or -1 when no pick pass
        /// has run yet or the point lies outside the view. The whole texture is copied to the CPU
        /// on the first query after a pick render and reused until the next one.
        /// </summary>
        public int GetActorId(Vector2 position)
        {
            int actorId = -1;

            if (m_PickBuffer != null)
            {
                if (m_PickTexture == null)
                {
                    Texture2D pcikTexture = m_PickBuffer.GetTexture();

                    m_PickTexture = new float[pcikTexture.Width * pcikTexture.Height];
                    pcikTexture.GetData<float>(m_PickTexture);
                }

                if ((int)position.X >= 0 && (int)position.X < this.Width &&
                    (int)position.Y >= 0 && (int)position.Y < this.Height)
                {
                    // Row-major lookup: at (10, 3) in an 800-wide view the index is 3*800+10 =
                    // 2410. Ids are stored as floats, which hold integers exactly up to 2^24.
                    actorId = (int)m_PickTexture[(int)((int)position.Y * this.Width + (int)position.X)];
                }
            }

            return actorId;
        }

        /// <summary>
        /// Rebuilds the world point under a screen pixel from the G-buffer depth target. It uses
        /// Engine.Instance's projection and view matrices, which DrawScene last set from the
        /// camera, so the answer matches the most recently rendered frame. Outside the view it
        /// returns Vector3.Zero. The full depth texture is read back on every call.
        /// </summary>
        public Vector3 GetWorldLocation(Vector2 position)
        {
            Vector3 worldLocation = Vector3.Zero;

            Texture2D depthTexture = Engine.Instance.DepthRT.GetTexture();
            float[] depth = new float[depthTexture.Width * depthTexture.Height];
            depthTexture.GetData<float>(depth);
            if ((int)position.X >= 0 && (int)position.X < this.Width &&
                (int)position.Y >= 0 && (int)position.Y < this.Height)
            {
                // M11 and M22 are the projection's x and y scale factors; Z is the clip range by
                // which the stored normalized depth is multiplied to get a camera-space distance.
                Vector3 uHalfTan = new Vector3(Engine.Instance.ProjectionMatrix.M11, Engine.Instance.ProjectionMatrix.M22, m_Camera.FarClipPlane - m_Camera.NearClipPlane);

                // Viewport origin and size as fractions of the back buffer, used to map a
                // view-relative point into the back-buffer-sized depth texture.
                Vector4 vpPosition = new Vector4((float)m_Viewport.X / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                                                 (float)m_Viewport.Y / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight,
                                                 (float)m_Viewport.Width / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                                                 (float)m_Viewport.Height / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight);
                Vector2 uv = new Vector2(position.X / (float)m_Viewport.Width, position.Y / (float)m_Viewport.Height);
                // Example: a viewport at X=100, width 400, on an 800-wide back buffer gives
                // vpPosition.X=0.125 and Z=0.5; a click at X=200 gives uv.X=0.5 and vUv.X=0.375,
                // which is column 300 of the depth texture.
                Vector2 vUv = new Vector2(vpPosition.X + uv.X * vpPosition.Z, vpPosition.Y + uv.Y * vpPosition.W);
                // Indexes with the back-buffer width, so the depth target is expected to have the
                // back buffer's size.
                float pixelDepth = (float)depth[(int)(vUv.Y * Engine.Instance.Device.PresentationParameters.BackBufferHeight) * Engine.Instance.Device.PresentationParameters.BackBufferWidth +
                                                   (int)(vUv.X * Engine.Instance.Device.PresentationParameters.BackBufferWidth)];
                pixelDepth *= uHalfTan.Z;
                Vector4 cameraSpacePosition = Vector4.Zero;
                // Perspective: NDC x is 2u-1 and y is flipped, each scaled by distance over the
                // projection scale; camera space looks down -Z, so z is the negated distance.
                if (m_Camera.Projection == Camera.EProjection.Perspective)
                {
                    cameraSpacePosition.X = (uv.X * 2 - 1) * (pixelDepth / uHalfTan.X);
                    cameraSpacePosition.Y = -(uv.Y * 2 - 1) * (pixelDepth / uHalfTan.Y);
                    cameraSpacePosition.Z = -pixelDepth;
                    cameraSpacePosition.W = 1.0f;
                }
                else
                {
                    // Orthographic: x and y come from NDC divided by the projection scale alone,
                    // since distance does not change screen position.
                    cameraSpacePosition.X = (uv.X * 2 - 1) * (1 / uHalfTan.X);
                    cameraSpacePosition.Y = -(uv.Y * 2 - 1) * (1 / uHalfTan.Y);
                    cameraSpacePosition.Z = -pixelDepth;
                    cameraSpacePosition.W = 1.0f;
                }

                // Inverting the view matrix carries the point from camera space into world space.
                Matrix invView = Matrix.Invert(Engine.Instance.ViewMatrix);
                cameraSpacePosition = Vector4.Transform(cameraSpacePosition, invView);
                worldLocation.X = cameraSpacePosition.X;
                worldLocation.Y = cameraSpacePosition.Y;
                worldLocation.Z = cameraSpacePosition.Z;
            }

            return worldLocation;
        }

        /// <summary>
        /// Gizmos are drawn in insertion order by RenderGizmos; adding the same gizmo twice draws
        /// it twice, and Remove takes out only the first match.
        /// </summary>
        public void AddGizmo(Gizmo gizmo)
        {
            m_Gizmos.Add(gizmo);
        }

        public void RemoveGizmo(Gizmo gizmo)
        {
            m_Gizmos.Remove(gizmo);
        }

        /// <summary>
        /// Starts a wave at progress 0; with speed 2 it reaches 1 and is removed by Tick after 0.5
        /// seconds of ticks.
        /// </summary>
        public void AddShockWaveEffect(float sX, float sY, float speed)
        {
            TShockWave shockWave = new TShockWave();
            shockWave.pX = sX;
            shockWave.pY = sY;
            shockWave.alpha = 0;
            shockWave.speed = speed;
            m_ShockWaves.Add(shockWave);
        }

        /// <summary>
        /// Advances and expires shock waves with the raw delta, then updates fades and UI with the
        /// delta multiplied by the engine's InvTimeDilatation, so those two run on a differently
        /// scaled clock.
        /// </summary>
        public void Tick(float fDeltaSeconds)
        {
            // Index advances only when the current wave is kept; after RemoveAt the next wave has
            // moved into the same slot.
            for (int Index = 0; Index < m_ShockWaves.Count; )
            {
                TShockWave shockWave = m_ShockWaves[Index];
                shockWave.alpha += fDeltaSeconds * shockWave.speed;
                if (shockWave.alpha >= 1)
                {
                    m_ShockWaves.RemoveAt(Index);
                }
                else
                {
                    // Writing the copy back is required because the list holds structs.
                    m_ShockWaves[Index] = shockWave;
                    Index++;
                }
            }

            UpdateUIScenes(fDeltaSeconds * Engine.Instance.InvTimeDilatation);
        }

        /// <summary>
        /// Starts a fade toward an overlay alpha of 255*(1-target). With a zero or negative
        /// duration the overlay takes the given RGB and final alpha at once; with a positive
        /// duration UpdateUIScenes keeps the overlay's existing RGB and animates only the alpha.
        /// </summary>
        public void FadeOut(Color color, float duration, float target)
        {
            m_eFadeMode = EFadeMode.FADE_OUT;
            m_fFadeDuration = duration;
            m_fFadeTimeToGo = duration;
            m_fFadeTarget = MathHelper.Clamp(target, 0, 1);
            if (m_fFadeDuration <= 0)
            {
                m_FadeColor = new Color(color.R, color.G, color.B, (byte)(255 * (1.0f - m_fFadeTarget)));
            }
        }

        /// <summary>
        /// Starts a fade that lowers the overlay alpha from 255*(1-target) toward 0 over duration
        /// seconds. A zero or negative duration ends the fade at once, which hides the overlay.
        /// </summary>
        public void FadeIn(Color color, float duration, float target)
        {
            m_eFadeMode = EFadeMode.FADE_IN;
            m_fFadeDuration = duration;
            m_fFadeTimeToGo = duration;
            m_fFadeTarget = MathHelper.Clamp(target, 0, 1);
            if (m_fFadeDuration <= 0)
            {
                m_eFadeMode = EFadeMode.FADE_NONE;
            }
        }

        /// <summary>
        /// Runs the fade step first, then updates every open scene; a scene whose Update returns
        /// false is closed.
        /// </summary>
        internal void UpdateUIScenes(float fDeltaSeconds)
        {
            List<UIScene> scenesToClose = new List<UIScene>();
            if (m_eFadeMode != EFadeMode.FADE_NONE)
            {
                m_fFadeTimeToGo -= fDeltaSeconds;
                // The ratio goes from 1 at the start to 0 at the end. FADE_OUT example: duration
                // 2, target 0, after 0.5 s the ratio is 0.75 and the alpha is 255*0.25, about 63.
                float fTimeRatio = m_fFadeDuration <= 0 ? 0 : MathHelper.Clamp(m_fFadeTimeToGo / m_fFadeDuration, 0, 1);
                if (m_eFadeMode == EFadeMode.FADE_OUT)
                {
                    m_FadeColor = new Color(m_FadeColor.R, m_FadeColor.G, m_FadeColor.B, (byte)(255 * (1.0f - fTimeRatio) * (1.0f - m_fFadeTarget)));
                }
                else if (m_eFadeMode == EFadeMode.FADE_IN)
                {
                    // FADE_IN uses the ratio directly, so the alpha falls to 0 and the mode then
                    // returns to FADE_NONE.
                    m_FadeColor = new Color(m_FadeColor.R, m_FadeColor.G, m_FadeColor.B, (byte)(255 * fTimeRatio * (1.0f - m_fFadeTarget)));
                    if (fTimeRatio <= 0)
                    {
                        m_eFadeMode = EFadeMode.FADE_NONE;
                    }
                }
            }

            foreach (UIScene scene in m_OpenedUIScenes)
            {
                if (!scene.Update(fDeltaSeconds))
                {
                    scenesToClose.Add(scene);
                }
            }

            // Scenes are closed after the loop because removing them from m_OpenedUIScenes inside
            // the foreach would make its enumerator throw.
            foreach (UIScene scene in scenesToClose)
            {
                CloseUIScene(scene);
            }
        }

        /// <summary>
        /// Renders actor ids into the pick buffer with the camera's matrices, then unbinds it. It
        /// clears the CPU copy first so the next GetActorId reads this pass.
        /// </summary>
        internal void RenderPickBuffer()
        {
            m_PickTexture = null;

            if (m_PickBuffer == null)
            {
                m_PickBuffer = CreatePickBuffer();
            }
            
            Engine.Instance.Device.SetRenderTarget(0, m_PickBuffer);
            Engine.Instance.Device.RenderState.DepthBufferEnable = true;

            // The pick buffer has the view's size, so the device viewport is placed at 0,0 instead
            // of at the view's back-buffer offset.
            Viewport vp = new Viewport();
            vp.Width = this.Width;
            vp.Height = this.Height;
            Engine.Instance.Device.Viewport = vp;
            // The color channel is reset by drawing a full-screen quad with the pick clear shader;
            // only depth goes through Device.Clear.
            ClearPickBuffer();
            Engine.Instance.Device.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);

            if (m_Camera != null)
            {
                Engine.Instance.ProjectionMatrix = m_Camera.ProjectionMatrix;
                Engine.Instance.ViewMatrix = m_Camera.ViewMatrix;
                Engine.Instance.WorldMatrix = Matrix.Identity;
            }

            if (m_World != null)
            {
                m_World.RenderToPickBuffer();
            }
            
            Engine.Instance.Device.SetRenderTarget(0, null);
        }
        
        /// <summary>
        /// Per-frame draw for this view, in a fixed order: G-buffer fill, gizmos and 3D debug
        /// shapes, G-buffer unbind, lighting combined into the back buffer, optional bloom, shock
        /// waves, fade overlay and UI, then 2D debug output on top. The selection is handed through
        /// to World.RenderDeferred.
        /// </summary>
        internal void RenderDeferred(Dictionary<int, Actor> selection)
        {
            Engine.Instance.Device.Viewport = m_Viewport;
            Engine.Instance.Device.RenderState.DepthBufferEnable = false;

            // Binding the four G-buffer targets must come before the clear and the scene draw,
            // which write into all of them.
            SetGBuffer();

            ClearGBuffer();
            DrawScene(selection);

            RenderGizmos();

            if (m_DebugDrawer != null)
            {
                m_DebugDrawer.RenderSpheres();
                m_DebugDrawer.RenderLines3D();
            }
                       
            // Unbinding is what lets DrawLights sample the G-buffer textures.
            ResolveGBuffer();

            Engine.Instance.Device.Viewport = m_Viewport;

            DrawLights();

            // Bloom runs only for perspective cameras, and it also resolves the back buffer into
            // ResolveTarget before its own passes.
            if (m_bBloomEnabled && this.Camera.Projection == Camera.EProjection.Perspective)
            {
                DrawPostProcessBloom();
            }
            else if (m_ShockWaves.Count > 0)
            {
                Engine.Instance.Device.ResolveBackBuffer(Engine.Instance.ResolveTarget);
            }

            // The shock wave samples ResolveTarget, which DrawPostProcessBloom fills. Without
            // bloom the lit frame is resolved into it just above.
            DrawShockWaveEffects();
            DrawUIScenes();

            if (m_DebugDrawer != null)
            {
                m_DebugDrawer.RenderLines2D();
                m_DebugDrawer.RenderDebugText();
            }            
        }

        /// <summary>
        /// Sets the engine matrices from the camera, which GetWorldLocation and the world's
        /// renderers then read, and draws with depth testing, counter-clockwise culling and no
        /// blending.
        /// </summary>
        private void DrawScene(Dictionary<int, Actor> selection)
        {
            if (m_Camera != null)
            {
                Engine.Instance.ProjectionMatrix = m_Camera.ProjectionMatrix;
                Engine.Instance.ViewMatrix = m_Camera.ViewMatrix;
                Engine.Instance.WorldMatrix = Matrix.Identity;
            }            

            Engine.Instance.Device.RenderState.DepthBufferEnable = true;
            Engine.Instance.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            Engine.Instance.Device.RenderState.AlphaBlendEnable = false;

            if (m_GridGizmo != null && m_bRenderGridGizmo)
            {
                m_GridGizmo.Render();
            }

            if (m_World != null)
            {
                // The world's debug flags are saved, replaced with this view's flags for the draw,
                // and restored afterwards, so other views and other code see the world's own
                // settings.
                bool bShowCollision = m_World.ShowCollision;
                bool bShowCollisionShapes = m_World.ShowCollisionShapes;
                bool bShowPaths = m_World.ShowPaths;
                m_World.ShowCollisionShapes = m_bRenderCollisionShapes;
                m_World.ShowPaths = m_bRenderPaths;
                m_World.ShowCollision = m_bRenderCollisions;
                // In the editor the engine's HiddenActors set goes along with the selection;
                // otherwise null is passed in its place.
                if (Engine.Instance.IsEditor)
                {
                    m_World.RenderDeferred(selection, Engine.Instance.HiddenActors);
                }
                else
                {
                    m_World.RenderDeferred(selection, null);
                }
                m_World.ShowCollisionShapes = bShowCollisionShapes;
                m_World.ShowPaths = bShowPaths;
                m_World.ShowCollision = bShowCollision;               
            }

            RenderGizmos();
        }

        /// <summary>
        /// Draws each wave as a full-viewport sprite of ResolveTarget through the shock wave pass.
        /// The width grows with progress while the magnitude, 1-alpha, shrinks, so at alpha 0.25
        /// the shader gets width 0.25 and mag 0.75. Every wave samples the same resolved frame
        /// rather than the previous wave's output.
        /// </summary>
        private void DrawShockWaveEffects()
        {
            if (m_ShockWaves.Count > 0)
            {
                Shader pShockWaveShader = Engine.Instance.ResourceMgr.ShockWaveShader;
                if (pShockWaveShader != null)
                {
                    Rectangle rect = new Rectangle(0, 0, m_Viewport.Width, m_Viewport.Height);

                    EffectPass pass = pShockWaveShader.Effect.CurrentTechnique.Passes[0];
                    pShockWaveShader.Effect.Begin();
                    foreach (TShockWave shockWave in m_ShockWaves)
                    {
                        pShockWaveShader.Effect.Parameters["xcenter"].SetValue(shockWave.pX);
                        pShockWaveShader.Effect.Parameters["ycenter"].SetValue(shockWave.pY);
                        pShockWaveShader.Effect.Parameters["width"].SetValue(shockWave.alpha);
                        pShockWaveShader.Effect.Parameters["mag"].SetValue(1.0f - shockWave.alpha);
                        pShockWaveShader.Update();

                        m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                        pass.Begin();
                        // Source and destination rectangles are both the viewport size at 0,0, so
                        // the resolved frame maps one-to-one onto the view.
                        m_SpriteBatch.Draw(Engine.Instance.ResolveTarget, rect, rect, Color.White);
                        pass.End();
                        m_SpriteBatch.End();
                    }
                    pShockWaveShader.Effect.End();                    
                }
            }
        }

        /// <summary>
        /// Multiple render targets: slot 0 diffuse, 1 normal, 2 depth (read back by
        /// GetWorldLocation), 3 emissive (also the bloom extract's source).
        /// </summary>
        private void SetGBuffer()
        {
            Engine.Instance.Device.SetRenderTarget(0, Engine.Instance.DiffuseColorRT);
            Engine.Instance.Device.SetRenderTarget(1, Engine.Instance.NormalRT);
            Engine.Instance.Device.SetRenderTarget(2, Engine.Instance.DepthRT);
            Engine.Instance.Device.SetRenderTarget(3, Engine.Instance.EmissiveColorRT);

            // Set after binding because binding render targets resets the device viewport.
            Engine.Instance.Device.Viewport = m_Viewport;
        }

        /// <summary>
        /// Unbinding all four slots returns drawing to the back buffer and makes the targets'
        /// textures readable.
        /// </summary>
        protected void ResolveGBuffer()
        {
            Engine.Instance.Device.SetRenderTarget(0, null);
            Engine.Instance.Device.SetRenderTarget(1, null);
            Engine.Instance.Device.SetRenderTarget(2, null);
            Engine.Instance.Device.SetRenderTarget(3, null);

            Engine.Instance.Device.Viewport = m_Viewport;
        }

        protected RenderTarget2D CreatePickBuffer()
        {
            // One 32-bit float per pixel, matching the float[] readback in GetActorId.
            return new RenderTarget2D(Engine.Instance.Device, m_Viewport.Width, m_Viewport.Height, 1, SurfaceFormat.Single);
        }

        protected void ClearPickBuffer()
        {
            Shader pShader = Engine.Instance.ResourceMgr.PickBufferClearShader;

            pShader.Effect.Begin();
            pShader.Effect.Techniques[0].Passes[0].Begin();

            this.QuadRenderer.Render(Vector2.One * -1, Vector2.One);

            pShader.Effect.Techniques[0].Passes[0].End();
            pShader.Effect.End();
        }

        /// <summary>
        /// Gizmos are drawn with a depth test that always passes, so they show over scene geometry.
        /// A GridGizmo under an orthographic camera is drawn with Never, which rejects every pixel.
        /// Depth comparison is left at LessEqual afterwards.
        /// </summary>
        protected void RenderGizmos()
        {
            Engine.Instance.Device.RenderState.DepthBias = 0;
            Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.Always;
            foreach (Gizmo gizmo in m_Gizmos)
            {
                if (gizmo.Visible)
                {
                    if (gizmo is GridGizmo && this.Camera.Projection == Camera.EProjection.Orthographic)
                    {
                        Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.Never;
                        gizmo.Render();
                        Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.Always;
                    }
                    else
                    {
                        gizmo.Render();
                    }
                }
            }
            Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
        }

        /// <summary>
        /// Fills the G-buffer by drawing a full-screen quad, so every target gets its clear value,
        /// with the clear color and the camera's clip range handed to the shader. It dereferences
        /// m_Camera, so a camera must be set.
        /// </summary>
        protected void ClearGBuffer()
        {
            Shader pShader = Engine.Instance.ResourceMgr.ClearGBufferShader;

            pShader.Effect.Parameters["ClearColor"].SetValue(m_ClearColor.ToVector3());
            pShader.Effect.Parameters["ViewDistance"].SetValue(m_Camera.FarClipPlane - m_Camera.NearClipPlane);

            pShader.Effect.Begin();
            pShader.Effect.Techniques[0].Passes[0].Begin();

            this.QuadRenderer.Render(new Vector2(-1, -1), new Vector2(1, 1));

            pShader.Effect.Techniques[0].Passes[0].End();
            pShader.Effect.End();
        }

        /// <summary>
        /// Two steps. Lights are drawn additively (One plus One) into the diffuse and specular
        /// light targets, which start at transparent black, so overlapping lights sum. Then the
        /// combine shader merges G-buffer color, emissive and both light maps into the back buffer
        /// over the viewport. m_World must be set.
        /// </summary>
        protected void DrawLights()
        {
            Engine.Instance.Device.SetRenderTarget(0, Engine.Instance.LightDiffuseRT);
            Engine.Instance.Device.SetRenderTarget(1, Engine.Instance.LightSpecularRT);

            Engine.Instance.Device.Viewport = m_Viewport;
            Engine.Instance.Device.Clear(Color.TransparentBlack);

            Engine.Instance.Device.RenderState.AlphaBlendEnable = true;
            Engine.Instance.Device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            Engine.Instance.Device.RenderState.SourceBlend = Blend.One;
            Engine.Instance.Device.RenderState.DestinationBlend = Blend.One;
            Engine.Instance.Device.RenderState.SeparateAlphaBlendEnabled = false;

            Engine.Instance.Device.RenderState.DepthBufferEnable = false;

            m_World.RenderLights();

            Engine.Instance.Device.RenderState.AlphaBlendEnable = false;

            Engine.Instance.Device.SetRenderTarget(0, null);
            Engine.Instance.Device.SetRenderTarget(1, null);

            Engine.Instance.Device.Viewport = m_Viewport;

            // ViewportData tells the shader which fraction of the back-buffer-sized maps this view
            // covers; for a 400-wide view at X=100 on 800 pixels it is x=0.125, z=0.5.
            Vector4 vpPosition = new Vector4((float)m_Viewport.X / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                                             (float)m_Viewport.Y / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight,
                                             (float)m_Viewport.Width / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                                             (float)m_Viewport.Height / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight);
            Engine.Instance.Device.RenderState.AlphaBlendEnable = false;
            Engine.Instance.Device.RenderState.SourceBlend = Blend.SourceAlpha;
            Engine.Instance.Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            Shader pShader = Engine.Instance.ResourceMgr.CombineFinalShader;
            pShader.Effect.Parameters["colorMap"].SetValue(Engine.Instance.DiffuseColorRT.GetTexture());
            pShader.Effect.Parameters["emissiveMap"].SetValue(Engine.Instance.EmissiveColorRT.GetTexture());
            pShader.Effect.Parameters["lightMap"].SetValue(Engine.Instance.LightDiffuseRT.GetTexture());
            pShader.Effect.Parameters["specularMap"].SetValue(Engine.Instance.LightSpecularRT.GetTexture());

            pShader.Effect.Parameters["halfPixel"].SetValue(m_HalfPixel);
            pShader.Effect.Parameters["ViewportData"].SetValue(vpPosition);
            
            pShader.Effect.Begin();
            pShader.Effect.Techniques[0].Passes[0].Begin();

            this.QuadRenderer.Render(new Vector2(-1, -1), new Vector2(1, 1));

            pShader.Effect.Techniques[0].Passes[0].End();
            pShader.Effect.End();

            Engine.Instance.Device.RenderState.DestinationBlend = Blend.Zero;
            Engine.Instance.Device.RenderState.DepthBufferEnable = false;
        }

        
        /// <summary>
        /// Uses ResolveTarget as the base image and the emissive G-buffer target as the bloom
        /// source. The extract writes into RenderTarget1, a horizontal blur copies it into
        /// RenderTarget2, a vertical blur copies it back into RenderTarget1, and the combine shader
        /// draws base plus bloom onto the back buffer. m_QuadRenderer is read as a field, relying
        /// on ClearGBuffer having created it earlier in the frame.
        /// </summary>
        protected void DrawPostProcessBloom()
        {
            // Copies the lit frame before the combine draw overwrites the back buffer;
            // DrawShockWaveEffects later reads the same texture.
            Engine.Instance.Device.ResolveBackBuffer(Engine.Instance.ResolveTarget);

            m_BloomParamEmissiveChannel.SetValue(Engine.Instance.EmissiveColorRT.GetTexture());
            Engine.Instance.Device.SetRenderTarget(0, Engine.Instance.RenderTarget1);
            Engine.Instance.ResourceMgr.BloomExtractShader.Effect.Begin();
            Engine.Instance.ResourceMgr.BloomExtractShader.Effect.CurrentTechnique.Passes[0].Begin();

            this.m_QuadRenderer.Render(Vector2.One * -1, Vector2.One);

            Engine.Instance.ResourceMgr.BloomExtractShader.Effect.CurrentTechnique.Passes[0].End();
            Engine.Instance.ResourceMgr.BloomExtractShader.Effect.End();

            Engine.Instance.Device.SetRenderTarget(0, null);

            // Horizontal pass: one texel step along x, based on RenderTarget1's width.
            SetBlurEffectParameters(1.0f / Engine.Instance.RenderTarget1.Width, 0, BlurAmount);
            Engine.Instance.Device.SetRenderTarget(0, Engine.Instance.RenderTarget2);

            m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.Begin();
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.CurrentTechnique.Passes[0].Begin();

            m_SpriteBatch.Draw(Engine.Instance.RenderTarget1.GetTexture(),
                              new Rectangle(0, 0, Engine.Instance.RenderTarget2.Width,
                                                  Engine.Instance.RenderTarget2.Height),
                              Color.White);

            m_SpriteBatch.End();
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.CurrentTechnique.Passes[0].End();
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.End();
            Engine.Instance.Device.SetRenderTarget(0, null);

            // Vertical pass: the same kernel stepped along y.
            SetBlurEffectParameters(0, 1.0f / Engine.Instance.RenderTarget1.Height, BlurAmount);
            Engine.Instance.Device.SetRenderTarget(0, Engine.Instance.RenderTarget1);

            m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.Begin();
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.CurrentTechnique.Passes[0].Begin();

            m_SpriteBatch.Draw(Engine.Instance.RenderTarget2.GetTexture(),
                               new Rectangle(0, 0, Engine.Instance.RenderTarget1.Width,
                                                   Engine.Instance.RenderTarget1.Height),
                               Color.White);

            m_SpriteBatch.End();
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.CurrentTechnique.Passes[0].End();
            Engine.Instance.ResourceMgr.GaussianBlurShader.Effect.End();

            Engine.Instance.Device.SetRenderTarget(0, null);

            // The component order must match the combine shader: bloom intensity, base intensity,
            // bloom saturation, base saturation.
            m_BloomParamPackedParams.SetValue(new Vector4(BloomIntensity, BaseIntensity, BloomSaturation, BaseSaturation));
            m_BloomParamBaseTexture.SetValue(Engine.Instance.ResolveTarget);
            m_BloomParamBloomTexture.SetValue(Engine.Instance.RenderTarget1.GetTexture());
            m_BloomParamhalfPixel.SetValue(new Vector2(0.5f / Engine.Instance.ResolveTarget.Width, 0.5f / Engine.Instance.ResolveTarget.Height));

            Engine.Instance.ResourceMgr.BloomCombineShader.Effect.Begin();
            Engine.Instance.ResourceMgr.BloomCombineShader.Effect.CurrentTechnique.Passes[0].Begin();

            m_QuadRenderer.Render(Vector2.One * -1, Vector2.One);

            Engine.Instance.ResourceMgr.BloomCombineShader.Effect.CurrentTechnique.Passes[0].End();
            Engine.Instance.ResourceMgr.BloomCombineShader.Effect.End();
        }

        /// <summary>
        /// Fills the blur shader's weight and offset arrays with a symmetric Gaussian kernel along
        /// (dx, dy). Slot 0 is the center tap; each further weight fills a pair of slots with
        /// opposite offsets. The pairing expects an odd array length: with 15 elements, i runs 0 to
        /// 6 and fills slots 1 to 14.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy, float fBlurAmount)
        {
            int count = m_BloomParamsWeightsParameter.Elements.Count;

            float[] sampleWeights = new float[count];
            Vector2[] sampleOffsets = new Vector2[count];

            sampleWeights[0] = ComputeGaussian(0, fBlurAmount);
            sampleOffsets[0] = new Vector2(0);


            float totalWeights = sampleWeights[0];

            for (int i = 0; i < count / 2; i++)
            {
                float weight = ComputeGaussian(i + 1, fBlurAmount);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;


                // Offsets fall halfway between texels, at 1.5, 3.5, 5.5 and so on in texel units;
                // with dx = 1/512 the first pair sits at plus and minus 1.5/512.
                float offset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * offset;

                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Dividing by the sum makes the weights add up to 1, so the blur keeps overall
            // brightness and the Gaussian's constant factor cancels out.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            m_BloomParamsWeightsParameter.SetValue(sampleWeights);
            m_BloomParamsOffsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Gaussian falloff at distance n with fBlurAmount as the spread; with the default
        /// BlurAmount of 3, n=1 weighs exp(-1/18), about 0.946 times the center tap.
        /// </summary>
        float ComputeGaussian(float n, float fBlurAmount)
        {
            float theta = fBlurAmount + float.Epsilon;                       //Amount of blur, larger number is more blur.
            return (float)((1.0 / System.Math.Sqrt(2 * System.Math.PI * theta)) *
                           System.Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        #region UIScene
        /// <summary>
        /// Opening a scene that is already in the list is ignored; a new scene is added before Open
        /// is called, so it is already listed while Open runs.
        /// </summary>
        public void OpenUIScene(UIScene scene)
        {
            if (m_OpenedUIScenes.IndexOf(scene) == -1)
            {
                m_OpenedUIScenes.Add(scene);
                scene.Open(this);
            }
        }

        /// <summary>
        /// Null is ignored; Close is called even when the scene was not in the list.
        /// </summary>
        public void CloseUIScene(UIScene scene)
        {
            if (scene != null)
            {
                m_OpenedUIScenes.Remove(scene);
                scene.Close();
            }
        }

        /// <summary>
        /// Closes from the front until the list is empty, since each close removes one entry.
        /// </summary>
        public void CloseAllUIScenes()
        {
            while (m_OpenedUIScenes.Count > 0)
            {
                CloseUIScene(m_OpenedUIScenes[0]);
            }
        }

        /// <summary>
        /// Draws nothing, and does not start the sprite batch, when no scene is open and no fade is
        /// active. Inside one alpha-blended, deferred batch the fade overlay is drawn first, then
        /// scenes in open order, then the texture font's text, so later items cover earlier ones.
        /// </summary>
        private void DrawUIScenes()
        {
            if (m_OpenedUIScenes.Count > 0 || m_eFadeMode != EFadeMode.FADE_NONE)
            {                             
                m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                if (m_eFadeMode != EFadeMode.FADE_NONE)
                {
                    m_SpriteBatch.Draw(Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture, new Rectangle(0, 0, this.Width, this.Height), m_FadeColor);
                }

                foreach (UIScene scene in m_OpenedUIScenes)
                {
                    scene.DrawScene(m_SpriteBatch);
                }

                if (m_TextureFont != null)
                {
                    m_TextureFont.WriteAll(m_SpriteBatch);
                }

                m_SpriteBatch.End();
            }
        }
        #endregion
    }
}
