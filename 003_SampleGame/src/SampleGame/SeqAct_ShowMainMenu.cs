/*
 * A sequence action that, when its Show input has an impulse, opens a MainMenu scene sized to
 * player 0's view. The Out link fires on every activation.
 */
using VallaDor;
using VallaDor.Objects;
using VallaDor.Sequences;
using VallaDor.UI;

namespace SampleGame
{
    public class SeqAct_ShowMainMenu : SequenceAction
    {
        public SeqAct_ShowMainMenu()
            : base()
        {
            Caption = "Show Main Menu";
            m_InputLinks.Add(CreateInputLink("Show"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        public override void Activate()
        {
            base.Activate();

            // This placeholder is replaced by the out argument of TryGetValue below.
            LocalPlayer player = new LocalPlayer();
            SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            // The menu fills player 0's whole view; without a local player 0 no menu is opened.
            m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player);

            if (m_InputLinks[0].bHasImpulse && player.View != null)
            {
                MainMenu scene = new MainMenu(player.View.Width, player.View.Height);
                player.View.OpenUIScene(scene);
            }

            // Out fires even when no menu was opened.
            ActivateOutput(0);
        }
    }
}
