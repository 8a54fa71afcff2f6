using System;

using VallaDor.Objects;
using VallaDor.Components;

namespace VallaDor.AnimTree
{
    /** Blends a set of nodes based on the playerstate of the owning pawn/actor */
    public class AnimNodeBlendByState : AnimNodeBlendList
    {
        /** We are overriding the child data type to have a
         *  state name */
        public class AnimNodeBlendByStateChildData : AnimNode.AnimNodeChildData
        {
            /// <summary>
            /// Seconds to blend into this child's pose when its state becomes current.
            /// </summary>
            public float BlendIn
            {
                get { return m_fBlendIn; }
                set { m_fBlendIn = value; }
            }

            public string StateName
            {
                get { return m_StateName; }
                set 
                { 
                    m_StateName = value;
                    // The cached EName is rebuilt on every set, so per-frame comparisons avoid
                    // building names.
                    m_CacheName = NameUtils.BuildName(m_StateName);
                }
            }

            // Is this the default layer for this node
            public bool IsDefault
            {
                get { return m_bIsDefault; }
                set { m_bIsDefault = value; }
            }

            // Gets state name
            public EName GetStateName()
            {
                return m_CacheName;
            }

            // Track the name of this child data
            public void UpdateName()
            {
                // if default, show 'default', otherwise name
                m_Name = m_bIsDefault  ?
                     "Default" : m_StateName;
            }

            // Blend in seconds for this animation
            // to take effect
            private float m_fBlendIn = 0.2f;
            private string m_StateName = "";

            // Internal name used in the code
            private EName m_CacheName = EName.NAME_NONE;

            private bool m_bIsDefault;
        }

        // ~class AnimNodeBlendByStateChildData

        public override Type AnimNodeChildDatatype
        {
            // Gets the type of child structure used
            // by this node
            get { return typeof (AnimNodeBlendByStateChildData); }
        }

        // Get the current active child
        public new int ActiveChild
        {
            get { return m_CurrentActiveChild; }

            // Sets the current active child
            set { SetActiveChild(value, 0.5f); }
        }

        // Use the state of the currently controlled controller
        public bool UseControllerState
        {
            get { return m_bUseControllerState; }
            set { m_bUseControllerState = value; }
        }

        // Use this state for editor
        public string PreviewState
        {
            get { return m_ePreviewState.ToString(); }
            set { m_ePreviewState = NameUtils.BuildName(value); }
        }

        // Preview state to use in the editor
        protected EName m_ePreviewState = EName.NAME_NONE;
        // Use actor state or controller state
        protected bool m_bUseControllerState;

        public AnimNodeBlendByState()
        {
            m_Name = "AnimNodeBlendByState";

            // Create the 'default' child data
            AnimNodeBlendByStateChildData d = new AnimNodeBlendByStateChildData();
            // Slot 0 is the default output. Update falls back to it only while it is still flagged
            // IsDefault.
            d.IsDefault = true;
            d.UpdateName();
            m_Childs.Add(d);
        }

        // This node will blend its childs based upon
        // the state of its owning pawn or controller
        public override void Update(TimeSpan DeltaTime)
        {
            // Check the current state of the pawn
            // based on this, animate its meshes accordingly

            // Check if we have an animset for the current state
            EName currState = GetCurrentState();

            int i = 0;
            AnimNodeBlendByStateChildData activeChild = null;

            // The first child whose state matches wins, so duplicate state names after the first
            // are never chosen.
            foreach (AnimNodeBlendByStateChildData child in m_Childs)
            {
                if (child.GetStateName() == currState)
                {
                    // Record the child matching the current state
                    activeChild = child;

                    // Remember the last state so we don't keep overwriting it.
                    if (m_CurrentActiveChild != i)
                    {
                        // The blend time comes from the incoming child, not the outgoing one.
                        SetActiveChild(i, child.BlendIn);
                    }

                    // Found the current state in the list of anim states,
                    // blend from the previous state to this state
                    break;
                }

                i++;
            }

            // Reset active state
            if (activeChild == null)
            {
                // Falls back to the default child with its blend-in time. Otherwise it snaps to
                // slot 0 with no blend.
                if (m_CurrentActiveChild != 0 && m_Childs.Count > 0 && 
                    ((AnimNodeBlendByStateChildData)m_Childs[0]).IsDefault)
                {
                    // Get default child data
                    AnimNodeBlendByStateChildData child = 
                        (AnimNodeBlendByStateChildData)m_Childs[0];

                    SetActiveChild(0, child.BlendIn);
                }
                else if (m_CurrentActiveChild != -1)
                {
                    SetActiveChild(0, 0.0f);
                }
            }

            // Called last so the blend timer and transform cache reflect any switch made above
            // during this frame.
            base.Update(DeltaTime);
        }

        // Adds a child list item
        public override void AddOutput()
        {
            // Create a new child data struct to be added
            AnimNodeBlendByStateChildData newChild = new AnimNodeBlendByStateChildData();
            // Update its name
            newChild.Name = newChild.StateName;
            m_Childs.Add(newChild);
        }

        // Update the names of the childs dependent on the
        // index of the item.  They can't use a unique identifier
        // since it will be directly tied to an index for fast lookup
        // in the node's world transform method.  Anytime this structure
        // is changed, we have to update the names of the childs if they
        // are using a counting index for their name
        public override void UpdateChildNames()
        {
            foreach (AnimNodeBlendByStateChildData child in m_Childs)
            {
                child.UpdateName();
            }
        }

        // Gets the current state from either the owner actor
        // or controller
        public virtual EName GetCurrentState()
        {
            // In the editor there is no owning actor to query, so the preview state drives the
            // blend.
            if (Engine.Instance.IsEditor)
            { 
                return m_ePreviewState;
            }

            // During Update, this node has to use either
            // the owning actor's state, or the controllers most recent
            // state.  Difference is the controller changes to
            // account for the events it missed, i.e. Falling, Landing
            // Firing.

            // If we are using the controller's state, use that state
            // to update the animations
            Actor owner = m_AnimTree.OwnerComponent.Owner;
            // Falls back to the actor's own state when the owner is not a Pawn or has no
            // controller.
            if (m_bUseControllerState && owner is Pawn)
            {
                Pawn pawn = (Pawn)owner;

                if (pawn.Controller != null)
                {
                    return pawn.Controller.CurrentStateName;
                }
            }

            // Use the actor state
            return owner.CurrentStateName;
        }
    } // ~AnimNodeBlendByState
} // ~VallaDor.AnimTree
