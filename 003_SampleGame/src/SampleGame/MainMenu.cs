using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using VallaDor;
using VallaDor.Core;
using VallaDor.UI;
using VallaDor.Objects;
using VallaDor.Game;
using VallaDor.Objects.Controllers;

namespace SampleGame
{
    /// <summary>
    /// Menu scene built on UIScene: every UI object is created in the constructor, and afterwards
    /// is only shown, hidden, moved and recolored; nothing is created or removed per frame.
    /// </summary>
    public class MainMenu : UIScene
    {
        /// <summary>
        /// Index of the highlighted entry. In the main menu it runs 0 to 4 in m_Labels order
        /// (Start, Highscores, Options, Credits, Exit). While the options screen is open, the same
        /// field indexes m_OptionsLabels (0 music, 1 effects), which is why entering and leaving
        /// options resets it to 0.
        /// </summary>
        private int m_iSelectedOption = 0;
        /// <summary>
        /// Seconds since the last accepted directional step or A/B action. Held d-pad or stick
        /// input only acts once this reaches 0.25, which gives an auto-repeat of about four steps
        /// per second.
        /// </summary>
        private float m_fButtonTime = 0f;
        /// <summary>
        /// Progress from 0 to 1 shared by every screen for two things: the fade-in, where alpha is
        /// this value times 5 and so reaches full at 0.2 (0.8 s after a reset), and the slerp
        /// weight turning the player model. Its start value of 1 lets the first main menu appear at
        /// full opacity.
        /// </summary>
        private float m_fRotationTime = 1f;
        /// <summary>
        /// Phase in radians of the pulsing highlight. The absolute sine of it blends grey toward
        /// white; at the 5 rad/s advance rate the pulse repeats every pi/5 seconds, about 0.63 s.
        /// </summary>
        private float m_fSinOffset = 0f;
        /// <summary>
        /// Blend from 0 to 1 fed to SmoothStep to move the player model between the origin and 256
        /// units down. Level selection raises it at 1.5 per second and the main menu lowers it at
        /// the same rate, so each move takes about 0.67 s.
        /// </summary>
        private float m_fLocationTime = 0f;

        /// <summary>
        /// Last-frame held state of A, B and X. Update compares against these so a press counts
        /// once, on the frame the button goes down, instead of on every frame it stays held.
        /// </summary>
        private bool m_bButtonAPressed = false;
        private bool m_bButtonBPressed = false;
        private bool m_bButtonXPressed = false;

        /// <summary>
        /// True while the no-profile warning is shown after Start was pressed on a pad with no
        /// signed-in gamer. In that state A starts anyway and B returns to the prompt.
        /// </summary>
        private bool m_bProfileWarningConfirm = false;

        private bool m_bHighsocores = false;
        private bool m_bCredits = false;
        private bool m_bOptions = false;
        private bool m_bSelectLevel = false;
        private bool m_bExitScreen = false;
        /// <summary>
        /// Replaced in the constructor by GameInfo.ShowPressStart before anything reads it.
        /// </summary>
        private bool m_bPressStart = true;

        /// <summary>
        /// Set whenever a volume changes on the options screen. The volumes are written to GameData
        /// and saved only when B leaves options with this set, then it is cleared.
        /// </summary>
        private bool m_bSaveOptions = false;

        /// <summary>
        /// One-based level shown on the select screen. The left/right handlers keep it between 1
        /// and GameInfo.LevelCount, and it keeps the last level viewed between visits.
        /// </summary>
        private int m_iLevelIndex = 1;
        /// <summary>
        /// Horizontal slide of each main-menu label, parallel to m_Labels by index and clamped to
        /// -16..0 pixels by UpdateLabels.
        /// </summary>
        private List<float> m_Offsets = new List<float>();
        private List<UITextureFontLabel> m_Labels = new List<UITextureFontLabel>();
        /// <summary>
        /// Credits entries in scroll order. m_Dummy appears several times as a blank row, and
        /// m_Prisano is the one sprite in the list.
        /// </summary>
        private List<UIObject> m_CreditLabels = new List<UIObject>();

        /// <summary>
        /// Objects faded in with the highscores screen. The ten rank rows live in the two parallel
        /// lists below, one name and one value label per rank.
        /// </summary>
        private List<UIObject> m_HighscoresObjects = new List<UIObject>();
        private List<UITextureFontLabel> m_HighscoresNames = new List<UITextureFontLabel>();
        private List<UITextureFontLabel> m_HighscoresValues = new List<UITextureFontLabel>();

        /// <summary>
        /// Everything shown on the options screen. m_OptionsLabels and m_OptionsValues are
        /// parallel, so UpdateOptions can copy each label's highlight color onto its volume bar.
        /// </summary>
        private List<UIObject> m_OptionsObjects = new List<UIObject>();
        private List<UITextureFontLabel> m_OptionsLabels = new List<UITextureFontLabel>();
        private List<UITextureFontLabel> m_OptionsValues = new List<UITextureFontLabel>();


        /// <summary>
        /// Objects shown together when level selection opens; SetLevelIndex then hides the ones
        /// that do not apply to the current level. The two arrows are kept outside this list and
        /// are handled separately.
        /// </summary>
        private List<UIObject> m_SelectLevelObjects = new List<UIObject>();

        private UISprite m_ProfileWarning;
        private UISprite m_MarketingSprite;
        private UIQuad m_StartQuad;
        private UITextureFontLabel m_StartLabel;
        private UITextureFontLabel m_HighscoresLabel;
        private UITextureFontLabel m_OptionsLabel;
        private UITextureFontLabel m_CreditsLabel;
        private UITextureFontLabel m_ExitLabel;
        private UITextureFontLabel m_PressStartLabel;
        private UISprite m_TitleSprite;
        /// <summary>
        /// Never given a caption and never passed to AddUIObject; it only fills spacer slots in the
        /// credits list.
        /// </summary>
        private UITextureFontLabel m_Dummy;
        private UITextureFontLabel m_GoLabel;
        private UITextureFontLabel m_BackLabel;
        private UITextureFontLabel m_BuyLabel;
        private UISprite m_SpriteA;
        private UISprite m_SpriteB;
        private UISprite m_SpriteX;
        private UITextureFontLabel m_HighscoresTitle;
        private UITextureFontLabel m_OptionsTitle;
        private UITextureFontLabel m_MusicLabel;
        private UITextureFontLabel m_EffectsLabel;
        private UITextureFontLabel m_MusicVolume;
        private UITextureFontLabel m_EffectsVolume;
        private UITextureFontLabel m_SelectLevelTitle;
        private UITextureFontLabel m_CurrentLevelTitle;
        private UITextureFontLabel m_CurrentLevelDesc;
        private UITextureFontLabel m_CurrentLevelScore;
        private UITextureFontLabel m_CurrentLevelNuts;
        private UITextureFontLabel m_UnlockMsg1;
        private UITextureFontLabel m_UnlockMsg2;
        private UITextureFontLabel m_PlayerGlobalScore;
        private UISprite m_LevelSprite;
        private UISprite m_LevelSprite2;
        private UISprite m_NutIcon;
        private UISprite m_LeftArrow;
        private UISprite m_RightArrow;
        private UISprite m_Prisano;

