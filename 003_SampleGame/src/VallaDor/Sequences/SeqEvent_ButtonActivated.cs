/*
 * A sequence event with two outputs: RaiseActivate fires Activated (index 0) and RaiseDeactivate
 * fires Deactivated (index 1). The instigator argument is not passed on to either output.
 */
using VallaDor.Objects;
using VallaDor.Sequences;

namespace VallaDor.Sequences
{
    public class SeqEvent_ButtonActivated : SequenceEvent
    {
        public SeqEvent_ButtonActivated()
            : base()
        {
            Caption = "Button Activated";

            m_OutputLinks.Add(CreateOutputLink("Activated"));
            m_OutputLinks.Add(CreateOutputLink("Deactivated"));
        }

        public void RaiseActivate(Actor instigator)
        {
            ActivateOutput(0);
        }

        public void RaiseDeactivate(Actor instigator)
        {
            ActivateOutput(1);
        }
    }
}
