namespace SampleGame
{
    /// <summary>
    /// Unit conversions for values written in centimetres.
    /// </summary>
    public static class UnitExtensions
    {
        public static float CmsToInches(this float cms)
        {
            return cms / 2.54f;
        }
    }
}
