/*
 * Holds the single engine object that owns the graphics device, the content, resource and audio
 * managers, the game info, and the lists of views, cameras, worlds and gizmos. Init must run
 * before anything reads Instance, because every member reached through Instance is created there.
 * Shutdown releases the render targets and managers, logs any view, camera, world or gizmo still
 * registered, and then clears Instance. Each frame, Tick scales the delta by the time dilatation
 * and then drives materials, views, the camera reset and worlds in that order. The Draw methods
 * set RenderView around each view's render, so shader code can read the active camera.
 */
#region using
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using VallaDor.Shaders;
using VallaDor.Materials;
using VallaDor.Gizmos;
// vallaDor
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.UI;
using VallaDor.Audio;
#endregion

namespace VallaDor
{
	public class Engine
	{
		#region Fields...
        /// <summary>
        /// The only engine object. It is set by Init and cleared by Shutdown, so it is null before
        /// Init and after Shutdown.
        /// </summary>
        static Engine				m_Instance = null;

		private	static	CultureInfo	m_CultureInfo = null;
		/// <summary>
		/// Holds the last id handed out by GenerateActorId. It starts at 0, so the first id is 1,
		/// the second 2, and so on.
		/// </summary>
		private	static	int			m_LastActorId = 0;

		private GraphicsDevice		m_Device = null;
        private AudioManager		m_AudioMgr = null;
		private EveContentManager	m_ContentMgr = null;
		private ResourceManager		m_ResourceMgr = null;
		private	SpriteFont			m_DebugSpriteFont = null;

        private Matrix				m_WorldMatrix;
        private Matrix				m_ViewMatrix;
        /// <summary>
        /// The ViewMatrix setter keeps this in step with m_ViewMatrix. Writing m_ViewMatrix
        /// directly would leave it stale.
        /// </summary>
        private Matrix				m_InvViewMatrix;
        private Matrix				m_ProjectionMatrix;

        private bool				m_bIsEditor;
		/// <summary>
		/// The device viewport captured at Init. DrawView and DrawAllViews put it back once their
		/// views have rendered.
		/// </summary>
		private Viewport			m_DefaultViewport;
		/// <summary>
		/// Non-null only during DrawViewPickBuffer, DrawView or DrawAllViews. Shader code such as
		/// RenderGBufferUnlitShader reads its Camera, so that code must run inside those calls.
		/// </summary>
		private View				m_RenderView = null;
		private ResourceName		m_CurrentResource = default(ResourceName);
		private	GameInfo			m_GameInfo = null;

		private	List<View>			m_Views = null;
		private	List<Camera>		m_Cameras = null;
		private	List<World>			m_Worlds = null;
		private	List<Gizmo>			m_Gizmos = null;

		private Dictionary<string, SpriteFont>	m_Fonts = new Dictionary<string, SpriteFont>();
	
		private RenderTarget2D		m_DiffuseColorRT = null;
		private RenderTarget2D		m_EmissiveColorRT = null;
		private RenderTarget2D		m_NormalRT = null;
		private RenderTarget2D		m_DepthRT = null;
		private RenderTarget2D		m_LightDiffuseRT = null;
		private RenderTarget2D		m_LightSpecularRT = null;

		private ResolveTexture2D	m_ResolveTarget = null;
		private RenderTarget2D		m_RenderTarget1 = null;
		private RenderTarget2D		m_RenderTarget2 = null;

		/// <summary>
		/// Scale that Tick and UpdateCameras apply to frame time: 1 is real time and 0.5 is half
		/// speed. The setter caches its reciprocal next, and setting 0 makes the reciprocal
		/// positive infinity rather than throwing.
		/// </summary>
		private float				m_fTimeDilatation = 1.0f;
		private float				m_fInvTimeDilatation = 1.0f;
		private float				m_fGravityFactor = 1.0f;

		private List<string>		m_HiddenActors = new List<string>();
		#endregion

