/*
 * Sequence event with two outputs, "Player Enter" at index 0 and "Player Leave" at index 1. Each
 * Raise method activates its output by that index, so the order of the Add calls fixes the
 * mapping.
 */
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Objects;

namespace VallaDor.Sequences
{
    public class SeqEvent_ZoneTriggered : VallaDor.Sequences.SequenceEvent
    {
        public SeqEvent_ZoneTriggered()
        {
            Caption = "Zone Triggered";
            m_OutputLinks.Add(CreateOutputLink("Player Enter"));
            m_OutputLinks.Add(CreateOutputLink("Player Leave"));
        }

        public void RaisePlayerEnter(Actor instigator)
        {
            ActivateOutput(0);
        }

        public void RaisePlayerLeave(Actor instigator)
        {
            // Index 1 is the second output added, "Player Leave".
            ActivateOutput(1);
        }
    }
}
