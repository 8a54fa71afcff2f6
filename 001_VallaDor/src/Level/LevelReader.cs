using Microsoft.Xna.Framework.Content;

namespace VallaDor.Level
{
    public class LevelReader : ContentTypeReader<Level>
    {
        /// <summary>
        /// existingInstance is ignored: ReadData fills a new Level from the stream every time.
        /// </summary>
        protected override Level Read(ContentReader input, Level existingInstance)
        {
            Level returnValue = Level.CreateEmptyLevel();

            returnValue.ReadData(input);

            return returnValue;
        }
    }
}
