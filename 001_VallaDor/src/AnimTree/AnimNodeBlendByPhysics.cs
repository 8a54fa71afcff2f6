/*
 * Selects one child animation per physics mode of the owning actor and blends to it. The
 * constructor adds one child per defined Actor.EPhysics value, counting up from 0 and named after
 * that value, so a child's index equals the mode's integer. Each Update reads the current mode,
 * switches the active child when the mode's index differs, and then lets the base blend list
 * advance the blend.
 */
using System;
using VallaDor.Objects;

namespace VallaDor.AnimTree
{
    public class AnimNodeBlendByPhysics : AnimNodeBlendList
    {
        public class AnimNodeBlendByPhysicsChildData : AnimNode.AnimNodeChildData
        {
            /// <summary>
            /// Blend time passed to SetActiveChild when the physics mode switches to this child.
            /// </summary>
            private float m_fBlendIn = 0.2f;

            public float BlendIn { get { return m_fBlendIn; } set { m_fBlendIn = value; } }
        }

        protected Actor.EPhysics m_ePreviewPhysics;

        public override System.Type AnimNodeChildDatatype
        {
            get { return typeof(AnimNodeBlendByPhysicsChildData); }
        }

        /// <summary>
        /// Setting this property switches with a fixed 0.5 blend, not the child's own BlendIn.
        /// </summary>
        public int ActiveChild { get { return m_CurrentActiveChild; } set { SetActiveChild(value, 0.5f); } }
        public Actor.EPhysics PreviewPhysicsMode { get { return m_ePreviewPhysics; } set { m_ePreviewPhysics = value; } }

        public AnimNodeBlendByPhysics()
        {
            m_Name = "AnimNodeBlendByPhysics";
            // The outputs are fixed to the enum's values, so they can't be edited.
            m_bEditableOutputs = false;
            Type typePhys = typeof(Actor.EPhysics);
            // The loop stops at the first integer that Actor.EPhysics doesn't define. With values
            // 0, 1 and 2 defined it makes three children, and the (int) cast in Update then finds
            // the matching one; a gap in the enum values would leave later modes without a child.
            for (int i = 0; Enum.IsDefined(typePhys, i); i++)
            {
                AnimNodeBlendByPhysicsChildData child = new AnimNodeBlendByPhysicsChildData();
                child.Name = ((Actor.EPhysics)i).ToString();
                m_Childs.Add(child);
            }
        }

        public override void Update(TimeSpan DeltaTime)
        {
            Actor.EPhysics key = GetPhysicMode();
            int i = (int)key;
            // Switching only when the mode changes keeps a running blend from restarting every
            // frame.
            if (i != m_CurrentActiveChild)
            {
                float fBlendIn = 0.0f;
                if (i >= 0 && i < m_Childs.Count)
                {
                    fBlendIn = ((AnimNodeBlendByPhysicsChildData)m_Childs[i]).BlendIn;
                }
                else
                {
                    // A mode with no matching child turns into -1 with a zero blend time.
                    i = -1;
                }
                SetActiveChild(i, fBlendIn);
            }

            // This runs after the selection, so the base blends toward the new child in this same
            // frame.
            base.Update(DeltaTime);
        }

        protected virtual Actor.EPhysics GetPhysicMode()
        {
            if (Engine.Instance.IsEditor)
            {
                // In the editor the mode comes from PreviewPhysicsMode instead of the owner actor.
                return m_ePreviewPhysics;
            }
            else
            {
                return m_AnimTree.OwnerComponent.Owner.Physics;
            }
        }
    }
}
