/*
 * Sequence action with Enable and Disable inputs that turns a player controller's input on or off.
 * The Target variable must be a player variable, otherwise a warning is logged. The single output
 * fires on every activation, whether or not anything changed.
 */
using VallaDor.Core;

namespace VallaDor.Sequences
{
    public class SeqAct_EnableInput : SequenceAction
    {
        public SeqAct_EnableInput()
        {
            Caption = "Enable Input";

            m_InputLinks.Add(CreateInputLink("Enable"));
            m_InputLinks.Add(CreateInputLink("Disable"));
            m_OutputLinks.Add(CreateOutputLink("Out"));

            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();
            // Variable link 0 is the Target link created in the constructor.
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object seqVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
                if (seqVar is SeqVar_Player)
                {
                    // The cast throws if the player variable holds something other than a
                    // PlayerController.
                    Objects.Controllers.PlayerController PC = (Objects.Controllers.PlayerController)seqVar.GetObject();
                    if (PC != null)
                    {
                        // With both impulses at once, input is enabled and then disabled, so it
                        // ends disabled.
                        if (m_InputLinks[0].bHasImpulse) PC.EnableInput();
                        if (m_InputLinks[1].bHasImpulse) PC.DisableInput();
                    }                    
                }
                else
                    Log.LogWarning("SeqAct_EnableInput: Variable is not a player object.");

            }
            else
                Log.LogWarning("SeqAct_EnableInput: No Player specified.");

            // Output 0 fires even after a warning.
            ActivateOutput(0);
        }
    }
}
