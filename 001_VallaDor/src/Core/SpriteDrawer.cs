using System;

namespace VallaDor.Core
{
    /// <summary>
    /// Sprite drawing helper owned by one view.
    /// </summary>
    public class SpriteDrawer : IDisposable
    {
        public SpriteDrawer(View view)
        {
        }

        public void Dispose()
        {
        }
    }
}
