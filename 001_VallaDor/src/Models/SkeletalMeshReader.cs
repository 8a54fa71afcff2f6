/*
 * Turns a skeletal mesh asset from the content pipeline into a new SkeletalMesh by letting the
 * mesh read its own data.
 */
using Microsoft.Xna.Framework.Content;

namespace VallaDor.Models
{
    public class SkeletalMeshReader : ContentTypeReader<SkeletalMesh>
    {
        protected override SkeletalMesh Read(ContentReader input, SkeletalMesh existingInstance)
        {
            // A new mesh is always built, even when an existing instance is passed in.
            SkeletalMesh skeletalmesh = new SkeletalMesh();
            skeletalmesh.ReadData(input);
            return skeletalmesh;
        }
    }
}
