/*
 * Sequence action with two outputs that fires one of them with equal odds on each activation;
 * Random.Next(2) returns 0 or 1, matching the output indices.
 */
using System;

using VallaDor.Sequences;

namespace SampleGame
{
    public class SeqAct_Rand2 : SequenceAction
    {
        public SeqAct_Rand2()
        {
            Caption = "Random 2";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out 1"));
            m_OutputLinks.Add(CreateOutputLink("Out 2"));
        }

        public override void Activate()
        {
            base.Activate();
            Random RndGen = new Random();
            ActivateOutput(RndGen.Next(2));
        }
    }
}