        /// <summary>
        /// Builds every UI object against the given view size. Positions given here to the
        /// level-select objects are provisional: SetLevelIndex recomputes them from the view's
        /// title-safe area each time it runs.
        /// </summary>
        public MainMenu(int viewWidth, int viewHeight)
            : base()
        {
            // The engine's GameInfo must be a SampleGameInfo, or this cast throws
            // InvalidCastException.
            SampleGameInfo GameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            m_bPressStart = GameInfo.ShowPressStart;

            // Integer division halves the size before the conversion to float, so an odd width
            // such as 1281 gives a center X of 640.
            Vector2 fScreenCenter = new Vector2(viewWidth / 2, viewHeight / 2);

            m_SelectLevelTitle = new UITextureFontLabel();
            m_SelectLevelTitle.Caption = "Select Level";
            m_SelectLevelTitle.Visible = false;
            m_SelectLevelTitle.Location = new Vector2(fScreenCenter.X, fScreenCenter.Y * 0.3f);
            m_SelectLevelTitle.CenterText = true;
            m_SelectLevelTitle.Color = new Color(1f, 0.5f, 0f);
            m_SelectLevelTitle.Scale = 1.25f;
            AddUIObject(m_SelectLevelTitle);
            m_SelectLevelObjects.Add(m_SelectLevelTitle);

            m_CurrentLevelTitle = new UITextureFontLabel();
            // Each level-select line is stacked a fixed distance below the previous one.
            m_CurrentLevelTitle.Location = new Vector2(fScreenCenter.X, m_SelectLevelTitle.Location.Y + 64f);
            m_CurrentLevelTitle.CenterText = false;
            m_CurrentLevelTitle.Color = Color.WhiteSmoke;
            m_CurrentLevelTitle.Visible = false;
            m_CurrentLevelTitle.Scale = 0.8f;
            AddUIObject(m_CurrentLevelTitle);
            m_SelectLevelObjects.Add(m_CurrentLevelTitle);

            m_CurrentLevelDesc = new UITextureFontLabel();
            m_CurrentLevelDesc.Location = new Vector2(fScreenCenter.X, m_CurrentLevelTitle.Location.Y + 32f);
            m_CurrentLevelDesc.CenterText = false;
            m_CurrentLevelDesc.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            m_CurrentLevelDesc.Visible = false;
            m_CurrentLevelDesc.Scale = 0.7f;
            AddUIObject(m_CurrentLevelDesc);
            m_SelectLevelObjects.Add(m_CurrentLevelDesc);

            m_LevelSprite = new UISprite();
            // Uses the same sheet as the level icons. The source rectangle picks one 128-by-128
            // cell, and SetLevelIndex later scales it to 2.
            m_LevelSprite.TextureName = new ResourceName("SampleGame.Levels");
            m_LevelSprite.Location = new Vector2(fScreenCenter.X, m_CurrentLevelDesc.Location.Y + 96f);
            m_LevelSprite.Scale = 1f;
            m_LevelSprite.Visible = false;
            m_LevelSprite.UseSrcRect = true;
            m_LevelSprite.SrcRectangle = new Rectangle(0, 0, 128, 128);
            m_LevelSprite.Color = Color.White;
            AddUIObject(m_LevelSprite);
            m_SelectLevelObjects.Add(m_LevelSprite);

            m_LevelSprite2 = new UISprite();
            m_LevelSprite2.TextureName = new ResourceName("SampleGame.Levels");
            m_LevelSprite2.Visible = false;
            AddUIObject(m_LevelSprite2);

            m_LeftArrow = new UISprite();
            m_LeftArrow.TextureName = new ResourceName("SampleGame.Icons");
            // Arrows sit 104 pixels above the icon center. Their visibility depends on whether a
            // neighboring level exists and is set in SetLevelIndex.
            m_LeftArrow.Location = new Vector2(m_LevelSprite.Location.X - (32f), m_LevelSprite.Location.Y - (104f));
            m_LeftArrow.Scale = 0.3f;
            m_LeftArrow.Visible = false;
            m_LeftArrow.UseSrcRect = true;
            m_LeftArrow.SrcRectangle = new Rectangle(256, 0, 128, 128);
            m_LeftArrow.Color = Color.Orange;
            AddUIObject(m_LeftArrow);

            m_RightArrow = new UISprite();
            m_RightArrow.TextureName = new ResourceName("SampleGame.Icons");
            m_RightArrow.Location = new Vector2(m_LevelSprite.Location.X + 256f, m_LevelSprite.Location.Y - (104f));
            m_RightArrow.Scale = 0.3f;
            m_RightArrow.Visible = false;
            m_RightArrow.UseSrcRect = true;
            m_RightArrow.SrcRectangle = new Rectangle(384, 0, 128, 128);
            m_RightArrow.Color = Color.Orange;
            AddUIObject(m_RightArrow);

            m_CurrentLevelScore = new UITextureFontLabel();
            m_CurrentLevelScore.Location = new Vector2(fScreenCenter.X, m_CurrentLevelDesc.Location.Y + 64f);
            m_CurrentLevelScore.CenterText = false;
            m_CurrentLevelScore.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            m_CurrentLevelScore.Visible = false;
            m_CurrentLevelScore.Scale = 0.7f;
            AddUIObject(m_CurrentLevelScore);
            m_SelectLevelObjects.Add(m_CurrentLevelScore);

            // Both unlock messages start at the score row. SetLevelIndex puts message 2 on that
            // row and message 1 32 pixels above it, and shows them only for locked levels, in
            // place of the score.
            m_UnlockMsg1 = new UITextureFontLabel();
            m_UnlockMsg1.Location = new Vector2(fScreenCenter.X, m_CurrentLevelDesc.Location.Y + 64f);
            m_UnlockMsg1.CenterText = false;
            m_UnlockMsg1.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            m_UnlockMsg1.Visible = false;
            m_UnlockMsg1.Scale = 0.7f;
            AddUIObject(m_UnlockMsg1);
            m_SelectLevelObjects.Add(m_UnlockMsg1);

            m_UnlockMsg2 = new UITextureFontLabel();
            m_UnlockMsg2.Location = new Vector2(fScreenCenter.X, m_CurrentLevelDesc.Location.Y + 64f);
            m_UnlockMsg2.CenterText = false;
            m_UnlockMsg2.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            m_UnlockMsg2.Visible = false;
            m_UnlockMsg2.Scale = 0.7f;
            AddUIObject(m_UnlockMsg2);
            m_SelectLevelObjects.Add(m_UnlockMsg2);

            m_NutIcon = new UISprite();
            m_NutIcon.TextureName = new ResourceName("SampleGame.Icons");
            m_NutIcon.Location = new Vector2(fScreenCenter.X + 16f, m_CurrentLevelScore.Location.Y + 48f);
            m_NutIcon.Scale = 0.3f;
            m_NutIcon.Visible = false;
            m_NutIcon.UseSrcRect = true;
            m_NutIcon.SrcRectangle = new Rectangle(0, 0, 128, 128);
            AddUIObject(m_NutIcon);
            m_SelectLevelObjects.Add(m_NutIcon);

            m_CurrentLevelNuts = new UITextureFontLabel();
            m_CurrentLevelNuts.Location = new Vector2(m_NutIcon.Location.X + 48f, m_NutIcon.Location.Y + 4f);
            m_CurrentLevelNuts.CenterText = false;
            m_CurrentLevelNuts.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            m_CurrentLevelNuts.Visible = false;
            m_CurrentLevelNuts.Scale = 0.7f;
            AddUIObject(m_CurrentLevelNuts);
            m_SelectLevelObjects.Add(m_CurrentLevelNuts);

            // Caption is refreshed from GameData.GetGlobalScore on every SetLevelIndex call.
            m_PlayerGlobalScore = new UITextureFontLabel();
            m_PlayerGlobalScore.Caption = "Global Score: 0";
            m_PlayerGlobalScore.Location = new Vector2(fScreenCenter.X, m_CurrentLevelNuts.Location.Y + 64f);
            m_PlayerGlobalScore.CenterText = false;
            m_PlayerGlobalScore.Color = Color.WhiteSmoke;
            m_PlayerGlobalScore.Visible = false;
            m_PlayerGlobalScore.Scale = 0.8f;
            AddUIObject(m_PlayerGlobalScore);
            m_SelectLevelObjects.Add(m_PlayerGlobalScore);

            m_OptionsTitle = new UITextureFontLabel();
            m_OptionsTitle.Caption = "Options";
            m_OptionsTitle.Visible = false;
            m_OptionsTitle.Location = new Vector2(fScreenCenter.X, fScreenCenter.Y * 0.3f);
            m_OptionsTitle.CenterText = true;
            m_OptionsTitle.Color = new Color(1f, 0.5f, 0f);
            m_OptionsTitle.Scale = 1.5f;
            AddUIObject(m_OptionsTitle);
            m_OptionsObjects.Add(m_OptionsTitle);

            m_MusicLabel = new UITextureFontLabel();
            m_MusicLabel.Caption = "Music Volume:";
            m_MusicLabel.Visible = false;
            // Options rows are placed by fractions of the view: labels at 35% of the width, rows
            // at 40% and 50% of the height. Each value bar sits 256 pixels to the right of its
            // label and 4 lower.
            m_MusicLabel.Location = new Vector2(viewWidth * 0.35f, viewHeight * 0.4f);
            m_MusicLabel.CenterText = false;
            m_MusicLabel.Color = new Color(0.35f, 0.35f, 0.35f);
            m_MusicLabel.Scale = 1f;
            AddUIObject(m_MusicLabel);
            m_OptionsObjects.Add(m_MusicLabel);
            m_OptionsLabels.Add(m_MusicLabel);

            m_MusicVolume = new UITextureFontLabel();
            // Placeholder bar. ShowOptions replaces both captions with FormatVolumeString of the
            // current volumes before the screen is seen.
            m_MusicVolume.Caption = "IIIIIIIIII";
            m_MusicVolume.Visible = false;
            m_MusicVolume.Location = new Vector2(m_MusicLabel.Location.X + 256f, m_MusicLabel.Location.Y + 4f);
            m_MusicVolume.CenterText = false;
            m_MusicVolume.Color = new Color(0.35f, 0.35f, 0.35f);
            m_MusicVolume.Scale = 1f;
            AddUIObject(m_MusicVolume);
            m_OptionsObjects.Add(m_MusicVolume);
            m_OptionsValues.Add(m_MusicVolume);

            m_EffectsLabel = new UITextureFontLabel();
            m_EffectsLabel.Caption = "Effects Volume:";
            m_EffectsLabel.Visible = false;
            m_EffectsLabel.Location = new Vector2(viewWidth * 0.35f, viewHeight * 0.5f);
            m_EffectsLabel.CenterText = false;
            m_EffectsLabel.Color = new Color(0.35f, 0.35f, 0.35f);
            m_EffectsLabel.Scale = 1f;
            AddUIObject(m_EffectsLabel);
            m_OptionsObjects.Add(m_EffectsLabel);
            m_OptionsLabels.Add(m_EffectsLabel);

            m_EffectsVolume = new UITextureFontLabel();
            m_EffectsVolume.Caption = "IIIII-----";
            m_EffectsVolume.Visible = false;
            m_EffectsVolume.Location = new Vector2(m_EffectsLabel.Location.X + 256f, m_EffectsLabel.Location.Y + 4f);
            m_EffectsVolume.CenterText = false;
            m_EffectsVolume.Color = new Color(0.35f, 0.35f, 0.35f);
            m_EffectsVolume.Scale = 1f;
            AddUIObject(m_EffectsVolume);
            m_OptionsObjects.Add(m_EffectsVolume);
            m_OptionsValues.Add(m_EffectsVolume);

            m_HighscoresTitle = new UITextureFontLabel();
            m_HighscoresTitle.Caption = "Highscores";
            m_HighscoresTitle.Visible = false;
            m_HighscoresTitle.Location = new Vector2(fScreenCenter.X, fScreenCenter.Y * 0.3f);
            m_HighscoresTitle.CenterText = true;
            m_HighscoresTitle.Color = new Color(1f, 0.5f, 0f);
            m_HighscoresTitle.Scale = 1.5f;
            AddUIObject(m_HighscoresTitle);
            m_HighscoresObjects.Add(m_HighscoresTitle);

            // Ten highscore rows run downward from half of the center Y, 34 pixels apart; on a
            // 720-pixel view they go from 180 to 486. Names sit at 55% and values at 127% of the
            // center X.
            float fY = fScreenCenter.Y * 0.5f;
            for (int i = 0; i < 10; i++)
            {
                UITextureFontLabel label = new UITextureFontLabel();
                // Placeholder captions that ShowHighscores overwrites from GameData.
                label.Caption = (i + 1).ToString() + ". Player";
                label.Visible = false;
                label.Location = new Vector2(fScreenCenter.X * 0.55f, fY);
                label.CenterText = false;
                label.Color = Color.WhiteSmoke;
                label.Scale = 1f;
                AddUIObject(label);
                m_HighscoresNames.Add(label);

                label = new UITextureFontLabel();
                label.Caption = "0000000";
                label.Visible = false;
                label.Location = new Vector2(fScreenCenter.X * 1.27f, fY);
                label.CenterText = false;
                label.Color = Color.WhiteSmoke;
                label.Scale = 1f;
                AddUIObject(label);
                m_HighscoresValues.Add(label);

                fY += 34f;
            }
           
            m_PressStartLabel = new UITextureFontLabel();
            m_PressStartLabel.Caption = "Press START button";
            // The prompt and its backing band are visible exactly when the menu labels created
            // below are not; StartGame swaps the two.
            m_PressStartLabel.Visible = m_bPressStart;
            m_PressStartLabel.Location = new Vector2(fScreenCenter.X, fScreenCenter.Y * 1.65f);
            m_PressStartLabel.CenterText = true;
            m_PressStartLabel.Color = Color.WhiteSmoke;
            m_PressStartLabel.Scale = 0.8f;
            AddUIObject(m_PressStartLabel);

            m_StartQuad = new UIQuad();
            m_StartQuad.Visible = m_bPressStart;
            // Full-width band 40 pixels tall, starting 24 pixels above the prompt's Y, drawn in
            // grey at 0.2 alpha.
            m_StartQuad.Rectangle = new Rectangle(0, (int)(m_PressStartLabel.Location.Y - 24), viewWidth, 40);
            m_StartQuad.Color = new Color(Color.Gray, 0.2f);
            AddUIObject(m_StartQuad);

            m_TitleSprite = new UISprite();
            m_TitleSprite.TextureName = new ResourceName("SampleGame.Title");
            m_TitleSprite.Location = new Vector2(fScreenCenter.X, fScreenCenter.Y);
            m_TitleSprite.Scale = 1f;
            // Stays hidden until Open places it against the title-safe area.
            m_TitleSprite.Visible = false;
            m_TitleSprite.Color = Color.White;
            AddUIObject(m_TitleSprite);

            // Each m_Offsets entry is added right before its label so both lists keep the same
            // length and index order. That order (0 Start through 4 Exit) is what the selection
            // checks in Update rely on.
            m_Offsets.Add(0f);
            m_StartLabel = new UITextureFontLabel();
            m_StartLabel.Caption = "Start";
            m_StartLabel.Visible = m_bPressStart == false;
            AddUIObject(m_StartLabel);
            m_Labels.Add(m_StartLabel);

            m_Offsets.Add(0f);
            m_HighscoresLabel = new UITextureFontLabel();
            m_HighscoresLabel.Caption = "Highscores";
            m_HighscoresLabel.Visible = m_bPressStart == false;
            AddUIObject(m_HighscoresLabel);
            m_Labels.Add(m_HighscoresLabel);

            m_Offsets.Add(0f);
            m_OptionsLabel = new UITextureFontLabel();
            m_OptionsLabel.Caption = "Options";
            m_OptionsLabel.Visible = m_bPressStart == false;
            AddUIObject(m_OptionsLabel);
            m_Labels.Add(m_OptionsLabel);

            m_Offsets.Add(0f);
            m_CreditsLabel = new UITextureFontLabel();
            m_CreditsLabel.Caption = "Credits";
            m_CreditsLabel.Visible = m_bPressStart == false;
            AddUIObject(m_CreditsLabel);
            m_Labels.Add(m_CreditsLabel);

            m_Offsets.Add(0f);
            m_ExitLabel = new UITextureFontLabel();
            m_ExitLabel.Caption = "Exit";
            m_ExitLabel.Visible = m_bPressStart == false;
            AddUIObject(m_ExitLabel);
            m_Labels.Add(m_ExitLabel);

            // Shared spacer object; every slot that holds it still advances the credits layout by
            // one 32-pixel row.
            m_Dummy = new UITextureFontLabel();

            // CREDITS
            AddCreditsTitle("Design");
            // Each heading and name is followed by the spacer, so a blank row separates groups
            // when ShowCredits lays them out.
            AddCreditsLine("Dan Varga");
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Programming");
            AddCreditsLine("Dan Varga");
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Characters Art");
            AddCreditsLine("Lena Hoff");
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Animation");
            AddCreditsLine("Dan Varga");
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Levels Art");
            AddCreditsLine("Dan Varga");
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Additional Art");
            AddCreditsLine("Dan Varga");
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Music & Audio Effects");
            m_CreditLabels.Add(m_Dummy);

            // The only sprite in the credits list, placed under the music heading and followed by
            // two spacer rows. Its zero location is replaced when ShowCredits lays the list out.
            m_Prisano = new UISprite();
            m_Prisano.TextureName = new ResourceName("SampleGame.Icons");
            m_Prisano.Location = Vector2.Zero;
            m_Prisano.Scale = 1f;
            m_Prisano.Visible = false;
            m_Prisano.UseSrcRect = true;
            m_Prisano.SrcRectangle = new Rectangle(256, 128, 128, 128);
            m_Prisano.Color = Color.White;
            AddUIObject(m_Prisano);
            m_CreditLabels.Add(m_Prisano);
            m_CreditLabels.Add(m_Dummy);
            m_CreditLabels.Add(m_Dummy);

            AddCreditsTitle("Special Thanks");
            // The last line added here is the last credits entry, and UpdateCredits ends the
            // credits once that entry scrolls past the top.
            AddCreditsLine("Mia & Tessa");
            AddCreditsLine("My family");
            AddCreditsLine("All my workmates");

            // BOTONES DE INTERACCIÓN
            m_MarketingSprite = new UISprite();
            // Full-screen image for the trial exit screen, centered; ShowMarketing shows it.
            m_MarketingSprite.TextureName = new ResourceName("SampleGame.BuyScreen");
            m_MarketingSprite.Location = new Vector2(viewWidth * 0.5f, viewHeight * 0.5f);
            m_MarketingSprite.Visible = false;
            AddUIObject(m_MarketingSprite);

            m_SpriteA = new UISprite();
            m_SpriteA.TextureName = new ResourceName("SampleGame.xboxControllerButtonA");
            // Button prompts run along 85% of the view height: A at 10% of the width plus 16, X at
            // 10% plus 192, B at 80%. Each caption sits 25 pixels right of and 4 above its icon.
            m_SpriteA.Location = new Vector2(viewWidth * 0.1f + 16f, viewHeight * 0.85f);
            m_SpriteA.Scale = 0.4f;
            m_SpriteA.Visible = false;
            AddUIObject(m_SpriteA);
            // A and X belong to the level-select list and B to the highscores list. The other
            // screens show B explicitly together with m_BackLabel.
            m_SelectLevelObjects.Add(m_SpriteA);

            m_SpriteB = new UISprite();
            m_SpriteB.TextureName = new ResourceName("SampleGame.xboxControllerButtonB");
            m_SpriteB.Location = new Vector2(viewWidth * 0.8f, viewHeight * 0.85f);
            m_SpriteB.Scale = 0.4f;
            m_SpriteB.Visible = false;
            AddUIObject(m_SpriteB);
            m_HighscoresObjects.Add(m_SpriteB);

            m_SpriteX = new UISprite();
            m_SpriteX.TextureName = new ResourceName("SampleGame.xboxControllerButtonX");
            m_SpriteX.Location = new Vector2(viewWidth * 0.1f + 192f, viewHeight * 0.85f);
            m_SpriteX.Scale = 0.4f;
            m_SpriteX.Visible = false;
            AddUIObject(m_SpriteX);
            m_SelectLevelObjects.Add(m_SpriteX);

            m_GoLabel = new UITextureFontLabel();
            m_GoLabel.Caption = "Play Level";
            m_GoLabel.Location = new Vector2(m_SpriteA.Location.X + 25f, m_SpriteA.Location.Y - 4f);
            m_GoLabel.CenterText = false;
            m_GoLabel.Color = Color.WhiteSmoke;
            m_GoLabel.Visible = false;
            m_GoLabel.Scale = 0.7f;
            AddUIObject(m_GoLabel);
            m_SelectLevelObjects.Add(m_GoLabel);

            m_BackLabel = new UITextureFontLabel();
            m_BackLabel.Caption = "Back";
            m_BackLabel.Location = new Vector2(m_SpriteB.Location.X + 25f, m_SpriteB.Location.Y - 4f);
            m_BackLabel.CenterText = false;
            m_BackLabel.Color = Color.WhiteSmoke;
            m_BackLabel.Visible = false;
            m_BackLabel.Scale = 0.7f;
            AddUIObject(m_BackLabel);
            m_HighscoresObjects.Add(m_BackLabel);

            m_BuyLabel = new UITextureFontLabel();
            m_BuyLabel.Caption = "Purchase full version";
            m_BuyLabel.Location = new Vector2(m_SpriteX.Location.X + 25f, m_SpriteX.Location.Y - 4f);
            m_BuyLabel.CenterText = false;
            m_BuyLabel.Color = Color.WhiteSmoke;
            m_BuyLabel.Visible = false;
            m_BuyLabel.Scale = 0.7f;
            AddUIObject(m_BuyLabel);
            m_SelectLevelObjects.Add(m_BuyLabel);

            m_ProfileWarning = new UISprite();
            m_ProfileWarning.TextureName = new ResourceName("SampleGame.Warning01");
            m_ProfileWarning.Location = new Vector2(fScreenCenter.X, fScreenCenter.Y);
            m_ProfileWarning.UseSrcRect = true;
            // Only the top 512-by-154 region of the warning texture is drawn, centered on the
            // screen.
            m_ProfileWarning.SrcRectangle = new Rectangle(0, 0, 512, 154);
            m_ProfileWarning.Visible = false;
            AddUIObject(m_ProfileWarning);
        }

