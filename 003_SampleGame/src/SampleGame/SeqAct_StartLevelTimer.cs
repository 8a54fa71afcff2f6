/*
 * Sequence action that, when its "Start" input has an impulse, starts player 0's level timer from
 * the game info's last checkpoint time. An impulse on "Stop" alone does nothing here except fire
 * the output, which fires on every activation.
 */
using VallaDor.Core;
using VallaDor.Sequences;

namespace SampleGame
{
    public class SeqAct_StartLevelTimer : SequenceAction
    {
        public SeqAct_StartLevelTimer()
        {
            Caption = "Start Level Timer";

            m_InputLinks.Add(CreateInputLink("Start"));
            m_InputLinks.Add(CreateInputLink("Stop"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        /// <summary>
        /// Notify that event has just been activated.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            if (m_InputLinks[0].bHasImpulse)
            {
                SamplePlayerController player = (SamplePlayerController)m_LevelSequence.Level.World.GetPlayer(0);
                player.StartLevelTimer(((SampleGameInfo)VallaDor.Engine.Instance.GameInfo).LastCheckpointTime);
            }
            ActivateOutput(0);
        }

    }
}
