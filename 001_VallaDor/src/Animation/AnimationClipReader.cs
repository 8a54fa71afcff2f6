/*
 * Rebuilds an AnimationClip from compiled content by reading its name, its duration and then its
 * keyframe list. They are read in that fixed order, which must match the order in which they were
 * written.
 */
using Microsoft.Xna.Framework.Content;

namespace VallaDor.Animation
{
    public class AnimationClipReader : ContentTypeReader<AnimationClip>
    {
        protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
        {
            string Name = input.ReadString();

            System.TimeSpan Duration = input.ReadObject<System.TimeSpan>();

            System.Collections.Generic.IList<Keyframe> Keyframes = input.ReadObject<System.Collections.Generic.IList<Keyframe>>();

            return new AnimationClip(Name, Duration, Keyframes);
        }
    }
}
