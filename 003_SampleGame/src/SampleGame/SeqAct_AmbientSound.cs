/*
 * Level-sequence action that starts the ambient sound named by SoundName on its Play input and
 * stops ambient sound on its Stop input. If both inputs carry an impulse it plays and then stops.
 * Its single output fires on every activation.
 */
using VallaDor.Sequences;

namespace SampleGame
{
    public class SeqAct_AmbientSound : VallaDor.Sequences.SequenceAction
    {
        #region Properties

        public string SoundName { get { return m_SoundName; } set { m_SoundName = value; } }

        #endregion Properties

        protected string m_SoundName = "AmbientLoop";

        public SeqAct_AmbientSound()
        {
            Caption = "Ambient Sound";

            m_InputLinks.Add(CreateInputLink("Play"));
            m_InputLinks.Add(CreateInputLink("Stop"));

            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        public override void Activate()
        {
            base.Activate();

            if (m_InputLinks[0].bHasImpulse)
            {
                VallaDor.Engine.Instance.AudioMgr.PlayAmbientSound(m_SoundName);
            }

            if (m_InputLinks[1].bHasImpulse)
            {
                VallaDor.Engine.Instance.AudioMgr.StopAmbientSound();
            }

            // Activate ouput
            ActivateOutput(0);
        }
    }
}
