/*
 * Holds a skeleton's bind pose, its inverse bind pose and its bone hierarchy exactly as given to
 * the constructor. The lists are stored as references, not copies, so a caller who changes them
 * later changes what the properties return.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VallaDor.Animation
{
	public class SkinningData
	{
        protected IList<Matrix> m_BindPose;
        protected IList<Matrix> m_InverseBindPose;
        protected IList<int> m_SkeletonHierarchy;

        public IList<Matrix> BindPose { get { return m_BindPose; } }
        public IList<Matrix> InverseBindPose { get { return m_InverseBindPose; } }
        public IList<int> SkeletonHierarchy { get { return m_SkeletonHierarchy; } }
        
        public SkinningData(IList<Matrix> bindPose, IList<Matrix> inverseBindPose, IList<int> skeletonHierarchy)
        {
            m_BindPose = bindPose;
            m_InverseBindPose = inverseBindPose;
            m_SkeletonHierarchy = skeletonHierarchy;
        }
	}
}
