/*
 * Sequence action with Show and Hide inputs that opens or closes an intro HUD scene on player 0's
 * view. The scene is stored in SampleGameInfo.IntroHUD so that a later Hide activation can find
 * and close it, and the Out link fires on every path.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Core;
using VallaDor.UI;
using VallaDor.Sequences;
using VallaDor.Objects;

namespace SampleGame
{
    public class SeqAct_ShowIntroHUD : SequenceAction
    {
        private bool m_bShowSkipMsg = true;
        public bool ShowSkipMsg
        {
            get { return m_bShowSkipMsg; }
            set { m_bShowSkipMsg = value; }
        }

        public SeqAct_ShowIntroHUD()
        {
            Caption = "Show Intro HUD";
            // Activate reads the inputs by index, so Show must stay at 0 and Hide at 1.
            m_InputLinks.Add(CreateInputLink("Show"));
            m_InputLinks.Add(CreateInputLink("Hide"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        override public void Activate()
        {
            base.Activate();
            LocalPlayer lp = new LocalPlayer();

            SampleGameInfo GameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            // lp is left with a null View if player 0 has no local player entry; nothing is then
            // shown or hidden.
            m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out lp);
            if (lp.View == null)
            {
                ActivateOutput(0);
                return;
            }
            // Each Show builds a new scene and copies ShowSkipMsg into it before opening it.
            if (m_InputLinks[0].bHasImpulse)
            {
                GameInfo.IntroHUD = new UISceneIntroHUD();
                GameInfo.IntroHUD.ShowSkip = ShowSkipMsg;
                lp.View.OpenUIScene(GameInfo.IntroHUD);
            }

            // Hide does nothing unless a scene is stored; if both inputs fire together the scene
            // is opened and then closed in the same call.
            if (m_InputLinks[1].bHasImpulse && GameInfo.IntroHUD != null)
            {
                lp.View.CloseUIScene(GameInfo.IntroHUD);
                GameInfo.IntroHUD.Dispose();
                GameInfo.IntroHUD = null;
            }

            ActivateOutput(0);
        }
    }
}