		#region Properties...
        public static Engine		Instance { get { return m_Instance; } }
        public static CultureInfo	CultureInfo
        {
            get
            {
                // Built once, on the first read. Cloning gives a writable copy of the current
                // culture, so the separators change without touching the thread's own culture.
                // With '.' as decimal and ',' as group separator, 1234.5 formats as "1,234.5" with
                // the N format on any machine.
                if (m_CultureInfo == null)
                {
                    m_CultureInfo = System.Globalization.CultureInfo.CurrentCulture.Clone() as
                        System.Globalization.CultureInfo;
					m_CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
					m_CultureInfo.NumberFormat.NumberGroupSeparator = ",";
                }

                return m_CultureInfo;
            }
        }

		public bool				IsEditor { get { return m_bIsEditor; } }
		public GraphicsDevice	Device { get { return m_Device; } }
        public AudioManager		AudioMgr { get { return m_AudioMgr; } }
		/// <summary>
		/// Both values are read from the back buffer, so they give the device's presentation size,
		/// not any view's size.
		/// </summary>
		public int				ResolutionWidth { get { return m_Device.PresentationParameters.BackBufferWidth; } }
		public int				ResolutionHeight { get { return m_Device.PresentationParameters.BackBufferHeight; } }
		public ResourceManager	ResourceMgr { get { return m_ResourceMgr; } }
		public SpriteFont		DebugFont { get { return m_DebugSpriteFont; } }

        public Matrix			WorldMatrix { get { return m_WorldMatrix; } set { m_WorldMatrix = value; } }
        public Matrix			ViewMatrix
		{
            get { return m_ViewMatrix; }
            // The inverse is recomputed on every set, so InverseViewMatrix is never older than
            // ViewMatrix.
            set { m_ViewMatrix = value; m_InvViewMatrix = Matrix.Invert(m_ViewMatrix); }
        }
        public Matrix			InverseViewMatrix { get { return m_InvViewMatrix; } }
        public Matrix			ProjectionMatrix { get { return m_ProjectionMatrix; } set { m_ProjectionMatrix = value; } }

        /// <summary>
        /// Multiplied in XNA's row-vector order: world first, then view, then projection.
        /// </summary>
        public Matrix			WorldViewProjectionMatrix { get { return WorldMatrix * ViewMatrix * ProjectionMatrix; } }
        public Matrix			ViewProjectionMatrix { get { return ViewMatrix * ProjectionMatrix; } }

		public View				RenderView { get { return m_RenderView; } }
		public ResourceName		CurrentResource { get { return m_CurrentResource; } set { m_CurrentResource = value; } }
		public List<View>		Views { get { return m_Views; } }
		public GameInfo			GameInfo { get { return m_GameInfo; } }

		public float			TimeDilatation
		{
			get { return m_fTimeDilatation; }
			set { m_fTimeDilatation = value; m_fInvTimeDilatation = 1.0f / m_fTimeDilatation; }
		}

		public float			InvTimeDilatation { get { return m_fInvTimeDilatation; } }

		public float			GravityFactor { get { return m_fGravityFactor; } set { m_fGravityFactor = value; } }
		public List<string>		HiddenActors { get { return m_HiddenActors; } }

		#region Deferred Rendering...
        public RenderTarget2D	EmissiveColorRT { get { return m_EmissiveColorRT; } }
        public RenderTarget2D	DiffuseColorRT { get { return m_DiffuseColorRT; } }
        public RenderTarget2D	NormalRT { get { return m_NormalRT; } }
        public RenderTarget2D	DepthRT { get { return m_DepthRT; } }
        public RenderTarget2D	LightDiffuseRT { get { return m_LightDiffuseRT; } }
        public RenderTarget2D	LightSpecularRT { get { return m_LightSpecularRT; } }
        #endregion

		#region RenderTargets...
        public ResolveTexture2D	ResolveTarget
		{
            get
            { 
				// Created on the first read at full back-buffer size and format, so the device
				// must already be set up.
				if (null == m_ResolveTarget)
				{
                    m_ResolveTarget = new ResolveTexture2D(Instance.Device, 
							ResolutionWidth, 
							ResolutionHeight, 
							1, Instance.Device.PresentationParameters.BackBufferFormat);
				}

				return m_ResolveTarget;
			}
		}

