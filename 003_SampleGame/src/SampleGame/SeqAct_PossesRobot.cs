/*
 * Sequence action that hands control of player 0 to the robot given on its "Robot" object
 * variable. Activate checks the variable link in three steps and logs a distinct warning when the
 * link has no variable, the variable holds null, or the object is not a BaseRobotPawn.
 * TransferToRobot runs only when both a valid pawn and a player are found. The output always
 * fires, so the sequence continues even when nothing was possessed.
 */
using System;

using VallaDor.Core;
using VallaDor.Sequences;
using VallaDor.Objects;
using SampleGame;

namespace SampleGame
{
    public class SeqAct_PossesRobot : SequenceAction
    {
        public SeqAct_PossesRobot()
        {
            Caption = "Player Possess Robot";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));

            // Variable link 0 is the one Activate reads; it must hold a SeqVar_Object for the cast
            // there to succeed.
            m_VariableLinks.Add(CreateVariableLink("Robot", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();

            BaseRobotPawn pawn = null;
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object varRobot = (SeqVar_Object)m_VariableLinks[0].VarObject;
                VallaDor.Objects.Object obj = varRobot.GetObject();
                if (obj != null)
                {
                    if (obj is BaseRobotPawn)
                    {
                        pawn = (BaseRobotPawn)obj;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_PossesRobot: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_PossesRobot: Robot is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_PossesRobot: No Robot specified.");
            }

            if (pawn != null)
            {
                // A null player is logged; a non-null controller of another type makes this cast
                // throw.
                SamplePlayerController player = (SamplePlayerController)m_LevelSequence.Level.World.GetPlayer(0);
                if (player != null)
                {
                    player.TransferToRobot(pawn);
                }
                else
                {
                    Log.LogWarning("SeqAct_PossesRobot: No player found.");
                }
            }

            ActivateOutput(0);
        }
    }
}
