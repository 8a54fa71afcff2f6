/*
 * Sequence event with two outputs, On at index 0 and Off at index 1. RaiseOn and RaiseOff fire
 * them for whichever code detects the switch change.
 */
using VallaDor.Objects;

namespace VallaDor.Sequences
{
    /// <summary>
    /// Switch Changed Sequence Event
    /// </summary>
    public class SeqEvent_SwitchChanged : SequenceEvent
    {
        #region Constructors
        public SeqEvent_SwitchChanged()
        {
            Caption = "Switch Changed";
            m_OutputLinks.Add(CreateOutputLink("On"));
            m_OutputLinks.Add(CreateOutputLink("Off"));
        }
        #endregion

        #region Methods
        public void RaiseOn(Actor instigator)
        {
            ActivateOutput(0);
        }

        public void RaiseOff(Actor instigator)
        {
            ActivateOutput(1);
        }
        #endregion
    }
}
