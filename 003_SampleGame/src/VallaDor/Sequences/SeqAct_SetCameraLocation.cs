/*
 * Level-sequence action that copies a path node's location and rotation onto a
 * SamplePlayerController. The first variable link must hold a player variable and the second a
 * PathNode; each empty or invalid link logs a warning. The copy happens only when both resolve,
 * and the output fires in every case.
 */
namespace VallaDor.Sequences
{
    public class SeqAct_SetCameraLocation : SequenceAction
    {
        public SeqAct_SetCameraLocation()
        {
            Caption = "Set Camera Location";

            m_InputLinks.Add(CreateInputLink("In"));

            m_OutputLinks.Add(CreateOutputLink("Out"));

            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
            m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();

            // Get player
            SampleGame.SamplePlayerController SamplePlayer = null;
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object SeqPlayer = (m_VariableLinks[0].VarObject) as SeqVar_Object;
                if (SeqPlayer is SeqVar_Player)
                {
                    // A player variable whose object is not a SamplePlayerController gives null
                    // here without a warning, so nothing is moved.
                    SamplePlayer = SeqPlayer.GetObject() as SampleGame.SamplePlayerController;
                }
                else
                {
                    Core.Log.LogWarning("SeqAct_SetCameraLocation: Variable is not a player object.");
                }
            }
            else
            {
                Core.Log.LogWarning("SeqAct_SetCameraLocation: No Player specified.");
            }

            // Get reference pathnode
            Objects.PathNode PathNode = null;
            if (m_VariableLinks[1].VarObject != null)
            {
                SeqVar_Object SeqObj = (m_VariableLinks[1].VarObject) as SeqVar_Object;
                Objects.Object Object = SeqObj.GetObject();
                if (Object != null)
                {
                    if (Object is Objects.PathNode)
                    {
                        PathNode = (Objects.PathNode)Object;
                    }
                    else
                    {
                        Core.Log.LogWarning("SeqAct_SetCameraLocation: Invalid object class.");
                    }
                }
                else
                {
                    Core.Log.LogWarning("SeqAct_SetCameraLocation: PathNode is null.");
                }
            }
            else
            {
                Core.Log.LogWarning("SeqAct_SetCameraLocation: No PathNode specified.");
            }

            // Copy location from the path node
            if ((SamplePlayer != null) && (PathNode != null))
            {
                // The values are copied once, at activation, so later movement of the node is not
                // followed.
                SamplePlayer.Location = PathNode.Location;
                SamplePlayer.Rotation = PathNode.Rotation;
            }

            // Activate ouput
            ActivateOutput(0);
        }
    }
}