        /// <summary>
        /// Runs the base open, then places the title 88 pixels below the top of the view's
        /// title-safe area and makes it visible. UpdateLabels keeps it at that spot on every later
        /// frame.
        /// </summary>
        public override void Open(View view)
        {
            base.Open(view);

            m_TitleSprite.Location = new Vector2(view.Width >> 1, view.Viewport.TitleSafeArea.Top + 88);
            m_TitleSprite.Visible = true;
        }

        /// <summary>
        /// Per-frame input and animation, run only when the base update returns true. It returns
        /// false right after an unlocked level is chosen, and the base result otherwise.
        /// </summary>
        public override bool Update(float fDeltaSeconds)
        {
            bool bRetVal = base.Update(fDeltaSeconds);
            if (bRetVal)
            {
                // The repeat timer always advances, so the next held direction acts at once when
                // 0.25 s have passed.
                m_fButtonTime += fDeltaSeconds;

                SampleGameInfo GameInfo = (SampleGameInfo)Engine.Instance.GameInfo;

                // Only the controlling player's pad drives the menus; the press-start branch alone
                // polls all four pads.
                GamePadState kGamePadState = GamePad.GetState(GameInfo.ControllingPlayer);

                // Edge detection: bAPressed is true only on the frame A goes from up to down. For
                // example, A held for three frames yields true, false, false. B and X below follow
                // the same pattern.
                bool bAPressed = false;
                if (m_bButtonAPressed == true)
                {
                    m_bButtonAPressed = (kGamePadState.IsButtonDown(Buttons.A));
                }
                else
                {
                    m_bButtonAPressed = (kGamePadState.IsButtonDown(Buttons.A));
                    if (m_bButtonAPressed)
                    {
                        bAPressed = true;
                    }
                }

                bool bBPressed = false;
                if (m_bButtonBPressed == true)
                {
                    m_bButtonBPressed = (kGamePadState.IsButtonDown(Buttons.B));
                }
                else
                {
                    m_bButtonBPressed = (kGamePadState.IsButtonDown(Buttons.B));
                    if (m_bButtonBPressed)
                    {
                        bBPressed = true;
                    }
                }

                bool bXPressed = false;
                if (m_bButtonXPressed == true)
                {
                    m_bButtonXPressed = (kGamePadState.IsButtonDown(Buttons.X));
                }
                else
                {
                    m_bButtonXPressed = (kGamePadState.IsButtonDown(Buttons.X));
                    if (m_bButtonXPressed)
                    {
                        bXPressed = true;
                    }
                }

                if (m_bSelectLevel)
                {
                    // Refreshed every frame, so captions, lock state and the purchase prompt
                    // follow changes such as a purchase made while this screen is open.
                    SetLevelIndex(m_iLevelIndex);

                    // In trial mode, X opens the marketplace for a signed-in gamer allowed to
                    // purchase content. This test uses the held state, not the edge flag.
                    if (BaseGame.IsTrialMode)
                    {
                        SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
                        if ((ControllingGamer != null) && (ControllingGamer.Privileges.AllowPurchaseContent))
                        {
                            if (kGamePadState.IsButtonDown(Buttons.X))
                            {
                                Guide.ShowMarketplace(GameInfo.ControllingPlayer);
                            }
                        }
                    }

                    // A on a locked level plays the Puerta_Negacion cue and stays here. On an
                    // unlocked level it hands the map name to the world, calls OnOpenNewLevel, and
                    // returns false, so UpdateLabels is skipped for this frame.
                    if (bAPressed)
                    {
                        m_fButtonTime = 0f;
                        if (GameData.IsLevelLocked(m_iLevelIndex))
                        {
                            Engine.Instance.AudioMgr.PlayCue("Puerta_Negacion");
                        }
                        else
                        {
                            m_OwnerView.World.RequestOpenMap = GameInfo.GetMapName(m_iLevelIndex);
                            GameInfo.OnOpenNewLevel();
                            return false;
                        }
                    }
                    // Holding B leaves level selection. Resetting m_fRotationTime to 0 makes the
                    // menu labels fade in again and restarts the player's turn; the cleared mode
                    // flag sends the next frame to the main-menu branch.
                    if (kGamePadState.IsButtonDown(Buttons.B))
                    {
                        m_fButtonTime = 0f;
                        HideLevelSelection();
                        m_iSelectedOption = 0;
                        m_fRotationTime = 0f;
                        Engine.Instance.AudioMgr.PlayCue("Menu_Cancelar");
                    }
                    // Left steps down one level at most every 0.25 s. From index 2 it goes to 1
                    // with the Menu_Over cue; from index 1 it goes to 0 and is reset to 1
                    // silently.
                    if ((kGamePadState.IsButtonDown(Buttons.DPadLeft)) || (kGamePadState.ThumbSticks.Left.X < -0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            m_iLevelIndex--;
                            if (m_iLevelIndex <= 0)
                            {
                                m_iLevelIndex = 1;
                            }
                            else
                            {
                                Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                            }
                            SetLevelIndex(m_iLevelIndex);
                        }
                    }
                    // Right mirrors left: at GameInfo.LevelCount the index stays put and no cue
                    // plays.
                    if ((kGamePadState.IsButtonDown(Buttons.DPadRight)) || (kGamePadState.ThumbSticks.Left.X > 0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            m_iLevelIndex++;
                            if (m_iLevelIndex > GameInfo.LevelCount)
                            {
                                m_iLevelIndex = GameInfo.LevelCount;
                            }
                            else
                            {
                                Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                            }
                            SetLevelIndex(m_iLevelIndex);
                        }
                    }
                    UpdateLevelSelection(fDeltaSeconds);
                    
                }
                else if (m_bPressStart == true)
                {
                    // While the warning is up, only the edge-detected A and B of the controlling
                    // player count, and Start is not polled.
                    if (m_bProfileWarningConfirm)
                    {
                        if (bAPressed)
                        {
                            // Accepting the warning starts the game without a signed-in gamer.
                            m_bProfileWarningConfirm = false;
                            m_ProfileWarning.Visible = false;
                            StartGame();
                        }
                        else if (bBPressed)
                        {
                            // B restores the prompt, and the next frame goes back to polling Start
                            // on all pads.
                            m_bProfileWarningConfirm = false;
                            m_ProfileWarning.Visible = false;
                            m_PressStartLabel.Visible = true;
                            m_StartQuad.Visible = true;
                        }
                    }
                    else
                    {
                        // The first pad, in order One to Four, with Start held becomes the
                        // controlling player. The break stops a later pad from overriding it in
                        // the same frame.
                        for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                        {
                            if (GamePad.GetState(index).Buttons.Start == ButtonState.Pressed)
                            {
                                GameInfo.ControllingPlayer = index;
                                Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                                SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
                                // No gamer is signed in on that pad, so the warning is shown in
                                // place of the prompt instead of starting.
                                if (ControllingGamer == null)
                                {
                                    m_bProfileWarningConfirm = true;
                                    m_ProfileWarning.Visible = true;
                                    m_PressStartLabel.Visible = false;
                                    m_StartQuad.Visible = false;
                                }
                                else
                                {
                                    StartGame();
                                }
                                break;
                            }
                        }

                    }

                    // The prompt keeps pulsing in both sub-states.
                    UpdateStart(fDeltaSeconds);
                }
                else if (m_bCredits == true)
                {
                    // Holding B leaves the credits; UpdateCredits also leaves on its own when the
                    // scroll ends.
                    if (kGamePadState.IsButtonDown(Buttons.B))
                    {
                        HideCredits();
                        m_iSelectedOption = 0;
                        m_fRotationTime = 0f;
                        Engine.Instance.AudioMgr.PlayCue("Menu_Cancelar");
                    }
                    UpdateCredits(fDeltaSeconds);
                }
                else if (m_bHighsocores == true)
                {
                    if (kGamePadState.IsButtonDown(Buttons.B))
                    {
                        HideHighscores();
                        m_iSelectedOption = 0;
                        m_fRotationTime = 0f;
                        Engine.Instance.AudioMgr.PlayCue("Menu_Cancelar");
                    }
                    UpdateHighscores(fDeltaSeconds);
                }
                else if (m_bOptions == true)
                {
                    if (kGamePadState.IsButtonDown(Buttons.B))
                    {
                        HideOptions();
                        m_iSelectedOption = 0;
                        m_fRotationTime = 0f;
                        Engine.Instance.AudioMgr.PlayCue("Menu_Cancelar");
                        // Volume changes take effect on the audio manager immediately, but are
                        // copied to GameData and saved only here, once per visit that changed
                        // something.
                        if (m_bSaveOptions)
                        {
                            GameData.SetMusicVolume(Engine.Instance.AudioMgr.MusicVolume);
                            GameData.SetEffectsVolume(Engine.Instance.AudioMgr.EffectsVolume);
                            GameData.Save();
                            m_bSaveOptions = false;
                        }
                    }
                    // Up and down move between the two option rows with wraparound: from row 1,
                    // down gives (1+1)%2 = 0; from row 0, up gives -1, which is reset to 1.
                    if ((kGamePadState.IsButtonDown(Buttons.DPadDown)) || (kGamePadState.ThumbSticks.Left.Y < -0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            m_iSelectedOption = (m_iSelectedOption + 1) % m_OptionsLabels.Count;
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                        }
                    }
                    if ((kGamePadState.IsButtonDown(Buttons.DPadUp)) || (kGamePadState.ThumbSticks.Left.Y > 0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            m_iSelectedOption--;
                            if (m_iSelectedOption < 0)
                            {
                                m_iSelectedOption = m_OptionsLabels.Count - 1;
                            }
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                        }
                    }

                    // Left and right change the selected row's volume by 0.1 within 0..1. For
                    // example, music at 0.1 minus 0.1 gives 0; another press leaves it at 0 but
                    // still plays the cue and marks options for saving.
                    if ((kGamePadState.IsButtonDown(Buttons.DPadLeft)) || (kGamePadState.ThumbSticks.Left.X < -0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                            if (m_iSelectedOption == 0)
                            {
                                Engine.Instance.AudioMgr.MusicVolume = MathHelper.Clamp(Engine.Instance.AudioMgr.MusicVolume - 0.1f, 0f, 1f);
                            }
                            if (m_iSelectedOption == 1)
                            {
                                Engine.Instance.AudioMgr.EffectsVolume = MathHelper.Clamp(Engine.Instance.AudioMgr.EffectsVolume - 0.1f, 0f, 1f);
                            }
                            m_bSaveOptions = true;

                            // Both bars are refreshed whichever row changed.
                            m_MusicVolume.Caption = FormatVolumeString(Engine.Instance.AudioMgr.MusicVolume);
                            m_EffectsVolume.Caption = FormatVolumeString(Engine.Instance.AudioMgr.EffectsVolume);
                        }
                    }
                    if ((kGamePadState.IsButtonDown(Buttons.DPadRight)) || (kGamePadState.ThumbSticks.Left.X > 0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                            if (m_iSelectedOption == 0)
                            {
                                Engine.Instance.AudioMgr.MusicVolume = MathHelper.Clamp(Engine.Instance.AudioMgr.MusicVolume + 0.1f, 0f, 1f);
                            }
                            if (m_iSelectedOption == 1)
                            {
                                Engine.Instance.AudioMgr.EffectsVolume = MathHelper.Clamp(Engine.Instance.AudioMgr.EffectsVolume + 0.1f, 0f, 1f);
                            }
                            m_bSaveOptions = true;

                            m_MusicVolume.Caption = FormatVolumeString(Engine.Instance.AudioMgr.MusicVolume);
                            m_EffectsVolume.Caption = FormatVolumeString(Engine.Instance.AudioMgr.EffectsVolume);
                        }
                    }
                    UpdateOptions(fDeltaSeconds);
                }
                else if (m_bExitScreen == true)
                {
                    // On the exit screen, A quits the game and B returns to the main menu. The
                    // return also happens on any frame where BaseGame.IsTrialMode is false, so
                    // this screen closes at once outside trial mode.
                    if (bAPressed)
                    {
                        BaseGame.Instance.Exit();
                    }
                    if ((bBPressed) || (!BaseGame.IsTrialMode))
                    {
                        HideMarketing();
                        m_iSelectedOption = 0;
                        m_fRotationTime = 0f;
                        Engine.Instance.AudioMgr.PlayCue("Menu_Cancelar");
                    }
                    if (BaseGame.IsTrialMode)
                    {
                        // X uses the edge flag here, so one press opens the marketplace once.
                        if (bXPressed)
                        {
                            SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
                            if ((ControllingGamer != null) && (ControllingGamer.Privileges.AllowPurchaseContent))
                            {
                                Guide.ShowMarketplace(GameInfo.ControllingPlayer);
                            }
                        }
                    }
                    UpdateMarketing(fDeltaSeconds);
                }
                else
                {
                    // Main menu in trial mode: for a gamer allowed to buy, a fully opaque X prompt
                    // is pinned 32 pixels inside the bottom-left of the title-safe area, and
                    // holding X opens the marketplace. Outside trial mode both are hidden; in
                    // trial mode without such a gamer, their visibility is left as it was.
                    if (BaseGame.IsTrialMode)
                    {
                        SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
                        if ((ControllingGamer != null) && (ControllingGamer.Privileges.AllowPurchaseContent))
                        {
                            m_SpriteX.Visible = true;
                            m_BuyLabel.Visible = true;
                            m_SpriteX.Color = new Color(m_SpriteX.Color, 255);
                            m_BuyLabel.Color = new Color(m_BuyLabel.Color, 255);
                            m_SpriteX.Location = new Vector2(
                                (m_OwnerView.Viewport.TitleSafeArea.Left) + 32f,
                                (m_OwnerView.Viewport.TitleSafeArea.Bottom) - 32f);
                            m_BuyLabel.Location = new Vector2(m_SpriteX.Location.X + 25f, m_SpriteX.Location.Y - 4f);

                            if (kGamePadState.IsButtonDown(Buttons.X))
                            {
                                Guide.ShowMarketplace(GameInfo.ControllingPlayer);
                            }
                        }
                    }
                    else
                    {
                        m_SpriteX.Visible = false;
                        m_BuyLabel.Visible = false;
                    }

                    // Rotation time rises while location time falls, so when coming back from
                    // level selection the player slides back up to the origin over about 0.67 s.
                    m_fRotationTime = MathHelper.Clamp(m_fRotationTime + (fDeltaSeconds * 0.25f), 0f, 1f);
                    m_fLocationTime = MathHelper.Clamp(m_fLocationTime - (fDeltaSeconds * 1.5f), 0f, 1f);

                    PlayerController PlayerActor = m_OwnerView.World.GetPlayer(0);
                    if (PlayerActor != null)
                    {
                        // Slerps from the current rotation toward 0 degrees with a rising weight,
                        // so the turn eases in and completes once the weight reaches 1, 4 s after
                        // a reset.
                        PlayerActor.Rotation = Quaternion.Slerp(PlayerActor.Rotation, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(0f)), m_fRotationTime);
                        PlayerActor.Location = Vector3.SmoothStep(Vector3.Zero, new Vector3(0f, -256f, 0f), m_fLocationTime);
                    }

                    // Label and title alpha ride on m_fRotationTime; after a Hide* method resets
                    // it to 0, they are fully visible 0.8 s later.
                    for (int i = 0; i < m_Labels.Count; i++)
                    {
                        m_Labels[i].Color = new Color(m_Labels[i].Color, m_fRotationTime * 5f);
                    }
                    m_TitleSprite.Color = new Color(m_TitleSprite.Color, m_fRotationTime * 5f);

                    // Up and down wrap over the five labels: from 4, down gives (4+1)%5 = 0; from
                    // 0, up gives 4.
                    if ((kGamePadState.IsButtonDown(Buttons.DPadDown)) || (kGamePadState.ThumbSticks.Left.Y < -0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            m_iSelectedOption = (m_iSelectedOption + 1) % m_Labels.Count;
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                        }
                    }
                    if ((kGamePadState.IsButtonDown(Buttons.DPadUp)) || (kGamePadState.ThumbSticks.Left.Y > 0.5f))
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            m_iSelectedOption--;
                            if (m_iSelectedOption < 0)
                            {
                                m_iSelectedOption = m_Labels.Count - 1;
                            }
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                        }
                    }
                    // A acts on the highlighted entry. Exit opens the marketing screen when
                    // Guide.IsTrialMode is set and quits otherwise. The other entries open their
                    // screens and reset m_fRotationTime so the new screen fades in; options and
                    // level selection also reset the index, because the field then tracks a
                    // different list.
                    if (bAPressed)
                    {
                        if (m_iSelectedOption == 4)
                        {
                            Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                            if (Guide.IsTrialMode)
                            {
                                ShowMarketing();
                                m_fRotationTime = 0f;
                            }
                            else
                            {
                                BaseGame.Instance.Exit();
                            }
                        }
                        if (m_iSelectedOption == 3)
                        {
                            ShowCredits();
                            Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                            m_fRotationTime = 0f;
                        }
                        else if (m_iSelectedOption == 1)
                        {
                            ShowHighscores();
                            Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                            m_fRotationTime = 0f;
                        }
                        else if (m_iSelectedOption == 2)
                        {
                            ShowOptions();
                            Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                            m_fRotationTime = 0f;
                            m_iSelectedOption = 0;
                        }
                        else if (m_iSelectedOption == 0)
                        {
                            ShowLevelSelection();
                            Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                            m_fRotationTime = 0f;
                            // Zeroing the location time starts the player's descent from the
                            // origin as UpdateLevelSelection raises it.
                            m_fLocationTime = 0f;
                            m_iSelectedOption = 0;
                        }

                    }
                }

