/*
 * Builds the game's folder paths from the title location reported by the XNA storage container:
 * Content and Data sit directly under it, and each has its own Maps subfolder.
 */
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace VallaDor.Core
{
    public class Directories
    {
        /// <summary>
        /// Read once when the class is first used; every property below rebuilds its path from this
        /// value on each get, so no path is cached.
        /// </summary>
        public static readonly string AppBaseDirectory = StorageContainer.TitleLocation;

        public static string ContentDirectory
        {
            get
            {
                return Path.Combine(AppBaseDirectory, "Content");
            }
        }

        public static string DataDirectory
        {
            get
            {
                return Path.Combine(AppBaseDirectory, "Data");
            }
        }

        public static string MapsDataDirectory
        {
            get
            {
                return Path.Combine(DataDirectory, "Maps");
            }
        }

        public static string MapsContentDirectory
        {
            get
            {
                return Path.Combine(ContentDirectory, "Maps");
            }
        }
    }
}
