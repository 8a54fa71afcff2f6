/*
 * Runs the game on XNA: the constructor sets up graphics and gamer services, Initialize starts the
 * engine, and LoadContent builds the one view, camera and world that the rest of the class uses.
 * Each Update either advances the whole engine or, while paused, only UI scenes and audio. It also
 * turns a fresh Start press into a call to the in-game menu hook. A map change requested through
 * the world runs over two Updates: StartLoading first, then the world swap and EndLoading. Dispose
 * tears the objects down in reverse order and shuts the engine down last; subclasses supply the
 * menu and loading hooks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using VallaDor.Game;
using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace VallaDor.Game
{
    /// <summary>
    /// This is where it all starts
    /// </summary>
    public class BaseGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Refernece to the actual game instance.
        /// </summary>
        protected static BaseGame m_Instance = null;
        /// <summary>
        /// Static access to the game object; m_Instance is set at the end of the constructor, so it
        /// stays null until one BaseGame has been built.
        /// </summary>
        public static BaseGame Instance { get { return m_Instance; } }
        protected GraphicsDeviceManager m_Graphics = null;

        /// <summary>
        /// Main world where all objects live.
        /// </summary>
        protected World m_World = null;
        public World World { get { return m_World; } }
        protected View m_View = null;

        /// <summary>
        /// Paused game mode
        /// </summary>
        protected static bool m_bGamePaused = false;
        /// <summary>
        /// The game counts as paused when paused by request or when the window is inactive. If no
        /// instance exists yet, the window is taken as active: with m_bGamePaused false and
        /// IsActive false, this returns true.
        /// </summary>
        public static bool GamePaused
        {
            get
            {
                bool bIsActive = true;
                if (m_Instance != null)
                    bIsActive = m_Instance.IsActive;

                return (m_bGamePaused || !bIsActive);
            }
            set
            {
                // The game audio category is faded only when the value actually changes: to 0 on
                // pause and to 1 on resume. PauseGame and UnPauseGame write the field directly, so
                // they do no fade.
                if (value != m_bGamePaused)
                {
                    m_bGamePaused = value;
                    if (m_bGamePaused)
                        VallaDor.Engine.Instance.AudioMgr.FadeGameCategory(0, false);
                    else
                        VallaDor.Engine.Instance.AudioMgr.FadeGameCategory(1, false);
                }
            }
        }

        /// <summary>
        /// Start button state from the previous Update, kept so that only the frame a press begins
        /// counts.
        /// </summary>
        protected bool m_bPausePressed = false;

        /// <summary>
        /// When true, StartLoading should be called before the pending map is opened
        /// </summary>
        protected bool m_bStartLoadingNotifyPending = true;

        protected static GamerServicesComponent m_GameServicesComponent = null;

        /// <summary>
        /// Static handle to the gamer services component that the constructor creates and
        /// registers.
        /// </summary>
        public static GamerServicesComponent GamerServicesComponent { get { return m_GameServicesComponent; } }

        /// <summary>
        /// Read from Guide each time it is accessed.
        /// </summary>
        public static bool IsTrialMode { get { return Guide.IsTrialMode; } }


        /// <summary>
        /// Default constructor
        /// </summary>
        public BaseGame()
        {
            m_Graphics = new GraphicsDeviceManager(this);

            m_Graphics.IsFullScreen = true;
            // Fullscreen at 1280x720 with vsync off and the fixed time step disabled, so Update
            // receives variable elapsed times that are passed straight to the engine.
            m_Graphics.PreferredBackBufferWidth = 1280;
            m_Graphics.PreferredBackBufferHeight = 720;

            m_Graphics.SynchronizeWithVerticalRetrace = false;

            // Shader model 3.0 is required for both vertex and pixel shaders.
            m_Graphics.MinimumVertexShaderProfile = ShaderProfile.VS_3_0;
            m_Graphics.MinimumPixelShaderProfile = ShaderProfile.PS_3_0;

            IsFixedTimeStep = false;

            m_GameServicesComponent = new GamerServicesComponent(this);
            // In order for Xbox functionality to work, it must be added. The logiof when it is enabled/disabled
            // still has to be handled in main BaseGame
            Components.Add(m_GameServicesComponent);

            // Assigned last, so Instance only exposes a fully constructed game.
            m_Instance = this;
        }

        /// <summary>
        /// Called once after constructor.
        /// </summary>
        protected void Initialize(System.Type GameInfoClass)
        {
            // Engine.Init must come before base.Initialize, because XNA's Initialize calls
            // LoadContent, and LoadContent uses Engine.Instance to create the view, camera and
            // world.
            Engine.Init(m_Graphics.GraphicsDevice, Services, false, GameInfoClass);

            base.Initialize();
            // Gamma correction is set once the engine and content are up.
            Engine.Instance.SetGammaCorrection(true, 0.2f);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The world is detached from the view and destroyed before the camera and the
                // view. Engine.Shutdown runs last, because each destroy call above still goes
                // through Engine.Instance.
                m_View.World = null;

                if (m_World != null)
                {
                    Engine.Instance.DestroyWorld(m_World);
                    m_World = null;
                }

                Engine.Instance.DestroyCamera(m_View.Camera);
                m_View.Camera = null;

                Engine.Instance.DestroyView(m_View);
                m_View = null;

                Engine.Shutdown();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called once after Initialize after the GraphicsDevice is available for use.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // The view covers the engine's full resolution; the camera's aspect ratio is taken
            // from it, with a 45 degree field of view and clip distances 1 to 5000.
            m_View = Engine.Instance.CreateView(0, 0, VallaDor.Engine.Instance.ResolutionWidth, VallaDor.Engine.Instance.ResolutionHeight, Color.Black);

            m_View.Camera = Engine.Instance.CreateCamera(Camera.EProjection.Perspective, ((float)m_View.Width / (float)m_View.Height),
                MathHelper.ToRadians(45.0f), 0.0f, 1f, 5000.0f);

            m_World = VallaDor.Engine.Instance.CreateWorld();
            m_View.World = m_World;
        }

        protected override void UnloadContent()
        {
            // Does nothing
        }


        /// <summary>
        /// Allows the game to run logic.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // While paused, the world is not ticked, but UI scenes and audio keep advancing so
            // menus stay responsive.
            if (!BaseGame.GamePaused)
                VallaDor.Engine.Instance.Tick(gameTime.ElapsedGameTime);
            else
            {
                VallaDor.Engine.Instance.TickUIScenes(gameTime.ElapsedGameTime);
                VallaDor.Engine.Instance.AudioMgr.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }

            // A non-null RequestOpenMap means a map change is pending; cameras and input are only
            // handled when none is.
            if (m_World.RequestOpenMap == null)
            {
                if (!BaseGame.GamePaused)
                {
                    if (m_World != null)
                        m_World.UpdateCameras((float)gameTime.ElapsedGameTime.TotalSeconds);
                    Engine.Instance.UpdateCameras((float)gameTime.ElapsedGameTime.TotalSeconds);

                    GamePadState GamepadState = GamePad.GetState(VallaDor.Engine.Instance.GameInfo.ControllingPlayer);
                    // Edge detection on Start: if the button was already down last frame, only its
                    // state is recorded. Holding Start for three frames opens the menu once, on
                    // the first frame.
                    if (m_bPausePressed)
                    {
                        m_bPausePressed = GamepadState.IsButtonDown(Buttons.Start);
                        return;
                    }
                    m_bPausePressed = GamepadState.IsButtonDown(Buttons.Start);
                    if (m_bPausePressed)
                    {
                        OpenInGameMenu();
                        return;
                    }
                }
            }
            else
            {
                // The first Update of a request only calls StartLoading. The next one does the
                // blocking load, so a frame can be drawn in between, for example a loading screen.
                if (m_bStartLoadingNotifyPending)
                {
                    StartLoading();
                    m_bStartLoadingNotifyPending = false;
                }
                else
                {
                    ProcessOpenMapRequest();
                    EndLoading();
                    m_bStartLoadingNotifyPending = true;
                }
            }
        }

        /// <summary>
        /// Called after Update when it is time to draw a frame.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }


        /// <summary>
        /// Loads the map into the current world, then creates the player controller and, if
        /// GameInfo names a pawn class, a pawn with the configured skeletal mesh.
        /// </summary>
        public void OpenMap(string mapname)
        {
            m_World.OpenMap(mapname);

            // Spawn player pawn
            Pawn PlayerPawn = null;
            if (Engine.Instance.GameInfo.PlayerPawnClass != null)
            {
                ResourceName PlayerPawnMesh = Engine.Instance.GameInfo.PlayerPawnMesh;
                PlayerPawn = (Pawn)System.Activator.CreateInstance(Engine.Instance.GameInfo.PlayerPawnClass);
                if (PlayerPawn == null)
                    throw new System.ArgumentNullException("PlayerPawn");
                PlayerPawn.Mesh.SkeletalMesh = Engine.Instance.GameInfo.PlayerPawnMesh;
                PlayerPawn.Location = new Vector3(0, 0, 0);
                PlayerPawn.Rotation = new Quaternion(0, 0, 0, 1);
                // A pawn whose mesh failed to load is disposed and dropped; the controller is
                // still spawned without one.
                if (PlayerPawn.Mesh.Mesh == null)
                {
                    Log.LogWarning("Error loading mesh for player plawn: " + Engine.Instance.GameInfo.PlayerPawnMesh.FullName);
                    PlayerPawn.Dispose();
                    PlayerPawn = null;
                }
            }

            // Spawn player controller
            PlayerController Controller = (PlayerController)System.Activator.CreateInstance(Engine.Instance.GameInfo.PlayerControllerClass);
            if (Controller == null)
                throw new System.ArgumentNullException("PlayerController");
            // Find player's playerstart and spawn player pawn and controller there
            foreach (Actor actor in m_View.World.Actors.Values)
            {
                // Only the first PlayerStart found in the actor collection is used. With none, the
                // pawn stays at the origin and the controller keeps its default placement.
                if (actor is PlayerStart)
                {
                    // Controller
                    Controller.Location = actor.Location;
                    Controller.Rotation = actor.Rotation;
                    if (PlayerPawn != null)
                    {
                        // Pawn
                        PlayerPawn.Location = actor.Location;
                        PlayerPawn.Rotation = actor.Rotation;
                    }
                    // No more searching
                    break;
                }
            }
            // Posses
            if (PlayerPawn != null)
                Controller.Posses(PlayerPawn);
            // Add actors to world (also sets Level member)
            if (PlayerPawn != null)
                m_World.PersistentLevel.AddActor(PlayerPawn, true);
            // The controller is always added; without a pawn it is then switched to the free
            // camera state.
            m_World.PersistentLevel.AddActor(Controller, true);

            // DEBUG: test flying camera.
            if ((PlayerPawn == null) || (PlayerPawn.Mesh.Mesh == null))
                Controller.GotoState(EName.NAME_FREECAMERA);

        }

        /// <summary>
        /// Reads the requested map name from the old world before replacing it, because the new
        /// world is created fresh.
        /// </summary>
        private void ProcessOpenMapRequest()
        {
            // Request names
            string newworld = m_World.RequestOpenMap;

            World oldworld = m_World;

            // Cleanup
            m_View.World = null;   
            m_World = null;

            // New World
            m_World = Engine.Instance.CreateWorld();
            m_View.World = m_World;

            OpenMap(newworld);

			// The old world is destroyed only after the new map is open and the view points at the
			// new world.
			if (oldworld != null)
				Engine.Instance.DestroyWorld(oldworld);
        }


        /// <summary>
        /// Pauses game
        /// </summary>
        public void PauseGame()
        {
            // Sets the field directly, bypassing the GamePaused setter and its audio fade.
            m_bGamePaused = true;
        }

        /// <summary>
        /// Unpauses game
        /// </summary>
        public void UnPauseGame()
        {
            m_bGamePaused = false;
        }

        /// <summary>
        /// Event triggered when start pressed while playing is comming online. Open the ingame/pause menu.
        /// </summary>
        protected virtual void OpenInGameMenu()
        {
        }

        /// <summary>
        /// Event to show a loading screen.
        /// </summary>
        protected virtual void StartLoading()
        {
        }
        /// <summary>
        /// Hook called right after the new map has been opened.
        /// </summary>
        protected virtual void EndLoading()
        {
        }
    }
}