        public RenderTarget2D	RenderTarget1
		{
            get
            {
                if (m_RenderTarget1 == null)
                {
                    // HalfRes RenderTarget
                    int halfWidth = ResolutionWidth / 2;
                    int halfHeight = ResolutionHeight / 2;

                    m_RenderTarget1 = new RenderTarget2D(Instance.Device, halfWidth, halfHeight,
                        1, Instance.Device.PresentationParameters.BackBufferFormat);
                }
                return m_RenderTarget1;
            }
        }        

        public RenderTarget2D	RenderTarget2
		{
            get
            {
                if (m_RenderTarget2 == null)
                {
                    // HalfRes RenderTargets
                    int halfWidth = ResolutionWidth / 2;
                    int halfHeight = ResolutionHeight / 2;

                    m_RenderTarget2 = new RenderTarget2D(Instance.Device, halfWidth, halfHeight,
                        1, Instance.Device.PresentationParameters.BackBufferFormat);
                }
                return m_RenderTarget2;
            }
        }
		#endregion
		#endregion

        #region Init/Destroy..
        public static bool	Init(GraphicsDevice device, IServiceProvider serviceProvider, bool bIsEditor, Type GameInfoClass)
        {
			// The order below matters. The content manager must exist before LoadAsset loads the
			// debug font, the device before the resolution is logged and the targets are sized,
			// and GameInfo before the audio manager, whose type it supplies.
			m_Instance = new Engine();

			m_Instance.m_bIsEditor = bIsEditor;

			// GraphicsDevice setup..
            m_Instance.m_Device = device;
            // Content manager setup..
            m_Instance.m_ContentMgr = new EveContentManager(serviceProvider);
			m_Instance.m_ContentMgr.RootDirectory = Directories.ContentDirectory;

			// Create engine resource manager
            m_Instance.m_ResourceMgr = new ResourceManager();

            // Captured here so that the Draw methods can restore it after a view changes the
            // device viewport.
            m_Instance.m_DefaultViewport = m_Instance.m_Device.Viewport;

			Log.LogInfo("vallaDor 1.0 Init");
            Log.LogInfo("Init: Display Mode " + m_Instance.ResolutionWidth + "x" + m_Instance.ResolutionHeight + " " +
                        m_Instance.m_Device.PresentationParameters.FullScreenRefreshRateInHz + "Hz");
            Log.LogInfo("Init: App Base Directory -> " + Directories.AppBaseDirectory);
            Log.LogInfo("Init: Game Content Directory -> " + m_Instance.m_ContentMgr.RootDirectory);

			// On failure, LoadAsset logs and returns null, so a missing "Arial" asset leaves
			// DebugFont null. GetFontByName would then hand out null as its fallback.
			m_Instance.m_DebugSpriteFont = m_Instance.LoadAsset<SpriteFont>("Arial");
			m_Instance.m_Views = new List<View>();
			m_Instance.m_Cameras = new List<Camera>();
			m_Instance.m_Worlds = new List<World>();
			m_Instance.m_Gizmos = new List<Gizmo>();

			m_Instance.CreateDeferredRenderTargets();

			// GameInfoClass needs a parameterless constructor and must derive from GameInfo.
			// Otherwise Activator or the cast throws before the null check is reached.
			m_Instance.m_GameInfo = (GameInfo) Activator.CreateInstance(GameInfoClass);

            if (m_Instance.m_GameInfo == null)
                throw new ArgumentNullException("GameInfo");

			// The audio manager type is read from the game info and created the same way, so the
			// game info must be set first.
			m_Instance.m_AudioMgr = (AudioManager) Activator.CreateInstance(m_Instance.m_GameInfo.AudioManagerClass);

			// Every path that does not throw returns true, so failures reach the caller as
			// exceptions.
			return true;
        }

