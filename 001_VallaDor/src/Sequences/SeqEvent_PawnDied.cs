/*
 * A sequence event with one output link named Out, which Raise activates at index 0.
 */
namespace VallaDor.Sequences
{
    /// <summary>
    /// Raised when a Pawn dies.
    /// </summary>
    public class SeqEvent_PawnDied : SequenceEvent
    {
        public SeqEvent_PawnDied()
        {
            Caption = "Pawn Died";
            this.m_OutputLinks.Add(CreateOutputLink("Out"));
        }
        public void Raise()
        {
            ActivateOutput(0);
        }
    }
}
