/*
 * A sequence event with a single Out output. Game1 calls Raise on it while B or Escape is held,
 * and Raise fires that output.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Sequences;
using VallaDor.Objects;
using VallaDor.Objects.Components;

namespace VallaDor.Sequences
{
    public class SeqEvent_SkipRequested : SequenceEvent
    {
        public SeqEvent_SkipRequested() : base()
        {
            Caption = "Skip Requested";
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        public void Raise()
        {
            ActivateOutput(0);
        }
    }
}
