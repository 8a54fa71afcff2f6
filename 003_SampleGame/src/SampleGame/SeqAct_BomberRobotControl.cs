/*
 * A sequence action that turns a bomber robot's bomb throwing on or off, depending on which input
 * link received an impulse. The constructor builds two inputs, one output and one object variable
 * link. Activate resolves that variable to a BomberRobotPawn, logging a warning for each way the
 * lookup can fail, then sets CanThrowBombs and fires the single output whether or not a robot was
 * found.
 */
using System;

using Engx = VallaDor;
using VallaDor;

using SampleGame;

namespace SampleGame
{
    public class SeqAct_BomberRobotControl : Engx.Sequences.SequenceAction
    {
        public SeqAct_BomberRobotControl()
            : base()
        {
            Caption = "Bomber Robot Control";

            m_InputLinks.Add(CreateInputLink("Enable Bombs"));
            m_InputLinks.Add(CreateInputLink("Disable Bombs"));

            m_OutputLinks.Add(CreateOutputLink("Out"));

            // This is index 0 in m_VariableLinks, and Activate reads it by that position.
            m_VariableLinks.Add(CreateVariableLink("Bomber", typeof(Engx.Sequences.SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();

            BomberRobotPawn robot = null;

            if (m_VariableLinks[0].VarObject != null)
            {
                Engx.Sequences.SeqVar_Object varActor = (Engx.Sequences.SeqVar_Object)m_VariableLinks[0].VarObject;
                Engx.Objects.Object obj = varActor.GetObject();
                if (obj != null)
                {
                    if (obj is BomberRobotPawn)
                    {
                        robot = (BomberRobotPawn)obj;
                    }
                    else
                    {
                        VallaDor.Core.Log.LogWarning("SeqAct_BomberRobotControl: Invalid object class.");
                    }
                }
                else
                {
                    VallaDor.Core.Log.LogWarning("SeqAct_BomberRobotControl: Robot is null.");
                }
            }
            else
            {
                VallaDor.Core.Log.LogWarning("SeqAct_BomberRobotControl: No Robot specified.");
            }

            if (robot != null)
            {
                if (m_InputLinks[0].bHasImpulse)
                {
                    robot.CanThrowBombs = true;
                }

                // This is checked after the enable link, so if both inputs carry an impulse in the
                // same activation, disable wins and CanThrowBombs ends up false.
                if (m_InputLinks[1].bHasImpulse)
                {
                    robot.CanThrowBombs = false;
                }
            }

            ActivateOutput(0);
        }
    }
}
