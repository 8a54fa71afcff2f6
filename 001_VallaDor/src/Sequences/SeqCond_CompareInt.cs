/*
 * Branches a sequence on the order of two integer variables. Activate reads A from variable link 0
 * and B from link 1, then fires exactly one of three outputs: 0 for A = B, 1 for A > B and 2 for A
 * < B. The output order set in the constructor must match these indices.
 */
using VallaDor.Core;

namespace VallaDor.Sequences
{
	/// <summary>
	/// This action compares the contents of two int variables
	/// </summary>
	public class SeqCond_CompareInt : SequenceAction
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SeqCond_CompareInt()
		{
			this.Caption = "Compare Int";

			this.m_InputLinks.Add(this.CreateInputLink("In"));
			this.m_OutputLinks.Add(this.CreateOutputLink("A = B"));
            this.m_OutputLinks.Add(this.CreateOutputLink("A > B"));
            this.m_OutputLinks.Add(this.CreateOutputLink("A < B"));

            this.m_VariableLinks.Add(this.CreateVariableLink("A", typeof(SeqVar_Integer), false));
            this.m_VariableLinks.Add(this.CreateVariableLink("B", typeof(SeqVar_Integer), false));
		}

		/// <summary>
		/// Called when this action is activated
		/// </summary>
		public override void Activate()
		{
			base.Activate();

            // An unlinked side counts as 0 after its warning. For example, with only A linked and
            // A = 5, the test gives A > B and output 1 fires.
            int A = 0;
            int B = 0;

            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Integer SeqVarIntA = (SeqVar_Integer)m_VariableLinks[0].VarObject;
                A = SeqVarIntA.ValueInteger;
            }
            else
            {
                Log.LogWarning("SeqCond_CompareInt: No A integer specified.");
            }

            if (m_VariableLinks[1].VarObject != null)
            {
                SeqVar_Integer SeqVarIntB = (SeqVar_Integer)m_VariableLinks[1].VarObject;
                B = SeqVarIntB.ValueInteger;
            }
            else
            {
                Log.LogWarning("SeqCond_CompareInt: No B integer specified.");
            }

            // Each activation fires exactly one output. For example, A = 3 and B = 7 fail both
            // tests and reach output 2, "A < B".
            if (A == B)
            {
                ActivateOutput(0);
            }
            else if (A > B)
            {
                ActivateOutput(1);
            }
            else
            {
                ActivateOutput(2);
            }

		}
	}
}