        public static void Shutdown()
        {
            if (m_Instance != null)
            {
    			m_Instance.DestroyDeferredRenderTargets();

                if (m_Instance.m_ResourceMgr != null)
                {
                    m_Instance.m_ResourceMgr.Dispose();
                    m_Instance.m_ResourceMgr = null;
                }

				// These lists are only checked, not emptied. Anything never passed to its Destroy
				// method is logged as an error and is not disposed here.
				if (m_Instance.m_Gizmos.Count > 0)
				{
					Log.LogError("Unreleased gizmos -> " + m_Instance.m_Gizmos.Count);
				}

				if (m_Instance.m_Worlds.Count > 0)
				{
					Log.LogError("Unreleased worlds -> " + m_Instance.m_Worlds.Count);
				}

				if (m_Instance.m_Cameras.Count > 0)
				{
					Log.LogError("Unreleased cameras -> " + m_Instance.m_Cameras.Count);
				}

				if (m_Instance.m_Views.Count > 0)
				{
					Log.LogError("Unreleased views -> " + m_Instance.m_Views.Count);
				}

                m_Instance.m_DebugSpriteFont = null;
                // Unload releases the assets this manager loaded, including the debug font that
                // was cleared just above.
                m_Instance.m_ContentMgr.Unload();
                m_Instance.m_ContentMgr.Dispose();
                m_Instance.m_ContentMgr = null;

				// From here on Instance is null, so Init must run again before the engine is used.
				m_Instance = null;

				Log.LogInfo("vallaDor Shutdown");
            }
        }
        #endregion

        #region Utility..
		/// <summary>
		/// The increment is atomic and its result is returned directly, so each call gets its own
		/// id.
		/// </summary>
		public static int GenerateActorId()
		{
			return Interlocked.Increment(ref m_LastActorId);
		}
		#endregion

		#region Asset Management..
        /// <summary>
        /// Any exception from loading is logged and swallowed. Callers get default(T), which is
        /// null for reference types such as SpriteFont, and must check for it.
        /// </summary>
        public T	LoadAsset<T>(string assetName)
        {
            try
			{
				T asset = m_ContentMgr.Load<T>(assetName);
				Log.LogInfo("Loaded asset -> " + assetName + " (" + asset.ToString() + ")");

                return asset;
            }
            catch (Exception ex)
            {
				Log.LogError("Asset loading failed -> " + assetName + " - " + ex.Message);
			}

			return default(T);
        }
		#endregion

		#region Engine Functions...
        public void Tick(TimeSpan DeltaTime)
		{
			// The time is dilated first, so every consumer below sees scaled time: with a
			// dilatation of 0.5, a 16 ms frame becomes 8 ms.
			DeltaTime = TimeSpan.FromSeconds(DeltaTime.TotalSeconds * m_fTimeDilatation);

            // Materials and views receive float seconds, while worlds receive the scaled TimeSpan.
            m_ResourceMgr.UpdateMaterials((float) DeltaTime.TotalSeconds);

			foreach (View view in m_Views)
				view.Tick((float) DeltaTime.TotalSeconds);

			// Each camera's RestoreOriginalValues runs after the views tick and before the worlds
			// tick. Cameras advance separately, in UpdateCameras.
			foreach (Camera camera in m_Cameras)
				camera.RestoreOriginalValues();

			foreach (World world in m_Worlds)
				world.Tick(DeltaTime);
        }

        /// <summary>
        /// UI scenes receive the raw, undilated delta, unlike Tick and UpdateCameras.
        /// </summary>
        public void TickUIScenes(TimeSpan DeltaTime)
		{
			foreach (View view in m_Views)
				view.UpdateUIScenes((float) DeltaTime.TotalSeconds);
        }

        public void UpdateCameras(float fDeltaSeconds)
		{
            // Applies the same dilatation as Tick, so cameras move at the same scaled rate as the
            // worlds.
            fDeltaSeconds *= m_fTimeDilatation;

			foreach (Camera camera in m_Cameras)
				camera.Update(fDeltaSeconds);
        }
        #endregion

