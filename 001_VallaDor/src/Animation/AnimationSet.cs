using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using VallaDor.Core;

namespace VallaDor.Animation
{
    /// <summary>
    /// A resource holding named animation clips, together with the notifies each clip fires.
    /// </summary>
    public class AnimationSet : Resource
    {
        private List<AnimationClip> m_Clips = new List<AnimationClip>();

        /// <summary>
        /// The clips in the order they were read.
        /// </summary>
        public List<AnimationClip> Clips
        {
            get { return m_Clips; }
        }

        /// <summary>
        /// Returns the first clip with the given name, or null when the set has none.
        /// </summary>
        public AnimationClip GetAnimation(string name)
        {
            foreach (AnimationClip clip in m_Clips)
            {
                if (clip.Name == name)
                    return clip;
            }
            return null;
        }

        /// <summary>
        /// Drops the clips; a second call finds nothing left to drop.
        /// </summary>
        public override void Dispose()
        {
            m_Clips.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Reads the file's data. Layout:
        ///   Int32 discarded (size placeholder)
        ///   Int32 clipCount ; {
        ///       ReadObject&lt;AnimationClip&gt; (AnimationClipReader: String name ; TimeSpan duration ; IList&lt;Keyframe&gt;)
        ///       Int32 notifyCount ; { String notifyTypeAQN ; Int32 propCount ;
        ///                             { String name ; String typeAQN ; String value } * propCount } * notifyCount
        ///   } * clipCount
        /// Each notify (an AnimNotify subclass, e.g. AnimNotify_FootStep with Time and FootId) is
        /// built with its parameterless constructor and added to its clip's Notifications.
        /// </summary>
        /// <param name="input">The content reader.</param>
        internal void ReadData(ContentReader input)
        {
            // The size field is read only to move past it.
            Int32 FileSize = input.ReadInt32();

            int ClipCount = input.ReadInt32();
            for (int i = 0; i < ClipCount; ++i)
            {
                AnimationClip Clip = input.ReadObject<AnimationClip>();

                int NotifyCount = input.ReadInt32();
                for (int j = 0; j < NotifyCount; ++j)
                {
                    string typeName = input.ReadString();
                    Type type = Type.GetType(typeName);
                    if (type == null)
                        throw new System.ApplicationException("Anim notify class: " + typeName + " not found.");
                    AnimNotify Notify = (AnimNotify)Activator.CreateInstance(type);

                    int PropertiesCount = input.ReadInt32();
                    for (int k = 0; k < PropertiesCount; ++k)
                    {
                        string propName = input.ReadString();
                        string propTypeName = input.ReadString();
                        string valStr = input.ReadString();

                        VallaDor.Core.Serialization.AssignObjectProperty(Notify, propName, propTypeName, valStr);
                    }
                    Clip.Notifications.Add(Notify);
                }
                m_Clips.Add(Clip);
            }
        }

        /// <summary>
        /// Loads an animation set through the content pipeline and initialises it as a resource;
        /// null when loading or Init fails.
        /// </summary>
        public static AnimationSet CreateAnimationSet(ResourceName resname)
        {
            AnimationSet set = Engine.Instance.LoadAsset<AnimationSet>(resname.LoadPath);

            if (set != null && set.Init(resname)) return set;
            return null;
        }
    }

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
