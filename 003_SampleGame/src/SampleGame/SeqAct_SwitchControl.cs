/*
 * A sequence action that sets IsOn on the SwitchActor bound to its Switch object variable: Turn On
 * sets it true and Turn Off sets it false. If both inputs have an impulse in the same activation,
 * Turn Off wins because it is applied second. A missing variable, a null object or an object of
 * the wrong type logs a warning and changes nothing. Out fires in every case.
 */
using VallaDor.Objects;
using VallaDor.Sequences;
using Core = VallaDor.Core;

namespace SampleGame
{
    public class SeqAct_SwitchControl : SequenceAction
    {
        public SeqAct_SwitchControl()
            : base()
        {
            Caption = "Switch Control";
            m_InputLinks.Add(CreateInputLink("Turn On"));
            m_InputLinks.Add(CreateInputLink("Turn Off"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
            m_VariableLinks.Add(CreateVariableLink("Switch", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();

            SwitchActor switchActor = null;

            //Comprobar si se ha establecido el target
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object obj = (SeqVar_Object)m_VariableLinks[0].VarObject;
                Object actor = obj.GetObject();

                //Comprobar si el target es una Switch
                if (actor != null)
                {
                    if (actor is SwitchActor)             
                        switchActor = (SwitchActor)actor;
                    else
                        Core.Log.LogWarning("SeqAct_SwitchControl: Invalid object class.");
                }
                else
                    Core.Log.LogWarning("SeqAct_SwitchControl: Switch is null.");
            }
            else
                Core.Log.LogWarning("SeqAct_SwitchControl: No switch specified.");
            
            if (switchActor != null)
            {
                if (m_InputLinks[0].bHasImpulse)
                    switchActor.IsOn = true;
                if (m_InputLinks[1].bHasImpulse)
                    switchActor.IsOn = false;
            }

            // Fires even when no switch was changed, so the sequence keeps flowing.
            ActivateOutput(0);
        }
    }
}