        #region Rendering...
        protected void CreateDeferredRenderTargets()
        {
            // Each target is created only if it is null, so a repeat call keeps existing targets.
            // All are full back-buffer size; depth uses a single 32-bit float channel, and the
            // others use 32-bit colour.
            if (m_EmissiveColorRT == null)
            {
                m_EmissiveColorRT = new RenderTarget2D(Instance.Device,
                        ResolutionWidth,
                        ResolutionHeight,
                        1, SurfaceFormat.Color);
            }
            if (m_DiffuseColorRT == null)
            {
                m_DiffuseColorRT = new RenderTarget2D(Instance.Device,
                        ResolutionWidth,
                        ResolutionHeight,
                        1, SurfaceFormat.Color);
            }
            if (m_NormalRT == null)
            {
                m_NormalRT = new RenderTarget2D(Instance.Device,
                        ResolutionWidth,
                        ResolutionHeight,
                        1, SurfaceFormat.Color);
            }
            if (m_DepthRT == null)
            {
                m_DepthRT = new RenderTarget2D(Instance.Device,
                        ResolutionWidth,
                        ResolutionHeight,
                        1, SurfaceFormat.Single);
            }
            if (m_LightDiffuseRT == null)
            {
                m_LightDiffuseRT = new RenderTarget2D(Instance.Device,
                        ResolutionWidth,
                        ResolutionHeight,
                        1, SurfaceFormat.Color);
            }
            if (m_LightSpecularRT == null)
            {
                m_LightSpecularRT = new RenderTarget2D(Instance.Device,
                        ResolutionWidth,
                        ResolutionHeight,
                        1, SurfaceFormat.Color);
            }
        }

		/// <summary>
		/// Disposes each target and sets it to null, so CreateDeferredRenderTargets can rebuild
		/// them and a second call does nothing.
		/// </summary>
		protected void DestroyDeferredRenderTargets()
		{
			if (m_DiffuseColorRT != null)
			{
				m_DiffuseColorRT.Dispose();
				m_DiffuseColorRT = null;
			}

			if (m_EmissiveColorRT != null)
			{
				m_EmissiveColorRT.Dispose();
				m_EmissiveColorRT = null;
			}

			if (m_NormalRT != null)
			{
				m_NormalRT.Dispose();
				m_NormalRT = null;
			}

			if (m_DepthRT != null)
			{
				m_DepthRT.Dispose();
				m_DepthRT = null;
			}

			if (m_LightDiffuseRT != null)
			{
				m_LightDiffuseRT.Dispose();
				m_LightDiffuseRT = null;
			}

			if (m_LightSpecularRT != null)
			{
				m_LightSpecularRT.Dispose();
				m_LightSpecularRT = null;
			}
		}
		#endregion

		#region Camera
		public Camera CreateCamera(Camera.EProjection projection, float fAspect, float fFOV, float fDistToTarget, float fNearClip, float fFarClip)
		{
			Camera camera = new Camera(projection, fAspect, fFOV, fDistToTarget, fNearClip, fFarClip);
			// Registering the camera lets Tick and UpdateCameras reach it, so it must go back
			// through DestroyCamera. The far clip passed in is then replaced by 524288 times the
			// square root of 3, about 908,000, and twice that in the editor.
			m_Cameras.Add(camera);

			// Make visibility huge for editor video mode
			camera.FarClipPlane = (IsEditor ? 2.0f : 1.0f) * 524288.0f * (float)System.Math.Sqrt(3);

			return camera;
		}

		public void DestroyCamera(Camera camera)
		{
			// Removes the camera from the list, then disposes it. A camera that is not in the list
			// is still disposed.
			m_Cameras.Remove(camera);
			camera.Dispose();
		}
		#endregion
		#region World
		public World CreateWorld()
		{
			World world = new World();
			m_Worlds.Add(world);

			return world;
		}

		public void DestroyWorld(World world)
		{
			// Removing the world first stops Tick from reaching it after it has been disposed.
			m_Worlds.Remove(world);
			world.Dispose();
		}
		#endregion
		#region View
		public View CreateView(int x, int y, int width, int height, Color clrColor)
		{
			View view = new View(x, y, width, height, clrColor);
			m_Views.Add(view);

			return view;
		}

		public void DestroyView(View view)
		{
			m_Views.Remove(view);
			view.Dispose();
		}

