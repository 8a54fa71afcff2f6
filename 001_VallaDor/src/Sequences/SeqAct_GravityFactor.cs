using VallaDor.Core;

namespace VallaDor.Sequences
{
    /// <summary>
    /// This action allows for the setting of the current levels gravity
    /// factor 
    /// </summary>
    public class SeqAct_GravityFactor : SequenceAction
    {
        #region Members

        /// <summary>
        /// Gravity factor for the current level.  
        /// </summary>
        protected float m_fGravityFactor = 1.0f;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the gravity factor for the current level
        /// </summary>
        public float GravityFactor
        {
            // The value is applied only when the action activates, not when it is set. The default
            // of 1 is written as given.
            get { return m_fGravityFactor; }
            set { m_fGravityFactor = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
		/// Constructor
		/// </summary>
        public SeqAct_GravityFactor()
		{
            this.Caption = "Gravity Factor";

            this.m_InputLinks.Add(this.CreateInputLink("In"));
            this.m_OutputLinks.Add(this.CreateOutputLink("Out"));
		}

        #endregion

        #region Methods

        /// <summary>
        /// Called when this action is activated
        /// </summary>
		public override void Activate()
		{
			base.Activate();

            // This sets an engine-wide value, so it lasts beyond this level until something else
            // sets it.
            Engine.Instance.GravityFactor = m_fGravityFactor;

			ActivateOutput(0);
		}

        #endregion
    }
}
