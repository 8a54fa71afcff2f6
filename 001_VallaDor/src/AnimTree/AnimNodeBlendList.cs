using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace VallaDor.AnimTree
{
    /// <summary>
    /// Switches its output between children, cross-fading from the previously active child to the
    /// new one over a blend time.
    /// </summary>
    public class AnimNodeBlendList : AnimNode
    {
        public int ActiveChild
        {
            // Get the current active child
            get { return m_CurrentActiveChild; }

            // Sets the current active child
            set { SetActiveChild(value, 0.5f); }
        }

        // Does the active child play automatically
        public bool PlayActiveChild
        {
            get { return m_bPlayActiveChild; }
            set { m_bPlayActiveChild = value; }
        }

        // Current active child
        protected int m_CurrentActiveChild;

        /// <summary>
        /// Starts at -1 so no child receives the fading-out weight before the first switch.
        /// </summary>
        protected int m_LastActiveChild = -1;

        // Does the active child play
        protected bool m_bPlayActiveChild;

        // Time it takes to blend the current active child with the last active child
        // if this child blends to the last active
        protected float m_fBlendTime;

        // How much more time to the full blend
        protected float m_fBlendTimeToGo;

        // Caches the world transforms
        protected Matrix[] m_WorldTransforms = null;

        public AnimNodeBlendList()
        {
            m_Name = "AnimNodeBlendList";

            // Able to add outputs in the gui
            m_bEditableOutputs = true;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        // Sets the current active child and
        // blends from the last active child to this child
        // over the specified BlendTime
        public void SetActiveChild(int index, float fBlendTime)
        {
            // Re-selecting the current child is ignored, so its running blend is not restarted.
            if (index != m_CurrentActiveChild)
            {
                // Save the last active child
                m_LastActiveChild = m_CurrentActiveChild;
                m_CurrentActiveChild = index;

                // Record the amount of time that it takes to get to us
                m_fBlendTime = fBlendTime;
                // With a blend time of 0, the time-to-go is not positive, so the new child takes
                // full weight immediately and the division by m_fBlendTime is never reached.
                m_fBlendTimeToGo = m_fBlendTime;
                
                // Start this child node if flagge to do so
                if (m_bPlayActiveChild && 
                    (m_CurrentActiveChild >= 0 && m_CurrentActiveChild < m_Childs.Count))
                {
                    AnimNodeChildData cData = m_Childs[m_CurrentActiveChild];
                    if (cData.Node != null)
                    { 
                        cData.Node.Play();
                    }
                }
            }
        }
        // Called from an Update loop by the AnimTree
        public override void Update(TimeSpan DeltaTime)
        {
            base.Update(DeltaTime);

            // Record down how much time is left
            if (m_fBlendTimeToGo > 0.0f)
            {
                // Can go negative. Every reader checks for > 0, so a negative value means the
                // blend is complete.
                m_fBlendTimeToGo -= (float)DeltaTime.TotalSeconds;
            }

            // Invalidate cached world transforms
            m_WorldTransforms = null;
        }

        // Gets the transform this node
        public override Matrix[] GetWorldTransforms()
        {
            // Rebuild transforms if dirty
            if (m_WorldTransforms == null)
            {
                BuildWorldTransforms();
            }

            return m_WorldTransforms;
        }

        // Adds an output
        public override void AddOutput()
        {
            AnimNodeChildData nChild = (AnimNodeChildData)Activator.CreateInstance(AnimNodeChildDatatype);
            // Names count from 1. For example, the third output added becomes "Child 3".
            nChild.Name = "Child " + (m_Childs.Count + 1);
            m_Childs.Add (nChild);
        }

        public override void UpdateWeight(float fWeight)
        {
            m_fWeight = fWeight;

            // Calculate the weight applied to the active and the last active

            // Update the weights of the childs with
            // the new weight
            float tNorm = m_fBlendTimeToGo>0.0f ? (1.0f-(m_fBlendTimeToGo/m_fBlendTime)):1.0f;

            int i = 0;
            foreach (AnimNodeChildData c in m_Childs)
            {
                // continue if no node is attached to it
                if (c.Node == null)
                {
                    // The index still advances for empty slots, so i stays equal to the position
                    // in m_Childs.
                    i++;
                    continue;
                }

                if (i == m_CurrentActiveChild)
                {
                    c.Node.UpdateWeight(fWeight*((tNorm)));
                }
                else if (i == m_LastActiveChild)
                {
                    c.Node.UpdateWeight(fWeight*(1-tNorm));
                }
                i++;
            }
            
        }

        /// <summary>
        /// Uses the same split as UpdateWeight, so the value shown for an output matches what its
        /// child receives.
        /// </summary>
        public override float GetOutputWeight(int index)
        {
            if (index == m_CurrentActiveChild)
            {
                float tNorm = m_fBlendTimeToGo>0.0f ? (1.0f-(m_fBlendTimeToGo/m_fBlendTime)):1.0f;
                return m_fWeight*(tNorm);
            }

            if (index == m_LastActiveChild)
            {
                float tNorm = m_fBlendTimeToGo>0.0f ? (1.0f-(m_fBlendTimeToGo/m_fBlendTime)):1.0f;
                return m_fWeight*(1-tNorm);
            }

            return 0;
        }

        // Rebuilds the world transforms for this node
        private void BuildWorldTransforms()
        {
            // Invalidate the cached transforms
            m_WorldTransforms = null;

            // Do we have a node to blend from
            if (m_CurrentActiveChild >= 0 && m_CurrentActiveChild < m_Childs.Count)
            {
                // Out-of-range or empty active slots leave m_WorldTransforms null, so callers must
                // handle a null pose.
                AnimNode childNode = m_Childs[m_CurrentActiveChild].Node;
                
                if (childNode != null)
                {
                    // Get the transforms for this node
                    Matrix[] activeTM = childNode.GetWorldTransforms();
                    Matrix[] lastActiveTM = null;

                    // analyze blend weights or/and the blendtimes if active node
                    // has changed
                    if (m_fBlendTimeToGo > 0.0f && m_LastActiveChild != m_CurrentActiveChild && 
                        (m_LastActiveChild >= 0 && m_LastActiveChild < m_Childs.Count))
                    {
                        AnimNode lastChildNode = m_Childs[m_LastActiveChild].Node;
                        
                        if (lastChildNode != null)
                        {
                            lastActiveTM = lastChildNode.GetWorldTransforms();
                        }
                    }
                    // Blend if we have transforms for both the current
                    // active child and the last active child
                    if (activeTM != null && lastActiveTM != null)
                    {
                        // Assumes both children produce the same number of bones. A shorter
                        // last-active array throws inside the loop.
                        m_WorldTransforms = new Matrix[activeTM.Length];
                     

                        // Blend from the last active child node to the current child node

                        // blend weight
                        float tNorm  = 1.0f-(m_fBlendTimeToGo/m_fBlendTime);

                        // Blend local space bone matrices together taking into account blending weights
                        for (int i=0; i<activeTM.Length; i++)
                        {
                            // Extract transformation from child tm
                            Vector3 scale, c_position;
                            Quaternion c_orientation;
                            // Scale from both sides is decomposed but discarded. The blended
                            // matrix is built from rotation and translation only.
                            lastActiveTM[i].Decompose(out scale, out c_orientation, out c_position);
                            
                            // Extract transformation from parent tm
                            Vector3 p_position, p_scale;			
                            Quaternion p_orientation;
                            activeTM[i].Decompose(out p_scale, out p_orientation, out p_position);
        
                            // Lerp/Slerp/Blend
                            Quaternion blendRot = Quaternion.Slerp(c_orientation, p_orientation, tNorm);
                            Vector3 blendPos = Vector3.Lerp(c_position, p_position, tNorm);

                            // Create temp transform, taking into account blending weights
                            m_WorldTransforms[i] = (Matrix.CreateFromQuaternion(blendRot)*
                                Matrix.CreateTranslation(blendPos));
                        }

                        return;
                    }

                    // We have a transform for the current child node, no need
                    // to blend any transforms
                    // copy the poses over to the transform buffer

                    if (activeTM != null)
                    {
                        // Copy into our cached transform table
                        m_WorldTransforms = new Matrix[activeTM.Length];
                        // Copies the array instead of sharing it, so the child's own cache is not
                        // aliased by this node.
                        activeTM.CopyTo(m_WorldTransforms, 0);
                    }
                }
            }
        }
    } // ~AnimNodeBlendList
} // ~VallaDor.AnimTree
