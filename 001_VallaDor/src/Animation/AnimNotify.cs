/*
 * Base event attached to an animation clip: Time marks its moment, and OnNotify does nothing
 * unless a subclass overrides it.
 */
namespace VallaDor.Animation
{
    public class AnimNotify
    {
        protected float m_fTime;

        public float Time { get { return m_fTime; } set { m_fTime = value; } } 
        public AnimNotify() { }

        public virtual void OnNotify(VallaDor.Objects.Components.SkeletalMeshComponent ownerComp) { }
    }
}
