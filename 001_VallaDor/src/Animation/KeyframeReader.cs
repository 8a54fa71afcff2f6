/*
 * Rebuilds one Keyframe from compiled content by reading its bone index, its time and its
 * transform matrix, in the same order in which they were written.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using VallaDor.Math;

namespace VallaDor.Animation
{
    public class KeyframeReader : ContentTypeReader<Keyframe>
    {
        protected override Keyframe Read(ContentReader input, Keyframe existingInstance)
        {
            int Bone = input.ReadObject<int>();

            System.TimeSpan Time = input.ReadObject<System.TimeSpan>();

            Matrix Transform = input.ReadObject<Matrix>();

            return new Keyframe(Bone, Time, Transform);
        }
    }
}
