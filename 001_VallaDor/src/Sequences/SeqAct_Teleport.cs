/*
 * A sequence action that, when its input fires, moves a target to a path node's location and
 * rotation, then fires its single output in every case. The constructor fixes the order of the
 * variable links, with Target at index 0 and PathNode at index 1. Activate reads the links by
 * those positions.
 */
using System;

using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace VallaDor.Sequences
{
    public class SeqAct_Teleport : SequenceAction
    {
        public SeqAct_Teleport()
        {
            Caption = "Teleport";
            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
            // Activate uses indices 0 and 1 directly, so these two links must stay in this order.
            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
            m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            // Runs the base behaviour first, which may log this action's comment.
            base.Activate();

            PathNode pNode = null;
            // Each way the path node can fail to resolve logs a warning and leaves pNode null,
            // which skips the move.
            if (m_VariableLinks[1].VarObject != null)
            {
                SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[1].VarObject;
                Objects.Object targetPathNode = objVar.GetObject();
                if (targetPathNode != null)
                {
                    if (targetPathNode is PathNode)
                    {
                        pNode = (PathNode)targetPathNode;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_Teleport: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_Teleport: PathNode is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_Teleport: No PathNode specified.");
            }

            if (pNode != null)
            {
                if (m_VariableLinks[0].VarObject != null)
                {
                    Objects.Object target = null;
                    SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
                    // Player variables hold a controller, so the controller's pawn is moved rather
                    // than the controller itself.
                    if (objVar is SeqVar_Player)
                    {
                        PlayerController player = (PlayerController)objVar.GetObject();
                        if (player != null)
                        {
                            player.Pawn.Teleport(pNode.Location, pNode.Rotation);
                        }
                    }
                    else
                    {
                        target = objVar.GetObject();
                        // A target that is not an Actor is left where it is, and no warning is
                        // logged.
                        if (target is Actor)
                        {
                            Actor actor = (Actor)target;
                            actor.Teleport(pNode.Location, pNode.Rotation);
                        }
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_Teleport: No object specified.");
                }
            }

            // Fires even when nothing was teleported, so the sequence keeps running after a
            // warning.
            ActivateOutput(0);
        }
    }
}
