/*
 * A sequence action that, on activation, copies SampleGameInfo.LastCheckpoint into its single
 * integer variable link and then fires its single output. If no variable is linked, it logs a
 * warning and still fires the output.
 */
namespace SampleGame
{
    using System;
    using VallaDor;
    using VallaDor.Core;
    using VallaDor.Objects;
    using VallaDor.Sequences;

    /// <summary>
    /// SeqAct_GetCheckpoint class.
    /// Gets last checkpoint id.
    /// </summary>
    public class SeqAct_GetCheckpoint : SequenceAction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SeqAct_GetCheckpoint()
        {
            this.Caption = "Get Checkpoint";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));

            // This is the only variable link, so Activate reads it as index 0.
            m_VariableLinks.Add(CreateVariableLink("Checkpoint Id", typeof(SeqVar_Integer), true));
        }

        /// <summary>
        /// Action activation.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (m_VariableLinks[0].VarObject != null)
            {
                // The linked variable is cast to SeqVar_Integer, matching the type given when the
                // link was created.
                SeqVar_Integer IntVar = (SeqVar_Integer)m_VariableLinks[0].VarObject;
                SampleGameInfo sampleGameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
                IntVar.ValueInteger = sampleGameInfo.LastCheckpoint;
            }
            else
            {
                Log.LogWarning("SeqAct_GetCheckpoint: No variable specified.");
            }

            // The output fires whether or not a variable was linked, so the sequence always
            // continues.
            this.ActivateOutput(0);
        }
    }
}
