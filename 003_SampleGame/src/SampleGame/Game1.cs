/*
 * Runs the sample game on top of the engine's BaseGame. It loads shared textures and meshes, opens
 * the MainMenu map, and on each Update checks the player controller, the storage device and game
 * info flags to decide which UI scenes to open. Each menu is created when needed and kept in a
 * field that stays non-null while it is shown. Its SceneClosed handler picks the next map by
 * setting m_World.RequestOpenMap and fading the view. Level completion takes two frames: the first
 * shows a save icon, and the next stores the scores, saves and opens the results menu.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using VallaDor;
using VallaDor.Game;
using VallaDor.Core;
using VallaDor.UI;
using VallaDor.Shaders;
using VallaDor.Models;
using VallaDor.Level;
using VallaDor.Objects;
using VallaDor.Sequences;
using Texture = VallaDor.Core.Texture;
using Level = VallaDor.Level;

namespace SampleGame
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : BaseGame
    {
        /// <summary>
        /// Created once in LoadContent and never replaced; menus and loading close and reopen this
        /// same instance.
        /// </summary>
        UISceneInGameHUD            m_GameHUD               = null;
        /// <summary>
        /// Each menu field is non-null only while that scene is open. The Open methods use the null
        /// check so a second copy is never stacked, and the close handlers set it back to null.
        /// </summary>
        UISceneInGameMenu           m_InGameMenu            = null;
        UISceneGameOverMenu         m_GameOverMenu          = null;
        UISceneLoading				m_LoadingScreen			= null;
        /// <summary>
        /// Holds the save-icon scene between BeginSave and EndSave; it is null when no icon is
        /// shown.
        /// </summary>
        UIScene                     m_SaveScene             = null;
        LevelCompletedMenu			m_LevelCompletedMenu	= null;
        
        
        /// <summary>
        /// Edge flag for the dying state. It is set on the first dying frame so the game-over menu
        /// opens once, and cleared when the player leaves that state.
        /// </summary>
        bool                        m_bPlayerDead           = false;
        /// <summary>
        /// Seconds left before the HUD is closed after a death; it is set to 1 when the death is
        /// first seen.
        /// </summary>
        float                       m_fCloseHUDDelay        = 0f;

        /// <summary>
        /// True when any loaded level sequence contains a SeqEvent_SkipRequested, so Update polls
        /// the skip buttons only for maps that listen for them.
        /// </summary>
        bool                        m_bCheckSkip            = false;
        /// <summary>
        /// True from BeginSave until EndSave. It tells the next level-completion frame to write the
        /// data, and tells the storage-device handler that a save is in progress.
        /// </summary>
        bool                        m_bBeginSave            = false;


        /// <summary>
        /// Loaded once in LoadPersistentResources and kept for the life of the game.
        /// </summary>
        Texture						m_ButtonATexture		= null;
		Texture						m_ButtonBTexture		= null;
		Texture						m_ButtonXTexture		= null;
		Texture						m_ButtonYTexture		= null;

		Texture						m_RightTriggerTexture	= null;
		Texture						m_SpotTexture			= null;
		Texture						m_SmokeTexture			= null;
		Texture						m_SparkTexture			= null;
		Texture						m_Explo01Texture		= null;
		Texture						m_Explo02Texture		= null;
		Texture						m_RingTexture			= null;
		Texture						m_MessagesTexture		= null;
        Texture                     m_SaveIconTexture       = null;

		Shader						m_ShockWaveShader		= null;
        StaticMesh                  m_LaserMesh             = null;
        StaticMesh                  m_PulseBombMesh         = null;

		
		public Game1()
        {
		}

        protected override void Initialize()
        {
            // Handlers are attached before base.Initialize and removed in Dispose. Delegates built
            // from the same target and method compare equal, so removing a new instance detaches
            // these.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);


            // The progress callback lets the loading screen animate and present while a level
            // loads.
            Level.Level.LevelLoadProgressUpdate += new Level.Level.LevelLoadProgressUpdateEventHandler(OnLevelLoadProgressUpdate);

            base.Initialize(typeof(SampleGameInfo));

            // Audio is set up after base.Initialize from the XACT project, wave bank and sound
            // bank under the application's Content folder.
            Engine.Instance.AudioMgr.Initialize(
                    System.IO.Path.Combine(Directories.AppBaseDirectory, "Content\\Robots.xgs"),
                    System.IO.Path.Combine(Directories.AppBaseDirectory, "Content\\Wave Bank.xwb"),
                    System.IO.Path.Combine(Directories.AppBaseDirectory, "Content\\Sound Bank.xsb"));
            

        }

       
        protected override void Dispose(bool disposing)
        {
            SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);

            base.Dispose(disposing);
        }


        protected override void LoadContent()
        {
            base.LoadContent();

            LoadPersistentResources();

            // The HUD is published to game info before the first map is requested.
            m_GameHUD = new UISceneInGameHUD();
            ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD = m_GameHUD;

            OpenMap("MainMenu");
        }

        
		private void LoadPersistentResources()
        {
			m_ButtonATexture		= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.xboxControllerButtonA"     ));
			m_ButtonBTexture		= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.xboxControllerButtonB"     ));
			m_ButtonXTexture		= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.xboxControllerButtonX"     ));
			m_ButtonYTexture		= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.xboxControllerButtonY"     ));

			m_RightTriggerTexture	= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.xboxControllerRightTrigger"));
			m_SpotTexture			= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.Dot"                      ));
			m_SmokeTexture			= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.smoke_2x2"                ));
			m_SparkTexture			= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.spark"                    ));
			m_Explo01Texture		= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.exp01"                    ));
			m_Explo02Texture		= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.exp02"                    ));
			m_RingTexture			= Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.ring"                     ));
            m_MessagesTexture       = Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.Messages"                 ));
            m_SaveIconTexture       = Engine.Instance.ResourceMgr.LoadTexture  (new ResourceName("SampleGame.SaveIcon"                 ));
            // The shock wave shader comes from the resource manager's property rather than a load
            // by name.
            m_ShockWaveShader       = Engine.Instance.ResourceMgr.ShockWaveShader;
            m_LaserMesh             = Engine.Instance.ResourceMgr.LoadStaticMesh(new ResourceName("GlobalEffects.Laser"                ));
            m_PulseBombMesh         = Engine.Instance.ResourceMgr.LoadStaticMesh(new ResourceName("Platforms.Special.PulseBomb"        ));
		}




        protected override void Update(GameTime gameTime)
        {
			// Delta time in seconds, for example about 0.0167 at 60 frames per second.
			float				fDeltaTime	= (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateMouse(fDeltaTime);


            SampleGameInfo      gameInfo    = (SampleGameInfo)Engine.Instance.GameInfo;

            // Does work only when EndLoading found a skip event in the loaded sequences.
            CheckSkipRequested();

            SamplePlayerController  playerController = (SamplePlayerController)m_View.World.GetPlayer(0);
            if(playerController != null)
            {
				if(playerController.IsInState(EName.NAME_DYING))
				{
                    // Only the first dying frame opens the game-over menu and starts the HUD
                    // timer; later dying frames just count down.
                    if(m_bPlayerDead == false)
                    {
                        m_bPlayerDead       = true;
                        m_fCloseHUDDelay    = 1f;

                        OpenGameOverMenu();
                    }

                    // With the 1 second delay at 60 frames per second, the HUD closes about 60
                    // frames after the death is first seen.
                    if(m_fCloseHUDDelay > 0f)
                    {
                        m_fCloseHUDDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if(m_fCloseHUDDelay <= 0f)
                        {
                            m_View.CloseUIScene(m_GameHUD);
                        }
                    }
				}
                else
                {
                    // Leaving the dying state rearms the flag, so a later death opens the menu
                    // again.
                    m_bPlayerDead = false;
                }   
            }
            
            // Presence is updated every frame, after m_bPlayerDead reflects this frame's state.
            UpdateRichPresence();

            // A lost storage device blocks this Update until the player answers the Guide message
            // box.
            if(GameStaticData.StorageDeviceDisconnected() == true)
            {
                GameStaticData.ClearXnaUserDevice();

                // BeginShowMessageBox cannot run while the Guide is visible. This loop pumps gamer
                // services and presents a black frame every 10 ms until the Guide closes.
                while (Guide.IsVisible)
                {
                    Thread.Sleep(10);
                    GamerServicesComponent.Update(new GameTime());
                    Engine.Instance.Device.Clear(Color.Black);
                    Engine.Instance.Device.Present();
                }

                List<string>   options = new List<String>();

                options.Add("Choose Storage Device");
                options.Add("Disable Autosave");

                String message = "The active storage device has been disconnected.";
                message += " Please connect the storage device and select the Choose Storage Device option.";
                message += "\n\n";
                message += "Note that if there is only one Storage Device available then that device will be automatically selected.";

                // Focus starts on option 0. No callback is passed, so the result is polled below.
                IAsyncResult result =
                    Guide.BeginShowMessageBox(
                    "Storage Device Disconnected", 
                    message,
                    options,
                    0,
                    MessageBoxIcon.None,
                    null,
                    this);

                // Same pump loop as above, keeping frames presented while waiting for the answer.
                while (!result.IsCompleted)
                {
                    Thread.Sleep(10);
                    GamerServicesComponent.Update(new GameTime());
                    Engine.Instance.Device.Clear(Color.Black);
                    Engine.Instance.Device.Present();
                }

                // The result is the index of the chosen option (0 is Choose Storage Device), or
                // null when the box is dismissed.
                int? choice = Guide.EndShowMessageBox(result);

                // Any other answer, including null, goes to the else branch and turns autosave
                // off.
                if ((choice != null) && (choice == 0))
                {
                    // Waits until any Guide UI following the choice has closed before the device
                    // is checked.
                    while (Guide.IsVisible)
                    {
                        Thread.Sleep(10);
                        GamerServicesComponent.Update(new GameTime());
                        Engine.Instance.Device.Clear(Color.Black);
                        Engine.Instance.Device.Present();
                    }

                    StorageDevice device = GameStaticData.XnaUserDevice;
                    // The save is repeated only if the device is back and a level-completion save
                    // is in progress.
                    if ((device != null) && device.IsConnected && m_bBeginSave)
                    {
                        GameData.Save();
                    }
                }
                else
                {
                    // With autosave off, later BeginSave calls show no save icon.
                    GameData.Instance.AutosaveEnabled = false;
                }
            }


            // The first frame with this flag set only calls BeginSave. The flag stays set, so the
            // next frame scores and saves, and normally a frame with the icon is drawn before
            // GameData.Save runs.
            if(gameInfo.OpenLevelCompletedMenu)
            {
                if(m_bBeginSave == false)
                {
                    BeginSave();
                }
                else
                {
                    int levelIndex = gameInfo.GetLevelIndex(m_World.CurrentMap);
                    int timeBonus = gameInfo.GetLevelTimeBonus(levelIndex, gameInfo.CurrentTime);
                    // The tier from GetLevelTimeBonus picks the bonus: 0 adds TimeBonusA, 1 adds
                    // TimeBonusB, 2 adds TimeBonusC, and any other value adds nothing. For
                    // example, tier 1 with CurrentScore 1000 and TimeBonusB 200 gives 1200.
                    if(timeBonus == 0)
                    {
                        gameInfo.CurrentScore += gameInfo.TimeBonusA;
                    }
                    else if(timeBonus == 1)
                    {
                        gameInfo.CurrentScore += gameInfo.TimeBonusB;
                    }
                    else if(timeBonus == 2)
                    {
                        gameInfo.CurrentScore += gameInfo.TimeBonusC;
                    }

                    // Returns whether this score became the level's absolute best; the result is
                    // passed on to the results menu.
                    bool bNewAbsoluteScore = GameData.StoreLevelScore(levelIndex, gameInfo.CurrentScore);

                    GameData.StoreItemList(gameInfo.PickedItems);
                    // The next index is unlocked only while levelIndex is below LevelCount; for
                    // example, finishing index 3 unlocks index 4.
                    int iNextLevelIndex = levelIndex + 1;
                    if (levelIndex < gameInfo.LevelCount)
                    {
                        GameData.UnlockLevel(iNextLevelIndex);
                    }
                    
                    // Written after the score, items and unlock are stored, so one save covers all
                    // three.
                    GameData.Save();

                    EndSave();
                    
                    // Cleared before the menu opens so the next frame does not run this block
                    // again.
                    gameInfo.OpenLevelCompletedMenu = false;
                    OpenLevelCompletedMenu(gameInfo.CurrentScore,
                                            timeBonus,
                                            gameInfo.CurrentTime,
                                            GameData.GetLevelBestScore(levelIndex),
                                            GameData.GetLevelAbsoluteBestScoreValue(levelIndex),
                                            GameData.GetLevelAbsoluteBestScoreName(levelIndex),
                                            bNewAbsoluteScore,
                                            GameData.GetLevelNuts(levelIndex));
                }
            }
            // The base update runs last, after this frame's menus and map requests are set.
            base.Update(gameTime);
		}


		private void UpdateMouse(float fDeltaTime)
        {
		}

        protected override void Draw(GameTime gameTime)
        {
			// All engine views are drawn before the XNA base draw.
			Engine.Instance.DrawAllViews();

            base.Draw(gameTime);
        }


        protected override void OpenInGameMenu()
        {
            // Does nothing while the in-game or game-over menu is already open.
            if((m_InGameMenu == null) && (m_GameOverMenu == null))
            {
                SamplePlayerController playerController = (SamplePlayerController)m_View.World.GetPlayer(0);
                // A null controller does not block the menu; only a controller with input disabled
                // does.
                if((playerController != null) && (playerController.IsInputEnabled() == false))
                {
                    return;
                }

                // Pauses the game, hides the HUD, fades to black and silences the game audio
                // category. OnInGameMenuClosed undoes each of these.
                PauseGame();
                m_View.CloseUIScene(m_GameHUD);

                m_View.FadeOut(Color.Black, 0.5f, 0.25f);

                Engine.Instance.AudioMgr.FadeGameCategory(0f, false);

                m_InGameMenu = new UISceneInGameMenu(m_View.Width, m_View.Height);
                // The close handler chooses the follow-up action from SelectedOption.
                m_InGameMenu.SceneClosed += new UIScene.SceneCloseEventHandler(OnInGameMenuClosed);

                m_View.OpenUIScene(m_InGameMenu);
            }
        }

        private void OnInGameMenuClosed()
        {
            if(m_InGameMenu != null)
            {
                // Continue and Options only fade back in. Restart Level calls OnOpenNewLevel and
                // then reloads the current map, while Restart Checkpoint reloads it without that
                // call. Any other option returns to MainMenu.
                if(m_InGameMenu.SelectedOption == (int)UISceneInGameMenu.UI_GAME_MENU.CONTINUE)
                {
                    m_View.FadeIn(Color.Black, 0.5f, 0.25f);
                }
                else if(m_InGameMenu.SelectedOption == (int)UISceneInGameMenu.UI_GAME_MENU.RESTART_LEVEL)
                {
                    SampleGameInfo Info = (SampleGameInfo)Engine.Instance.GameInfo;
                    Info.OnOpenNewLevel();

                    m_World.RequestOpenMap = m_World.CurrentMap;
                    // Zero durations black the view at once to cover the reload requested just
                    // above.
                    m_View.FadeOut(Color.Black,  0f, 0f);
                }
                else if(m_InGameMenu.SelectedOption == (int)UISceneInGameMenu.UI_GAME_MENU.RESTART_CHECKPOINT)
                {
                    m_World.RequestOpenMap = m_World.CurrentMap;
                    m_View.FadeOut(Color.Black,  0f, 0f);
                }
				else if(m_InGameMenu.SelectedOption == (int)UISceneInGameMenu.UI_GAME_MENU.OPTIONS)
				{
					m_View.FadeIn(Color.Black,  0.5f, 0.25f);
				}
                else
                {
                    m_View.FadeIn(Color.Black, 0.5f, 0.25f);
                    ExitToMainMenu();
                }

                // Whatever was chosen, the menu is released, game audio restored, the HUD reopened
                // and the game unpaused.
                m_InGameMenu = null;

				Engine.Instance.AudioMgr.FadeGameCategory(1f, false);

				m_View.OpenUIScene(m_GameHUD);
                UnPauseGame();
            }
        }


        private void OpenGameOverMenu()
        {
            // Unlike the in-game menu, this neither pauses the game nor closes the HUD; the delay
            // in Update closes the HUD. The fade passes 2.0 where the other menus pass 0.5.
            if(m_GameOverMenu == null)
            {
                m_View.FadeOut(Color.Black, 2.0f, 0.25f);

				m_GameOverMenu = new UISceneGameOverMenu(m_View.Width, m_View.Height);
                m_GameOverMenu.SceneClosed += new UIScene.SceneCloseEventHandler(OnGameOverMenuClosed);

                m_View.OpenUIScene(m_GameOverMenu);
            }
        }

        private void OnGameOverMenuClosed()
        {
            if(m_GameOverMenu != null)
            {
                if(m_GameOverMenu.SelectedOption == (int)UISceneGameOverMenu.UI_GAME_OVER_MENU.EXIT_TO_MAIN_MENU)
                {
                    m_View.FadeIn(Color.Black, 0.5f, 0.25f);
                    ExitToMainMenu();
                }
                else
                {
                    // Any option other than Exit To Main Menu reloads the current map.
                    m_World.RequestOpenMap = m_World.CurrentMap;
                    m_View.FadeOut(Color.Black, 0f, 0f);
                }

                // The HUD is reopened in both cases. There is no UnPauseGame here because opening
                // the game-over menu never paused.
                m_View.OpenUIScene(m_GameHUD);

                m_GameOverMenu = null;
            }            
        }
        
        private void ExitToMainMenu()
        {
            // The map change is only requested and the world performs it later. ShowPressStart is
            // set false here, while the sign-in handlers set it true.
            if(m_World != null)
            {
                m_World.RequestOpenMap = "MainMenu";

                SampleGameInfo info = (SampleGameInfo)Engine.Instance.GameInfo;
                info.ShowPressStart = false;

                info.OnOpenNewLevel();
            }
        }

        private void OpenLevelCompletedMenu(	int currentScore, 
												int timeBonus,
												TimeSpan currentTime, 
												int levelBestScore, 
												int levelAbsoluteBestScoreValue, 
												string levelAbsoluteBestScoreName,
												bool bNewAbsoluteScore,
                                                int levelNuts)
        {
            // The guard stops a second results menu from opening while one is shown.
            if(m_LevelCompletedMenu == null)
            {
                PauseGame();
                m_View.CloseUIScene(m_GameHUD);

                m_View.FadeOut(Color.Black, 0.5f, 0.25f);


                m_LevelCompletedMenu = new LevelCompletedMenu(	m_View.Width, 
																m_View.Height, 
																currentScore, 
																timeBonus,
																currentTime,
																levelBestScore, 
																levelAbsoluteBestScoreValue, 
																levelAbsoluteBestScoreName,
																bNewAbsoluteScore,
                                                                levelNuts);
                m_LevelCompletedMenu.SceneClosed += new UIScene.SceneCloseEventHandler(OnLevelCompletedMenuClosed);

                m_View.OpenUIScene(m_LevelCompletedMenu);
            }
        }

        private void OnLevelCompletedMenuClosed()
        {
            if(m_LevelCompletedMenu != null)
            {
				// Next Level asks game info for the map after the current one. A null name leaves
				// RequestOpenMap unchanged, but the fade still runs.
				if(m_LevelCompletedMenu.SelectedOption == (int)LevelCompletedMenu.VALID_OPTIONS.NEXT_LEVEL)
				{
					SampleGameInfo info = (SampleGameInfo)Engine.Instance.GameInfo;
					info.OnOpenNewLevel();

					if(m_World != null)
					{
						string nextMapName = info.GetNextMapName(m_World.CurrentMap);
						if(nextMapName != null)
						{
							m_World.RequestOpenMap = nextMapName;
						}
					}
					m_View.FadeOut(Color.Black,  0f, 0f);
				}
				else if(m_LevelCompletedMenu.SelectedOption == (int)LevelCompletedMenu.VALID_OPTIONS.RESTART_LEVEL)
				{
					SampleGameInfo Info = (SampleGameInfo)Engine.Instance.GameInfo;
					Info.OnOpenNewLevel();

					if(m_World != null)
					{
						m_World.RequestOpenMap = m_World.CurrentMap;
					}
					m_View.FadeOut(Color.Black,  0f, 0f);
                }
                else
                {
                    m_View.FadeIn(Color.Black, 0.5f, 0.25f);
                    ExitToMainMenu();
                }

                // Cleanup matches the in-game menu: release the menu, reopen the HUD and unpause.
                m_LevelCompletedMenu = null;

                m_View.OpenUIScene(m_GameHUD);

                UnPauseGame();
            }
        }
        
		protected override void StartLoading()
        {
            // Each load stops the ambient sound, fades game audio down and resets gravity and time
            // dilation to 1.
            Engine.Instance.AudioMgr.StopAmbientSound();

            Engine.Instance.AudioMgr.FadeGameCategory(0f, true);

            Engine.Instance.GravityFactor  = 1f; 
            Engine.Instance.TimeDilatation = 1f; 
            
            // The loading screen is built only if none is open, so repeated calls before
            // EndLoading reuse it.
            if(m_LoadingScreen == null)
			{
				Engine.Instance.AudioMgr.StopMusic();

                // A zero-length fade blacks the view at once behind the loading screen.
                m_View.FadeOut(Color.Black, 0f, 0f);

				m_LoadingScreen = new UISceneLoading(m_View.Width, m_View.Height);
				
				m_View.CloseUIScene(m_GameHUD);
				m_View.OpenUIScene(m_LoadingScreen);
			}
        }

        protected override void EndLoading()
        {
            // Cleared first so a map without a skip event turns skip polling off.
            m_bCheckSkip = false;
            if(m_LoadingScreen != null)
			{
                Engine.Instance.AudioMgr.FadeGameCategory(1f, false);

				m_View.CloseUIScene(m_LoadingScreen);
				m_LoadingScreen = null;
                // Music starts only after the loading screen closes and game audio is faded back
                // up.
                PlayLevelMusic();
                
			}

            // Scans every sequence object of every loaded level. The break leaves only the
            // innermost loop, but the flag is already set by then.
            foreach (Level.Level level in m_World.Levels)
            {
                foreach (LevelSequence seq in level.Sequences)
                {
                    foreach (SequenceObject action in seq.SequenceObjects)
                    {
                        if(action is SeqEvent_SkipRequested)
                        {
                            m_bCheckSkip = true;
                            break;
                        }
                    }
                }
            }
        }

        private void PlayLevelMusic()
        {
            SampleGameInfo Info = (SampleGameInfo)Engine.Instance.GameInfo;
            // An index of -1 means the current map is not a listed level, and it gets no track. An
            // empty track name also plays nothing.
            int idx = Info.GetLevelIndex(m_World.CurrentMap);
            if(idx != -1)
            {
                string sTrack = Info.GetLevelMusicTrack(idx);
                if(sTrack.Length > 0)
                {
                    Engine.Instance.AudioMgr.PlayMusic(sTrack);
                }
            }
        }

        void SignedInGamer_SignedOut(object o, SignedOutEventArgs e)
        {
            // Only a sign-out of the controlling player matters. It closes every scene, unpauses,
            // returns to MainMenu with the press-start prompt, marks the game as not started and
            // forgets the storage device.
            if (e.Gamer.PlayerIndex == Engine.Instance.GameInfo.ControllingPlayer)
            {
                if (m_View != null)
                {
                    m_View.CloseAllUIScenes();
                    
                }
                if (m_World != null)
                {
                    m_World.RequestOpenMap = "MainMenu";

                    
                    UnPauseGame();
                    
                    SampleGameInfo info = (SampleGameInfo)Engine.Instance.GameInfo;
                    info.ShowPressStart = true;
                    info.GameStarted = false;
                    info.OnOpenNewLevel();
                    GameStaticData.ClearXnaUserDevice();
                }
                
            }     
        }

        void SignedInGamer_SignedIn(object o, SignedInEventArgs e)
        {
            SampleGameInfo info = (SampleGameInfo)Engine.Instance.GameInfo;
            // A sign-in resets the game the same way as a sign-out, but only once the game has
            // started. Before that point, a sign-in is left alone.
            if (e.Gamer.PlayerIndex == Engine.Instance.GameInfo.ControllingPlayer && info.GameStarted == true )    
            {
                if (m_View != null)
                {
                    m_View.CloseAllUIScenes();
                }
                if (m_World != null)
                {
                    m_World.RequestOpenMap = "MainMenu";


                    UnPauseGame();

                    info.ShowPressStart = true;
                    info.GameStarted = false;
                    info.OnOpenNewLevel();
                    GameStaticData.ClearXnaUserDevice();               
                }   
            }
        }

		void OnLevelLoadProgressUpdate(object sender, TimeSpan DeltaTime)
		{
			// Called from level loading. It advances the loading screen by the step's time, then
			// renders and presents a frame directly instead of waiting for Draw.
			if(m_LoadingScreen != null)
			{
				m_LoadingScreen.Update((float)DeltaTime.TotalSeconds);
			}
			
			Engine.Instance.DrawAllViews();
			Engine.Instance.Device.Present();
		}

        private void CheckSkipRequested()
        {
            // While B on the controlling player's pad or Escape is held, every
            // SeqEvent_SkipRequested in every level is raised once per frame, for as long as the
            // key stays down.
            if(m_bCheckSkip == true)
            {
                SampleGameInfo info = (SampleGameInfo)Engine.Instance.GameInfo;
                GamePadState gamePadState = GamePad.GetState(info.ControllingPlayer);
                KeyboardState keyboardState = Keyboard.GetState();
                
                if (gamePadState.IsButtonDown(Buttons.B) || keyboardState.IsKeyDown(Keys.Escape))
                {
                    foreach (Level.Level level in m_World.Levels)
                    {
                        foreach (LevelSequence seq in level.Sequences)
                        {
                            foreach (SequenceObject action in seq.SequenceObjects)
                            {
                                if (action is SeqEvent_SkipRequested)
                                {
                                    ((SeqEvent_SkipRequested)action).Raise();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void BeginSave()
        {
            // The flag is set first, so the next Update performs the save even when no icon is
            // shown.
            m_bBeginSave = true;
            // Any icon scene left from an earlier save is closed and disposed before a new one is
            // built.
            if (object.ReferenceEquals(m_SaveScene, null) == false)
            {
                m_View.CloseUIScene(m_SaveScene);
                m_SaveScene.Dispose();
                m_SaveScene = null;
            }

            if(object.ReferenceEquals(m_View, null) == false)
            {
                // The icon appears only when autosave is on and a connected storage device is
                // selected.
                if (GameData.Instance.AutosaveEnabled)
                {
                    StorageDevice device = GameStaticData.XnaUserDevice;
                    if (object.ReferenceEquals(device, null) == false && device.IsConnected)
                    {
                        m_SaveScene = new UIScene();

                        UISprite saveIcon = new UISprite();
                        saveIcon.TextureName = new ResourceName("SampleGame.SaveIcon");
                        saveIcon.Scale = 0.75f;
                        saveIcon.Visible = true;
                        // Centred horizontally (Width >> 1, for example 640 for a 1280-wide view)
                        // and 128 pixels below the top of the title safe area.
                        saveIcon.Location = new Vector2(m_View.Width >> 1, m_View.Viewport.TitleSafeArea.Top + 128);
                        m_SaveScene.AddUIObject(saveIcon);

                        m_View.OpenUIScene(m_SaveScene);


                    }
                }
            }
        }

        private void EndSave()
        {
            // Called after GameData.Save. It clears the save flag and removes the icon if one was
            // shown.
            m_bBeginSave = false;
            if (object.ReferenceEquals( m_SaveScene, null) == false)
            {
                m_View.CloseUIScene(m_SaveScene);
                m_SaveScene.Dispose();
                m_SaveScene = null;
            }
        }
        private void UpdateRichPresence()
        {
            // The gamer at the controlling player's index, or null when nobody is signed in there.
            SignedInGamer gamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
            if(gamer != null)
            {
                SampleGameInfo info = (SampleGameInfo)Engine.Instance.GameInfo;
                int levelIndex = info.GetLevelIndex(m_World.CurrentMap);

                // Only level indices 2 through 16 report in-level states; anything else, including
                // -1, reports AtMenu. Being dead takes priority over being paused, and being
                // paused over playing.
                if (levelIndex >= 2 && levelIndex <= 16)
                {
                    // Player is dying
                    if(m_bPlayerDead == true)
                    {
                        gamer.Presence.PresenceMode = GamerPresenceMode.GameOver;
                    }
                    // Enjoy a break
                    else if(GamePaused)
                    {
                        gamer.Presence.PresenceMode = GamerPresenceMode.Paused;
                    }   
                    // Ok, you're playing !
                    else
                    {
                        gamer.Presence.PresenceMode = GamerPresenceMode.Level;
				        // For example, level index 5 reports a presence value of 4.
				        gamer.Presence.PresenceValue = (levelIndex - 1);//Number of levels you've completed
                    }
                    
                }
                else
                {
                    gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;//In the main menu
                }
            }
        }
    }
}
