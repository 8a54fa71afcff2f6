using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace VallaDor.Animation
{
    /// <summary>
    /// Clips is get-only, so callers add clips to the existing list.
    /// </summary>
    public class AnimationSetData
    {
        private string m_PreviewSkeletalMesh;
        public string PreviewSkeletalMesh { get { return m_PreviewSkeletalMesh; } set { m_PreviewSkeletalMesh = value; } }

        private List<AnimationClip> m_Clips = new List<AnimationClip>();
        public List<AnimationClip> Clips { get { return m_Clips; } }
    }

    /// <summary>
    /// Always builds a new AnimationSet and lets it read its own data from the content stream.
    /// </summary>
    public class AnimationSetReader : ContentTypeReader<AnimationSet>
    {
        protected override AnimationSet Read(ContentReader input, AnimationSet existingInstance)
        {
            AnimationSet set = new AnimationSet();
            set.ReadData(input);
            return set;
        }
    }
}
