namespace VallaDor.UI
{
    /// <summary>
    /// Class UIEffect.
    /// </summary>
    public class UIEffect : UISprite
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UIEffect()
        {
        }
    }
}
