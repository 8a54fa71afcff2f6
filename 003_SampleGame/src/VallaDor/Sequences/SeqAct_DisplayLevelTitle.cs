/*
 * Latent sequence action that shows a level title card. On activation it builds a UI scene with
 * two centered labels and a sprite for player 0, and starts a typing sound. UpdateOp is then
 * called each frame and returns true when done. It reveals the identifier and description letter
 * by letter at 20 letters per second and pauses the sound between the two. It closes the scene
 * once the text is complete and the duration has passed. Pressing A on the controlling gamepad
 * jumps to the last half second, and Dispose stops any sound still playing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using VallaDor.UI;
using VallaDor.Core;
using VallaDor.Sequences;
using VallaDor.Objects;

namespace VallaDor.Sequences
{
    public class SeqAct_DisplayLevelTitle : SequenceAction
    {
        private float m_fDuration;
        /// <summary>
        /// Serves first as the letter-reveal accumulator, reset after each reveal step, then as the
        /// hold timer compared against m_fDuration.
        /// </summary>
        private float m_fElapsedSecs;
        private string m_LevelIdentifier = "";
        private string m_LevelDescription = "";
        private UIScene m_UIScene;
        private UITextureFontLabel m_LblIdentifier;
        private UITextureFontLabel m_LblDescription;
        private UISprite m_Sprite;
        /// <summary>
        /// Number of characters of each string shown so far; the labels show the matching prefixes.
        /// </summary>
        private int m_IdentifierCount = 0;
        private int m_DescriptionCount = 0;
        /// <summary>
        /// Cue id of the typing sound, or -1 while none is playing.
        /// </summary>
        private int m_SoundId = -1;
        /// <summary>
        /// Seconds of silence left after the identifier completes, before the typing cue restarts
        /// for the description.
        /// </summary>
        private float m_fPauseSound = 0.0f;
        /// <summary>
        /// Latched once A is pressed; it stops the reveal and shortens the remaining time.
        /// </summary>
        private bool m_bWaitClose = false;

        public SeqAct_DisplayLevelTitle()
        {
            m_bLatentAction = true;
            Caption = "Display Level Title";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Finished"));
        }

        public override void Dispose()
        {
            if (m_SoundId != -1)
            {
                Engine.Instance.AudioMgr.StopSound(m_SoundId);
                m_SoundId = -1;
            }

            base.Dispose();
        }

        public override void Activate()
        {
            base.Activate();

            m_IdentifierCount = 0;
            m_DescriptionCount = 0;

            SampleGame.SampleGameInfo gameInfo = (SampleGame.SampleGameInfo)Engine.Instance.GameInfo;
            // For a map not in the level list, nothing is built. If no scene remains from before,
            // UpdateOp then finds m_UIScene null and finishes on its first call.
            int CurrentLevelIndex = gameInfo.GetLevelIndex(m_LevelSequence.Level.World.CurrentMap);
            if (CurrentLevelIndex != -1)
            {
                // The label number is the level index minus one, e.g. index 3 shows "Level 2".
                m_LevelIdentifier = "Level " + (CurrentLevelIndex - 1).ToString();
                m_LevelDescription = gameInfo.GetLevelDescription(CurrentLevelIndex);

                // A scene is built only if none exists and player 0 has a local player entry.
                if (m_UIScene == null)
                {
                    LocalPlayer player;
                    if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                    {
                        m_UIScene = new UIScene();

                        // Shifting right by one halves the view size, e.g. 1280x720 gives (640,
                        // 360). The identifier sits 64 pixels above that and the description 32
                        // below the identifier.
                        Vector2 ViewCenter = new Vector2(player.View.Width >> 1, player.View.Height >> 1);
                        m_LblIdentifier = new UITextureFontLabel();
                        m_LblIdentifier.Color = new Color(0.0f, 1.0f, 0.0f);
                        m_LblIdentifier.Caption = "";
                        m_LblIdentifier.Location = ViewCenter - new Vector2(0, 64);
                        m_LblIdentifier.CenterText = true;
                        m_UIScene.AddUIObject(m_LblIdentifier);

                        m_LblDescription = new UITextureFontLabel();
                        m_LblDescription.Color = new Color(0.0f, 0.5f, 0.0f);
                        m_LblDescription.Location = m_LblIdentifier.Location + new Vector2(0, 32);
                        m_LblDescription.Caption = "";
                        m_LblDescription.CenterText = true;
                        m_UIScene.AddUIObject(m_LblDescription);

                        m_Sprite = new UISprite();
                        m_Sprite.TextureName = new ResourceName("SampleGame.Messages");
                        m_Sprite.Location = new Vector2(ViewCenter.X, player.View.Height * 0.8f);
                        m_Sprite.UseSrcRect = true;
                        // Only a 512x128 region starting 128 pixels down the texture is drawn, at
                        // 0.7 scale.
                        m_Sprite.SrcRectangle = new Rectangle(0, 128, 512, 128);
                        m_Sprite.Scale = 0.7f;
                        m_UIScene.AddUIObject(m_Sprite);

                        player.View.OpenUIScene(m_UIScene);


                        // Any earlier sound is stopped before its id is overwritten with the new
                        // cue.
                        Engine.Instance.AudioMgr.StopSound(m_SoundId);
                        m_SoundId = Engine.Instance.AudioMgr.PlayActorCue("Texto_02", null);
                    }
                }

                // The timers are reset even if no scene was built.
                m_fDuration = 2.0f;
                m_fElapsedSecs = 0.0f;
            }
        }

        public override bool UpdateOp(float fDeltaSeconds)
        {
            // No scene means nothing to show, so the sound is stopped and the action completes.
            if (m_UIScene == null)
            {
                Engine.Instance.AudioMgr.StopSound(m_SoundId);
                m_SoundId = -1;
                ActivateOutput(0);
                return true;
            }

            if (!m_bWaitClose)
            {
                SampleGame.SampleGameInfo gameInfo = (SampleGame.SampleGameInfo)Engine.Instance.GameInfo;
                GamePadState FirstPadState = GamePad.GetState(gameInfo.ControllingPlayer);
                // The pad is polled only until A is seen; after that the flag stays set.
                m_bWaitClose = FirstPadState.IsButtonDown(Buttons.A);
                if (m_bWaitClose)
                {
                    // Setting elapsed to the duration minus 0.5 leaves half a second before the
                    // close branch below finishes the action.
                    m_fElapsedSecs = m_fDuration - 0.5f;

                    LocalPlayer player;
                    if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                    {
                        player.View.CloseUIScene(m_UIScene);
                    }
                }
            }

            // Elapsed time stands still during the sound pause unless skipping, and it is scaled
            // by the engine's inverse time dilation.
            if ((m_fPauseSound <= 0.0f) || m_bWaitClose)
            {
                m_fElapsedSecs += fDeltaSeconds * Engine.Instance.InvTimeDilatation;
            }

            if (!m_bWaitClose &&
                ((m_IdentifierCount < m_LevelIdentifier.Length) ||
                 (m_DescriptionCount < m_LevelDescription.Length)))
            {
                // At 20 letters per second, elapsed 0.12 s yields 2 letters. Below 0.05 s it
                // yields 0, so time keeps building until a letter is due; the reset below drops
                // any fraction.
                int NumLettersPerSecond = (int)(20 * m_fElapsedSecs);
                if (NumLettersPerSecond > 0)
                {
                    m_fElapsedSecs = 0;
                    // Identifier letters use the budget first, and any leftover goes to the
                    // description in the same frame.
                    while ((NumLettersPerSecond > 0) && (m_IdentifierCount < m_LevelIdentifier.Length))
                    {
                        NumLettersPerSecond--;
                        m_IdentifierCount++;
                        if (m_IdentifierCount >= m_LevelIdentifier.Length)
                        {
                            // Once the identifier is complete, the sound stops and a 0.5 s pause
                            // begins.
                            m_fPauseSound = 0.5f;
                            Engine.Instance.AudioMgr.StopSound(m_SoundId);
                            m_SoundId = -1;
                        }
                    }
                    while ((NumLettersPerSecond > 0) && (m_DescriptionCount < m_LevelDescription.Length))
                    {
                        NumLettersPerSecond--;
                        m_DescriptionCount++;
                    }

                    m_LblIdentifier.Caption = m_LevelIdentifier.Substring(0, m_IdentifierCount);
                    m_LblDescription.Caption = m_LevelDescription.Substring(0, m_DescriptionCount);
                }
                // The pause counts down only while no sound plays; when it runs out the typing cue
                // restarts for the description.
                if ((m_SoundId == -1) && (m_fPauseSound > 0.0f))
                {
                    m_fPauseSound -= fDeltaSeconds * Engine.Instance.InvTimeDilatation;
                    if (m_fPauseSound <= 0.0f)
                    {
                        m_SoundId = Engine.Instance.AudioMgr.PlayActorCue("Texto_02", null);
                    }
                }
            }
            else
            {
                // Reached when all text is shown or A was pressed: the sound is stopped and
                // elapsed counts toward the 2 s hold.
                if (m_SoundId != -1)
                {
                    Engine.Instance.AudioMgr.StopSound(m_SoundId);
                    m_SoundId = -1;
                }
                if (m_fElapsedSecs >= m_fDuration)
                {
                    LocalPlayer player;
                    if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                    {
                        player.View.CloseUIScene(m_UIScene);
                    }
                    // References are cleared so the next Activate builds a fresh scene.
                    m_LblIdentifier = null;
                    m_LblDescription = null;
                    m_Sprite = null;
                    m_UIScene = null;

                    ActivateOutput(0);
                    return true;
                }
            }

            // False keeps the latent action running for another frame.
            return false;
        }

    }
}
