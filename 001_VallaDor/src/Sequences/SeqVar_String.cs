namespace VallaDor.Sequences
{
    /// <summary>
    /// Variable holding a string
    /// </summary>
    public class SeqVar_String : SequenceVariable
    {
        #region Members

        /// <summary>
        /// Holds the value
        /// </summary>
        protected string m_Value = "";

        #endregion

        #region Properties

        /// <summary>
        /// The string
        /// </summary>
        public string ValueString
        {
            get { return m_Value; }
            set 
            {
                m_Value = value;
                // The caption mirrors the value, so the node shows its text. Setting null leaves
                // both null.
                Caption = m_Value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SeqVar_String()
        {
        }

        #endregion
    }
}