                // Runs in every mode, even while the labels are hidden, so slide offsets and
                // colors keep settling.
                UpdateLabels(fDeltaSeconds);
            }
            
            return bRetVal;
        }

        /// <summary>
        /// Lays out the five main-menu labels as a column and animates the highlight. With a
        /// 1280x720 view the column starts at (512, 450) and steps 43.2 pixels: 450, 493.2, 536.4,
        /// 579.6, 622.8. The selected label pulses between grey 0.25 and white and slides up to 16
        /// pixels left at 100 pixels per second; the others ease toward grey 0.35 and slide back.
        /// </summary>
        private void UpdateLabels(float fDeltaSeconds)
        {
            // Does nothing until the scene has an owner view.
            if (m_OwnerView != null)
            {
                Vector2 fScreenCenter = new Vector2(m_OwnerView.Width >> 1, m_OwnerView.Height >> 1);

                float fX = fScreenCenter.X * 0.8f;
                float fY = fScreenCenter.Y * 1.25f;
                float fUpdateSpeedColor = fDeltaSeconds * 5f;
                float fUpdateSpeedOffset = fDeltaSeconds * 100f;
                // The pulse phase advances here only once the prompt is gone; during the prompt,
                // UpdateStart advances it instead.
                if (m_bPressStart == false)
                {
                    m_fSinOffset += 5f * fDeltaSeconds;
                }

                m_TitleSprite.Location = new Vector2(fScreenCenter.X, m_OwnerView.Viewport.TitleSafeArea.Top + 88);

                Vector3 fColor;
                for (int i = 0; i < m_Labels.Count; i++)
                {
                    fColor = m_Labels[i].Color.ToVector3();
                    if (m_iSelectedOption == i)
                    {
                        fColor = Vector3.Lerp(new Vector3(0.25f, 0.25f, 0.25f), new Vector3(1f, 1f, 1f), (float)(Math.Abs(Math.Sin(m_fSinOffset))));
                        m_Offsets[i] = MathHelper.Clamp(m_Offsets[i] - fUpdateSpeedOffset, -16f, 0f);
                    }
                    else
                    {
                        // Unselected labels move a fraction 5*dt of the way to grey 0.35 each
                        // frame, about 8% per frame at 60 fps, so a released highlight fades
                        // rather than snaps.
                        fColor = Vector3.Lerp(fColor, new Vector3(0.35f, 0.35f, 0.35f), fUpdateSpeedColor);
                        m_Offsets[i] = MathHelper.Clamp(m_Offsets[i] + fUpdateSpeedOffset, -16f, 0f);
                    }

                    // Rebuilding the color from RGB keeps the current alpha, which the main-menu
                    // branch or a Hide* method set; this method only changes the tint and
                    // position.
                    m_Labels[i].Color = new Color(new Vector4(fColor.X, fColor.Y, fColor.Z, m_Labels[i].Color.A / 255f));
                    m_Labels[i].Location = new Vector2(fX + m_Offsets[i], fY);

                    fY += m_OwnerView.Height * 0.06f;
                }
            }
        }

        /// <summary>
        /// Switches to the credits. It hides the main menu, the title and the purchase prompt, then
        /// stacks every credits entry in list order from the bottom edge of the view at half width,
        /// 32 pixels apart, with text at zero alpha. The B prompt also starts transparent and is
        /// faded in by UpdateCredits.
        /// </summary>
        private void ShowCredits()
        {
            if (m_bCredits == false)
            {
                m_SpriteX.Visible = false;
                m_BuyLabel.Visible = false;

                m_bCredits = true;

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = false;
                }
                m_TitleSprite.Visible = false;

                // Entries start at the bottom edge, so the list scrolls into view from below.
                Vector2 vDrawPos = new Vector2(m_OwnerView.Width * 0.5f, (float)m_OwnerView.Height);
                for (int i = 0; i < m_CreditLabels.Count; i++)
                {
                    m_CreditLabels[i].Visible = true;
                    if (m_CreditLabels[i] is UITextureFontLabel)
                    {
                        UITextureFontLabel kTextLabel = (UITextureFontLabel)m_CreditLabels[i];
                        kTextLabel.Color = new Color(kTextLabel.Color, 0f);
                    }

                    m_CreditLabels[i].Location = vDrawPos;
                    vDrawPos.Y += 32f;
                }

                m_BackLabel.Visible = true;
                m_BackLabel.Color = new Color(m_BackLabel.Color, 0f);
                m_SpriteB.Visible = true;
                m_SpriteB.Color = new Color(m_SpriteB.Color, 0f);

                m_OwnerView.FadeOut(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Returns from the credits: title and menu labels come back at zero alpha so the main-menu
        /// branch fades them in from m_fRotationTime, and every credits entry and the B prompt are
        /// hidden.
        /// </summary>
        private void HideCredits()
        {
            if (m_bCredits == true)
            {
                m_bCredits = false;
                m_TitleSprite.Visible = true;
                // Zero alpha here pairs with the caller resetting m_fRotationTime, so the title
                // fades in instead of popping.
                m_TitleSprite.Color = new Color(m_TitleSprite.Color, 0f);

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = true;
                    m_Labels[i].Color = new Color(m_Labels[i].Color, 0f);
                }

                for (int i = 0; i < m_CreditLabels.Count; i++)
                {
                    m_CreditLabels[i].Visible = false;
                }

                m_BackLabel.Visible = false;
                m_SpriteB.Visible = false;

                m_OwnerView.FadeIn(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Opens the highscores. It hides the menu, shows the screen's objects transparent, and
        /// fills ten rows from GameData: names as rank, dot, name, and values padded by
        /// FormatScoreString. It reads indices 0 to 9 of HighscoreNames and HighscoreValues, so
        /// both must hold at least ten entries.
        /// </summary>
        private void ShowHighscores()
        {
            if (m_bHighsocores == false)
            {
                m_SpriteX.Visible = false;
                m_BuyLabel.Visible = false;

                m_bHighsocores = true;

                m_TitleSprite.Visible = false;

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = false;
                }

                for (int i = 0; i < m_HighscoresObjects.Count; i++)
                {
                    m_HighscoresObjects[i].Visible = true;
                    if (m_HighscoresObjects[i] is UITextureFontLabel)
                    {
                        UITextureFontLabel temp = (UITextureFontLabel)m_HighscoresObjects[i];
                        temp.Color = new Color(temp.Color, 0f);
                    }
                    else if (m_HighscoresObjects[i] is UISprite)
                    {
                        UISprite temp = (UISprite)m_HighscoresObjects[i];
                        temp.Color = new Color(temp.Color, 0f);
                    }
                }

                for (int i = 0; i < m_HighscoresNames.Count; i++)
                {
                    m_HighscoresNames[i].Visible = true;
                    m_HighscoresNames[i].Color = new Color(m_HighscoresNames[i].Color, 0f);
                    // For example, rank index 2 with a stored name produces a caption starting
                    // with "3. ".
                    m_HighscoresNames[i].Caption = (i + 1).ToString() + ". " + GameData.Instance.HighscoreNames[i];

                    m_HighscoresValues[i].Visible = true;
                    m_HighscoresValues[i].Color = new Color(m_HighscoresValues[i].Color, 0f);
                    m_HighscoresValues[i].Caption = FormatScoreString(GameData.Instance.HighscoreValues[i]);
                }

                m_OwnerView.FadeOut(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Returns from the highscores, restoring the title and menu labels at zero alpha and
        /// hiding the screen's objects and all ten rows.
        /// </summary>
        private void HideHighscores()
        {
            if (m_bHighsocores == true)
            {
                m_bHighsocores = false;
                m_TitleSprite.Visible = true;
                m_TitleSprite.Color = new Color(m_TitleSprite.Color, 0f);

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = true;
                    m_Labels[i].Color = new Color(m_Labels[i].Color, 0f);
                }

                for (int i = 0; i < m_HighscoresObjects.Count; i++)
                {
                    m_HighscoresObjects[i].Visible = false;
                }

                for (int i = 0; i < m_HighscoresNames.Count; i++)
                {
                    m_HighscoresNames[i].Visible = false;
                    m_HighscoresValues[i].Visible = false;
                }

                m_OwnerView.FadeIn(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Opens the options. Unlike the highscores list, the options list does not contain the B
        /// prompt, so it is shown here separately. The bars are refreshed from the audio manager so
        /// they match the current volumes.
        /// </summary>
        private void ShowOptions()
        {
            if (m_bOptions == false)
            {
                m_SpriteX.Visible = false;
                m_BuyLabel.Visible = false;

                m_bOptions = true;

                m_TitleSprite.Visible = false;

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = false;
                }

                for (int i = 0; i < m_OptionsObjects.Count; i++)
                {
                    m_OptionsObjects[i].Visible = true;
                    if (m_OptionsObjects[i] is UITextureFontLabel)
                    {
                        UITextureFontLabel temp = (UITextureFontLabel)m_OptionsObjects[i];
                        temp.Color = new Color(temp.Color, 0f);
                    }
                    else if (m_OptionsObjects[i] is UISprite)
                    {
                        UISprite temp = (UISprite)m_OptionsObjects[i];
                        temp.Color = new Color(temp.Color, 0f);
                    }
                }

                m_BackLabel.Visible = true;
                m_BackLabel.Color = new Color(m_BackLabel.Color, 0f);
                m_SpriteB.Visible = true;
                m_SpriteB.Color = new Color(m_SpriteB.Color, 0f);

                m_MusicVolume.Caption = FormatVolumeString(Engine.Instance.AudioMgr.MusicVolume);
                m_EffectsVolume.Caption = FormatVolumeString(Engine.Instance.AudioMgr.EffectsVolume);

                m_OwnerView.FadeOut(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Returns from the options; saving of changed volumes is done by the caller in Update, not
        /// here.
        /// </summary>
        private void HideOptions()
        {
            if (m_bOptions == true)
            {
                m_bOptions = false;
                m_TitleSprite.Visible = true;
                m_TitleSprite.Color = new Color(m_TitleSprite.Color, 0f);

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = true;
                    m_Labels[i].Color = new Color(m_Labels[i].Color, 0f);
                }

                for (int i = 0; i < m_OptionsObjects.Count; i++)
                {
                    m_OptionsObjects[i].Visible = false;
                }

                m_BackLabel.Visible = false;
                m_SpriteB.Visible = false;

                m_OwnerView.FadeIn(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Opens level selection, keeping the last level viewed. Every select object is shown
        /// transparent first, and SetLevelIndex then hides whichever prompts, unlock lines or nut
        /// counts do not apply.
        /// </summary>
        private void ShowLevelSelection()
        {
            if (m_bSelectLevel == false)
            {
                m_bSelectLevel = true;

                m_TitleSprite.Visible = false;

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = false;
                }

                for (int i = 0; i < m_SelectLevelObjects.Count; i++)
                {
                    m_SelectLevelObjects[i].Visible = true;
                    if (m_SelectLevelObjects[i] is UITextureFontLabel)
                    {
                        UITextureFontLabel temp = (UITextureFontLabel)m_SelectLevelObjects[i];
                        temp.Color = new Color(temp.Color, 0f);
                    }
                    else if (m_SelectLevelObjects[i] is UISprite)
                    {
                        UISprite temp = (UISprite)m_SelectLevelObjects[i];
                        temp.Color = new Color(temp.Color, 0f);
                    }
                }

                m_BackLabel.Visible = true;
                m_BackLabel.Color = new Color(m_BackLabel.Color, 0f);
                m_SpriteB.Visible = true;
                m_SpriteB.Color = new Color(m_SpriteB.Color, 0f);

                m_OwnerView.FadeOut(Color.Black, 1f, 0.25f);

                // Must come after the visibility loop above; otherwise that loop would re-show
                // objects this call hides.
                SetLevelIndex(m_iLevelIndex);
            }
        }

        /// <summary>
        /// Returns from level selection to the main menu at zero alpha.
        /// </summary>
        private void HideLevelSelection()
        {
            if (m_bSelectLevel == true)
            {
                m_bSelectLevel = false;
                m_TitleSprite.Visible = true;
                m_TitleSprite.Color = new Color(m_TitleSprite.Color, 0f);

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = true;
                    m_Labels[i].Color = new Color(m_Labels[i].Color, 0f);
                }

                for (int i = 0; i < m_SelectLevelObjects.Count; i++)
                {
                    m_SelectLevelObjects[i].Visible = false;
                }

                m_BackLabel.Visible = false;
                m_SpriteB.Visible = false;

                // The arrows are not in m_SelectLevelObjects, so they are hidden here explicitly.
                m_LeftArrow.Visible = false;
                m_RightArrow.Visible = false;

                m_OwnerView.FadeIn(Color.Black, 1f, 0.25f);
            }
        }

        /// <summary>
        /// Opens the trial exit screen. It hides the menu, reuses m_GoLabel captioned Exit next to
        /// the A prompt, and shows the full-screen image and the B prompt, all at zero alpha. The X
        /// purchase prompt appears only for a signed-in gamer allowed to purchase content, at the
        /// same spot level selection uses.
        /// </summary>
        private void ShowMarketing()
        {
            if (m_bExitScreen == false)
            {
                m_bExitScreen = true;
                m_TitleSprite.Visible = false;

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = false;
                }

                m_GoLabel.Visible = true;
                m_GoLabel.Caption = "Exit";
                m_GoLabel.Color = new Color(m_GoLabel.Color, 0f);

                m_MarketingSprite.Visible = true;
                m_MarketingSprite.Color = new Color(Color.White, 0f);

                m_BackLabel.Visible = true;
                m_BackLabel.Color = new Color(m_BackLabel.Color, 0f);

                m_SpriteA.Visible = true;
                m_SpriteA.Color = new Color(m_SpriteA.Color, 0f);

                m_SpriteB.Visible = true;
                m_SpriteB.Color = new Color(m_SpriteB.Color, 0f);

                // The gamer lookup yields null when no gamer is signed in on the controlling pad,
                // and the prompt is then skipped.
                SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
                if ((ControllingGamer != null) && (ControllingGamer.Privileges.AllowPurchaseContent))
                {
                    m_SpriteX.Visible = true;
                    m_BuyLabel.Visible = true;

                    m_SpriteX.Color = new Color(m_SpriteX.Color, 0f);
                    m_BuyLabel.Color = new Color(m_BuyLabel.Color, 0f);

                    m_SpriteX.Location = new Vector2(
                        (m_OwnerView.Width * 0.1f) + 192f,
                        (m_OwnerView.Height * 0.85f));

                    m_BuyLabel.Location = new Vector2(m_SpriteX.Location.X + 25f, m_SpriteX.Location.Y - 4f);
                }
            }
        }

        /// <summary>
        /// Closes the exit screen. It restores m_GoLabel's "Play Level" caption, so level selection
        /// shows the right text later, and hides all prompts.
        /// </summary>
        private void HideMarketing()
        {
            if (m_bExitScreen == true)
            {
                m_bExitScreen = false;
                m_TitleSprite.Visible = true;
                m_TitleSprite.Color = new Color(m_TitleSprite.Color, 0f);

                for (int i = 0; i < m_Labels.Count; i++)
                {
                    m_Labels[i].Visible = true;
                    m_Labels[i].Color = new Color(m_Labels[i].Color, 0f);
                }

                m_GoLabel.Visible = false;
                m_GoLabel.Caption = "Play Level";

                m_BackLabel.Visible = false;
                m_SpriteA.Visible = false;
                m_SpriteB.Visible = false;
                m_MarketingSprite.Visible = false;

                m_SpriteX.Visible = false;
                m_BuyLabel.Visible = false;
            }
        }

        /// <summary>
        /// Pulses the press-start prompt: at phase pi/2 the color is white, and at 0 or pi it is
        /// grey 0.25.
        /// </summary>
        private void UpdateStart(float fDeltaSeconds)
        {
            m_fSinOffset += 5f * fDeltaSeconds;
            Vector3 fColor = Vector3.Lerp(new Vector3(0.25f, 0.25f, 0.25f), new Vector3(1f, 1f, 1f), (float)(Math.Abs(Math.Sin(m_fSinOffset))));
            m_PressStartLabel.Color = new Color(fColor);
        }

        /// <summary>
        /// Turns the player toward -95 degrees about the up axis and fades every highscores object
        /// and row in with m_fRotationTime.
        /// </summary>
        private void UpdateHighscores(float fDeltaSeconds)
        {
            m_fRotationTime = MathHelper.Clamp(m_fRotationTime + (fDeltaSeconds * 0.25f), 0f, 1f);

            PlayerController PlayerActor = m_OwnerView.World.GetPlayer(0);
            if (PlayerActor != null)
            {
                PlayerActor.Rotation = Quaternion.Slerp(PlayerActor.Rotation, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-95f)), m_fRotationTime);
            }

            for (int i = 0; i < m_HighscoresObjects.Count; i++)
            {
                if (m_HighscoresObjects[i] is UITextureFontLabel)
                {
                    UITextureFontLabel temp = (UITextureFontLabel)m_HighscoresObjects[i];
                    temp.Color = new Color(temp.Color, m_fRotationTime * 5f);
                }
                else if (m_HighscoresObjects[i] is UISprite)
                {
                    UISprite temp = (UISprite)m_HighscoresObjects[i];
                    temp.Color = new Color(temp.Color, m_fRotationTime * 5f);
                }
            }
            for (int i = 0; i < m_HighscoresNames.Count; i++)
            {
                m_HighscoresNames[i].Color = new Color(m_HighscoresNames[i].Color, m_fRotationTime * 5f);
                m_HighscoresValues[i].Color = new Color(m_HighscoresValues[i].Color, m_fRotationTime * 5f);
            }
        }

        /// <summary>
        /// Scrolls each credits entry up 48 pixels per second, turns the player toward -95 degrees,
        /// and fades the B prompt in.
        /// </summary>
        private void UpdateCredits(float fDeltaSeconds)
        {
            m_fRotationTime = MathHelper.Clamp(m_fRotationTime + (fDeltaSeconds * 0.25f), 0f, 1f);

            PlayerController PlayerActor = m_OwnerView.World.GetPlayer(0);
            if (PlayerActor != null)
            {
                PlayerActor.Rotation = Quaternion.Slerp(PlayerActor.Rotation, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-95f)), m_fRotationTime);
            }

            m_BackLabel.Color = new Color(m_BackLabel.Color, m_fRotationTime * 5f);
            m_SpriteB.Color = new Color(m_SpriteB.Color, m_fRotationTime * 5f);

            for (int i = 0; i < m_CreditLabels.Count; i++)
            {
                Vector2 fLocation = m_CreditLabels[i].Location;
                fLocation.Y -= 48f * fDeltaSeconds;
                m_CreditLabels[i].Location = fLocation;

                float fAlpha = 1f;

                // Alpha by height: entries fade in across the lower half and fade out across the
                // top quarter, and are opaque in between. On a 720-pixel view, Y 540 gives 0.5, Y
                // 270 gives 1, and Y 90 gives 0.5.
                if (fLocation.Y >= (m_OwnerView.Height * 0.5f))
                {
                    fAlpha = MathHelper.Clamp(1f - (fLocation.Y - (m_OwnerView.Height * 0.5f)) / (m_OwnerView.Height * 0.5f), 0f, 1f);
                }
                else if (fLocation.Y <= (m_OwnerView.Height * 0.25f))
                {
                    fAlpha = MathHelper.Clamp((fLocation.Y / (m_OwnerView.Height * 0.25f)), 0f, 1f);
                }
                if (m_CreditLabels[i] is UITextureFontLabel)
                {
                    UITextureFontLabel temp = (UITextureFontLabel)m_CreditLabels[i];
                    temp.Color = new Color(temp.Color, fAlpha);
                }
                else if (m_CreditLabels[i] is UISprite)
                {
                    UISprite temp = (UISprite)m_CreditLabels[i];
                    temp.Color = new Color(temp.Color, fAlpha);
                }
            }

            // Ends the credits once the last entry reaches the top. With 27 entries, the last
            // starts 832 pixels below the bottom edge, so on a 720-pixel view this takes 1552/48,
            // about 32 seconds.
            if (m_CreditLabels[m_CreditLabels.Count - 1].Location.Y <= 0f)
            {
                HideCredits();
                m_iSelectedOption = 0;
                m_fRotationTime = 0f;
                Engine.Instance.AudioMgr.PlayCue("Menu_Cancelar");
            }
        }

        /// <summary>
        /// Turns the player to -95 degrees, fades in the options objects and the B prompt, and
        /// tints the rows.
        /// </summary>
        private void UpdateOptions(float fDeltaSeconds)
        {
            m_fRotationTime = MathHelper.Clamp(m_fRotationTime + (fDeltaSeconds * 0.25f), 0f, 1f);

            PlayerController PlayerActor = m_OwnerView.World.GetPlayer(0);
            if (PlayerActor != null)
            {
                PlayerActor.Rotation = Quaternion.Slerp(PlayerActor.Rotation, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-95f)), m_fRotationTime);
            }

            m_BackLabel.Color = new Color(m_BackLabel.Color, m_fRotationTime * 5f);
            m_SpriteB.Color = new Color(m_SpriteB.Color, m_fRotationTime * 5f);

            for (int i = 0; i < m_OptionsObjects.Count; i++)
            {
                if (m_OptionsObjects[i] is UITextureFontLabel)
                {
                    UITextureFontLabel temp = (UITextureFontLabel)m_OptionsObjects[i];
                    temp.Color = new Color(temp.Color, m_fRotationTime * 5f);
                }
                else if (m_OptionsObjects[i] is UISprite)
                {
                    UISprite temp = (UISprite)m_OptionsObjects[i];
                    temp.Color = new Color(temp.Color, m_fRotationTime * 5f);
                }
            }

            float fUpdateSpeedColor = fDeltaSeconds * 5f;
            Vector3 fColor;
            for (int i = 0; i < m_OptionsLabels.Count; i++)
            {
                fColor = m_OptionsLabels[i].Color.ToVector3();
                if (m_iSelectedOption == i)
                {
                    // The selected row pulses using m_fSinOffset, which UpdateLabels advances; the
                    // other row eases to grey 0.35.
                    fColor = Vector3.Lerp(new Vector3(0.25f, 0.25f, 0.25f), new Vector3(1f, 1f, 1f), (float)(Math.Abs(Math.Sin(m_fSinOffset))));
                }
                else
                {
                    fColor = Vector3.Lerp(fColor, new Vector3(0.35f, 0.35f, 0.35f), fUpdateSpeedColor);
                }

                m_OptionsLabels[i].Color = new Color(new Vector4(fColor.X, fColor.Y, fColor.Z, m_OptionsLabels[i].Color.A / 255f));
                // Each value bar copies its label's full color, alpha included, so the bar follows
                // both the highlight and the fade.
                m_OptionsValues[i].Color = m_OptionsLabels[i].Color;
            }
        }

        /// <summary>
        /// Turns the player to 75 degrees, moves it down to -256 through SmoothStep as
        /// m_fLocationTime rises (complete after about 0.67 s), and fades in the select objects and
        /// the B prompt.
        /// </summary>
        private void UpdateLevelSelection(float fDeltaSeconds)
        {
            m_fRotationTime = MathHelper.Clamp(m_fRotationTime + (fDeltaSeconds * 0.25f), 0f, 1f);
            m_fLocationTime = MathHelper.Clamp(m_fLocationTime + (fDeltaSeconds * 1.5f), 0f, 1f);

            PlayerController PlayerActor = m_OwnerView.World.GetPlayer(0);
            if (PlayerActor != null)
            {
                PlayerActor.Rotation = Quaternion.Slerp(PlayerActor.Rotation, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(75f)), m_fRotationTime);
                PlayerActor.Location = Vector3.SmoothStep(Vector3.Zero, new Vector3(0f, -256f, 0f), m_fLocationTime);
            }

            for (int i = 0; i < m_SelectLevelObjects.Count; i++)
            {
                if (m_SelectLevelObjects[i] is UITextureFontLabel)
                {
                    UITextureFontLabel temp = (UITextureFontLabel)m_SelectLevelObjects[i];
                    temp.Color = new Color(temp.Color, m_fRotationTime * 5f);
                }
                else if (m_SelectLevelObjects[i] is UISprite)
                {
                    UISprite temp = (UISprite)m_SelectLevelObjects[i];
                    temp.Color = new Color(temp.Color, m_fRotationTime * 5f);
                }
            }

            m_BackLabel.Color = new Color(m_BackLabel.Color, m_fRotationTime * 5f);
            m_SpriteB.Color = new Color(m_SpriteB.Color, m_fRotationTime * 5f);
        }

        private void UpdateMarketing(float fDeltaSeconds)
        {
            m_fRotationTime = MathHelper.Clamp(m_fRotationTime + (fDeltaSeconds * 0.25f), 0f, 1f);

            m_BackLabel.Color = new Color(m_BackLabel.Color, m_fRotationTime * 5f);
            m_GoLabel.Color = new Color(m_GoLabel.Color, m_fRotationTime * 5f);
            m_SpriteA.Color = new Color(m_SpriteA.Color, m_fRotationTime * 5f);
            m_SpriteB.Color = new Color(m_SpriteB.Color, m_fRotationTime * 5f);
            m_MarketingSprite.Color = new Color(m_MarketingSprite.Color, m_fRotationTime * 5f);

            SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
            if ((ControllingGamer != null) && (ControllingGamer.Privileges.AllowPurchaseContent))
            {
                m_SpriteX.Color = new Color(m_SpriteX.Color, m_fRotationTime * 5f);
                m_BuyLabel.Color = new Color(m_BuyLabel.Color, m_fRotationTime * 5f);
            }
        }

        /// <summary>
        /// Stores the level and rebuilds the select screen for it: arrows, captions, which of
        /// score, unlock message and nut count appear, the icon cell, the purchase prompt, and
        /// every position. It runs on entry, on each step, and on every frame while the screen is
        /// open.
        /// </summary>
        private void SetLevelIndex(int levelIndex)
        {
            SampleGameInfo GameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            // The purchase prompt appears only in trial mode for a signed-in gamer allowed to
            // purchase content.
            bool bCanPurchase = false;
            if (BaseGame.IsTrialMode)
            {
                SignedInGamer ControllingGamer = Gamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
                if (ControllingGamer != null)
                {
                    bCanPurchase = ControllingGamer.Privileges.AllowPurchaseContent;
                }
            }

            m_iLevelIndex = levelIndex;
            // Arrows show only when a neighbor exists. With LevelCount 5, index 1 shows only the
            // right arrow and index 5 only the left one.
            m_LeftArrow.Visible = (m_iLevelIndex > 1);
            m_RightArrow.Visible = (m_iLevelIndex < GameInfo.LevelCount);

            // The caption is the index minus one, so index 1 reads "Level 0" and index 3 reads
            // "Level 2".
            m_CurrentLevelTitle.Caption = "Level " + (m_iLevelIndex - 1).ToString();

            // The nut row never shows on level 1. In trial mode it shows only for unlocked levels;
            // outside trial mode it shows on every other level. The icon follows the label.
            m_CurrentLevelNuts.Visible = ((m_iLevelIndex != 1) && ((BaseGame.IsTrialMode == false) || (GameData.IsLevelLocked(m_iLevelIndex) == false)));
            m_NutIcon.Visible = m_CurrentLevelNuts.Visible;

            Rectangle RViewport = m_OwnerView.Viewport.TitleSafeArea;
            // The icon is centered a quarter across and halfway down the title-safe area; a safe
            // area of 1152x648 at (64, 36) gives (352, 360).
            m_LevelSprite.Location = new Vector2((RViewport.Width >> 2) + RViewport.Left, (RViewport.Height >> 1) + RViewport.Top);
            m_LevelSprite.Scale = 2f;

            m_SpriteX.Visible = bCanPurchase;
            m_BuyLabel.Visible = bCanPurchase;

            m_SpriteX.Location = new Vector2(
                (m_OwnerView.Width * 0.1f) + 192f,
                (m_OwnerView.Height * 0.85f));

            m_BuyLabel.Location = new Vector2(m_SpriteX.Location.X + 25f, m_SpriteX.Location.Y - 4f);

            // Three cases. A locked level shows unlock messages instead of the score and the fixed
            // cell at (128, 0) of the icons sheet. The last level shows its description and total
            // nuts against NutsToUnlock, without a score. Any other unlocked level shows its best
            // score and its nuts out of 4.
            if (GameData.IsLevelLocked(m_iLevelIndex))
            {
                if (BaseGame.IsTrialMode)
                {
                    m_UnlockMsg1.Visible = true;
                    m_UnlockMsg2.Visible = true;
                    m_CurrentLevelScore.Visible = false;

                    m_UnlockMsg1.Caption = "This a demo. To play all the";
                    m_UnlockMsg2.Caption = "levels buy the full version.";
                    m_CurrentLevelDesc.Caption = "Level locked";

                    m_SpriteA.Visible = false;
                    m_GoLabel.Visible = false;
                    m_LevelSprite.TextureName = new ResourceName("SampleGame.Icons");
                    m_LevelSprite.SrcRectangle = new Rectangle(128, 0, 128, 128);
                }
                else
                {
                    m_UnlockMsg1.Visible = true;
                    m_UnlockMsg2.Visible = true;
                    m_CurrentLevelScore.Visible = false;

                    m_UnlockMsg1.Caption = "To unlock this level collect";
                    m_UnlockMsg2.Caption = "all the nuts from the previous levels";
                    // Outside trial mode, the nut row shows total progress against NutsToUnlock,
                    // for example "9 / 12" with 9 collected and 12 needed.
                    m_CurrentLevelNuts.Caption = GameData.GetNutCount() + " / " + GameInfo.NutsToUnlock;
                    m_CurrentLevelDesc.Caption = "Level locked";

                    m_SpriteA.Visible = false;
                    m_GoLabel.Visible = false;
                    m_LevelSprite.TextureName = new ResourceName("SampleGame.Icons");
                    m_LevelSprite.SrcRectangle = new Rectangle(128, 0, 128, 128);
                }
            }
            else if (m_iLevelIndex == GameInfo.LevelCount)
            {
                m_UnlockMsg1.Visible = false;
                m_UnlockMsg2.Visible = false;
                m_CurrentLevelScore.Visible = false;

                m_CurrentLevelNuts.Caption = GameData.GetNutCount() + " / " + GameInfo.NutsToUnlock;
                m_CurrentLevelDesc.Caption = GameInfo.GetLevelDescription(m_iLevelIndex);

                m_SpriteA.Visible = true;
                m_GoLabel.Visible = true;
                m_LevelSprite.TextureName = new ResourceName("SampleGame.Levels");
                m_LevelSprite.SrcRectangle = GameInfo.GetLevelIconRectangle(m_iLevelIndex);
            }
            else
            {
                m_UnlockMsg1.Visible = false;
                m_UnlockMsg2.Visible = false;
                // Level 1 gets no score line, matching the nut rule above.
                m_CurrentLevelScore.Visible = (m_iLevelIndex != 1);

                m_CurrentLevelScore.Caption = "Level Score: " + GameData.GetLevelBestScore(m_iLevelIndex);
                int iNutCount = GameData.GetLevelNuts(m_iLevelIndex);
                m_CurrentLevelNuts.Caption = iNutCount + " / " + 4;
                // Green once all four nuts are collected and grey otherwise, keeping the current
                // alpha so the fade-in continues: 4 gives "4 / 4" in green, 2 gives "2 / 4" in
                // grey.
                m_CurrentLevelNuts.Color = (iNutCount >= 4) ? new Color(Color.Green, m_CurrentLevelNuts.Color.A) : new Color(new Color(0.5f, 0.5f, 0.5f), m_CurrentLevelNuts.Color.A);

                m_CurrentLevelDesc.Caption = GameInfo.GetLevelDescription(m_iLevelIndex);

                m_SpriteA.Visible = true;
                m_GoLabel.Visible = true;
                m_LevelSprite.TextureName = new ResourceName("SampleGame.Levels");
                m_LevelSprite.SrcRectangle = GameInfo.GetLevelIconRectangle(m_iLevelIndex);
            }

            // Layout runs after the branches because it depends on the source rectangle they
            // chose. The title row sits at the icon's top edge: a 128-pixel cell at scale 2
            // centered at Y 360 gives 360 - 2*64 = 232.
            float fLabelY = m_LevelSprite.Location.Y - (m_LevelSprite.Scale * (m_LevelSprite.SrcRectangle.Height >> 1));
            Vector2 fScreenCenter = new Vector2(m_OwnerView.Width >> 1, m_OwnerView.Height >> 1);
            // All lines sit at the view's center X. Continuing the example, the description is at
            // 264, the score and unlock line two at 328, unlock line one at 296, the nut icon at
            // 376 with its count at 368, and the global score at 432.
            m_CurrentLevelTitle.Location = new Vector2(fScreenCenter.X, fLabelY);
            m_CurrentLevelDesc.Location = new Vector2(fScreenCenter.X, m_CurrentLevelTitle.Location.Y + 32f);
            m_CurrentLevelScore.Location = new Vector2(fScreenCenter.X, m_CurrentLevelDesc.Location.Y + 64f);

            m_UnlockMsg2.Location = m_CurrentLevelScore.Location;
            m_UnlockMsg1.Location = new Vector2(m_UnlockMsg2.Location.X, m_UnlockMsg2.Location.Y - 32f);

            m_NutIcon.Location = new Vector2(fScreenCenter.X + 16f, m_CurrentLevelScore.Location.Y + 48f);
            m_CurrentLevelNuts.Location = new Vector2(m_NutIcon.Location.X + 32f, m_NutIcon.Location.Y - 8f);

            m_PlayerGlobalScore.Location = new Vector2(fScreenCenter.X, m_CurrentLevelNuts.Location.Y + 64f);

            // Arrows sit 104 pixels above the icon center (256 in the example), 40 pixels left of
            // the title and 288 pixels right of it.
            m_LeftArrow.Location = new Vector2(m_CurrentLevelTitle.Location.X - 40f, m_LevelSprite.Location.Y - (104f));
            m_RightArrow.Location = new Vector2(m_CurrentLevelTitle.Location.X + 288f, m_LevelSprite.Location.Y - (104f));

            m_PlayerGlobalScore.Caption = "Global Score: " + GameData.GetGlobalScore();
        }

        /// <summary>
        /// Right-aligns a score to seven characters with leading spaces: 1234 gives "   1234", and
        /// -5 gets five spaces. Values of seven or more characters come back unchanged.
        /// </summary>
        public static string FormatScoreString(int scoreValue)
        {
            string scoreText = "";
            string value = scoreValue.ToString();

            int iBlanks = 7 - value.Length;
            while (iBlanks > 0)
            {
                iBlanks--;
                scoreText += " ";
            }
            scoreText += value;
            return scoreText;
        }

        /// <summary>
        /// Builds a ten-character bar rounded to the nearest tenth: 0.7 gives (int)7.5 = 7, so
        /// "IIIIIII---". A value of 0 gives all dashes and 0.95 or more gives all bars. Adding 0.5
        /// before truncating lets float drift such as 0.6999 still show 7.
        /// </summary>
        public static string FormatVolumeString(float fValue)
        {
            int iCounts = (int)(fValue * 10f + 0.5f);
            string result = "";
            for (int i = 0; i < 10; i++)
            {
                result += (i + 1 <= iCounts) ? "I" : "-";
            }
            return result;
        }

        /// <summary>
        /// Creates an orange credits heading at scale 0.8, hidden at (0, 1000) until ShowCredits
        /// positions it. Entries are appended in call order, which is the scroll order.
        /// </summary>
        private void AddCreditsTitle(string text)
        {
            UITextureFontLabel label = new UITextureFontLabel();
            label.Caption = text;
            label.Location = new Vector2(0, 1000f);
            label.CenterText = true;
            label.Color = new Color(1f, 0.5f, 0f);
            label.Visible = false;
            label.Scale = 0.8f;
            AddUIObject(label);
            m_CreditLabels.Add(label);
        }

        /// <summary>
        /// Creates a smaller WhiteSmoke credits line, hidden and appended like a heading.
        /// </summary>
        private void AddCreditsLine(string text)
        {
            UITextureFontLabel label = new UITextureFontLabel();
            label.Caption = text;
            label.Location = new Vector2(0, 1000f);
            label.CenterText = true;
            label.Color = Color.WhiteSmoke;
            label.Visible = false;
            label.Scale = 0.7f;
            AddUIObject(label);
            m_CreditLabels.Add(label);
        }

        /// <summary>
        /// Leaves press-start mode. It hides the prompt and band, shows the menu labels, sets
        /// GameStarted and initializes GameData. Update calls it for a pad with a signed-in gamer
        /// and after the warning is accepted with A; from the next frame the main-menu branch
        /// drives the labels' alpha.
        /// </summary>
        private void StartGame()
        {
            SampleGameInfo GameInfo = (SampleGameInfo)Engine.Instance.GameInfo;

            m_bPressStart = false;
            m_PressStartLabel.Visible = false;
            m_StartQuad.Visible = false;
            GameInfo.GameStarted = true;
            for (int i = 0; i < m_Labels.Count; i++)
            {
                m_Labels[i].Visible = true;
            }

            GameData.Initialize();
        }
    }
}
