/*
 * Sequence action that acts only when its "In" link carries an impulse. It then casts player 0 to
 * SamplePlayerController, sends it to the dying state and plays its robot pawn's death cue if a
 * pawn exists.
 */
using VallaDor.Core;
using VallaDor.Sequences;

namespace SampleGame
{
    public class SeqAct_GameOver : SequenceAction
    {
        public SeqAct_GameOver()
        {
            Caption = "Game Over";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        public override void Activate()
        {
            base.Activate();

            if (m_InputLinks[0].bHasImpulse)
            {
                SamplePlayerController player = (SamplePlayerController)LevelSequence.Level.World.GetPlayer(0);
                player.GotoState(VallaDor.EName.NAME_DYING);

                if (player.Pawn != null)
                {
                    // The possessed pawn must be a BaseRobotPawn for its SoundDie cue to be read.
                    BaseRobotPawn robot = (BaseRobotPawn)player.Pawn;
                    VallaDor.Engine.Instance.AudioMgr.PlayActorCue(robot.SoundDie, player.Pawn);
                }
            }

            // Output 0 fires on every activation, whether or not the impulse check passed.
            ActivateOutput(0);
        }
    }
}