		public void DrawViewPickBuffer(View view)
		{
			// RenderView is set only while the pick buffer renders. Unlike DrawView, this method
			// does not restore the viewport.
			m_RenderView = view;

			view.RenderPickBuffer();

			m_RenderView = null;
		}

		public void DrawView(View view, Dictionary<int, Actor> selection)
		{
			m_RenderView = view;

			// The selection is passed through unchanged to the view's deferred render.
			// DrawAllViews passes null instead.
			view.RenderDeferred(selection);

			m_RenderView = null;
			m_Device.Viewport = m_DefaultViewport;
		}

		public void DrawAllViews()
		{
			// Every view renders with no selection, and RenderView follows the loop. RenderView is
			// cleared and the viewport restored once, after the last view.
			foreach (View view in m_Views)
			{
				m_RenderView = view;

				view.RenderDeferred(null);
			}

			m_RenderView = null;
			m_Device.Viewport = m_DefaultViewport;
		}
		#endregion
		#region Gizmo
		/// <summary>
		/// Each create method registers the new gizmo, so it must go back through DestroyGizmo, or
		/// Shutdown logs it as unreleased.
		/// </summary>
		public GridGizmo CreateGridGizmo()
		{
			GridGizmo gizmo = new GridGizmo();
			m_Gizmos.Add(gizmo);

			return gizmo;
		}

		public MoveGizmo CreateMoveGizmo()
		{
			MoveGizmo gizmo = new MoveGizmo();
			m_Gizmos.Add(gizmo);

			return gizmo;
		}

		public RotateGizmo CreateRotateGizmo()
		{
			RotateGizmo gizmo = new RotateGizmo();
			m_Gizmos.Add(gizmo);

			return gizmo;
		}

		public void DestroyGizmo(Gizmo gizmo)
		{
			m_Gizmos.Remove(gizmo);
			gizmo.Dispose();
		}
		#endregion

		public delegate void RenderDelegate();

		public void RegisterFont(string fontName, SpriteFont font)
		{
			// Registering an existing name replaces the earlier font.
			m_Fonts[fontName] = font;
		}

		public SpriteFont GetFontByName(string fontName)
		{
			SpriteFont font = null;
			// An unknown name falls back to the debug font. For example, asking for an
			// unregistered name yields DebugFont, while a null name makes the dictionary throw.
			if (!m_Fonts.TryGetValue(fontName, out font))
			{
				font = m_DebugSpriteFont;
			}
			return font;
		}

		public void SetGammaCorrection(bool bCalibrate, float fGamma)
		{
			// Get the ramp and setup the gamma parameter in it -
			// starting from a standard linear ramp:
			GammaRamp gammaRamp = m_Device.GetGammaRamp();

			// The device's current ramp serves only as a container. All three channels are
			// overwritten with the same freshly built table.
			short[] red		= new short[256];
			short[] green	= new short[256];
			short[] blue	= new short[256];

			for (int i = 255; i >= 0; --i)
			{
				// Each entry is i times (fGamma + 1), capped at 255 and shifted into the high
				// byte. With fGamma 0 the ramp is linear. With fGamma 1, i = 50 gives 100 << 8 =
				// 25600, and every i from 128 up hits the cap.
				red[i] = green[i] = blue[i] = (short)((int)System.Math.Min(255.0f, i * (fGamma + 1.0f)) << 8);
			}

			gammaRamp.SetRed(red);
			gammaRamp.SetGreen(green);
			gammaRamp.SetBlue(blue);

			// Set the custom values and optionally calibrate for
			// colour management of the output device:
			m_Device.SetGammaRamp(bCalibrate, gammaRamp);
		}
	}

    /// <summary>
    /// Turns strings into EName values without throwing.
    /// </summary>
    public class NameUtils
    {
        public static EName BuildName(string str)
        {
            try
            {
                // The parse ignores case. Any failure, such as null, empty or an unknown name,
                // falls to EName.NAME_NONE. Numeric strings parse too, even to values the enum
                // does not define.
                object ret = Enum.Parse(typeof(EName), str, true);
                if (ret != null)
                {
                    return (EName)ret;
                }
            }
            catch 
            {
            }

            return EName.NAME_NONE;
        }
    }
}
