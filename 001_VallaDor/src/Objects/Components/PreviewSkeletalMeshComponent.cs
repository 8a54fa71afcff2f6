/*
 * Previews a skeletal mesh and lets the user drive its animation by hand. Clips come from a single
 * AnimationSet given through SetAnimationSet and are picked by index. They are then placed at a
 * fraction of their length with SetAnimationTime, stepped with AdvanceAnimation, or advanced each
 * Tick when no animation tree is set. The mesh and tree are assigned as objects and not loaded by
 * resource name, and a new mesh rebuilds the animation player from that mesh's skinning data.
 * RenderDeferred takes transforms from the tree when one is set, otherwise from the player, and
 * draws either the bare skeleton or the skinned mesh, with optional bone-name labels.
 */
using System;
using VallaDor.Models;
using VallaDor.Math;
using VallaDor.Core;
using Microsoft.Xna.Framework;
using VallaDor.Objects;
using VallaDor.Animation;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// This component its used for preview sklmesh and controlling animations in the Animation Tool
    /// </summary>
    public class PreviewSkeletalMeshComponent : SkeletalMeshComponent
    {
        /// <summary>
        /// Source of the clips that SetAnimation indexes into. SetAnimationSet swaps it wholesale,
        /// with no resource-manager load or release, and Dispose sets it to null.
        /// </summary>
        private AnimationSet m_AnimationSet = new AnimationSet();

        protected bool m_bShowSkeleton = false;
        protected bool m_bShowBoneNames = false;

        #region Properties

        /// <summary>
        /// The mesh object is stored directly, without going through the resource manager.
        /// </summary>
        public SkeletalMesh SkeletalMesh
        {
            get { return m_SkeletalMesh; }
            set 
            {
                // Only a different mesh resets the player. The old player is dropped and, for a
                // non-null mesh, a new one is built from its skinning data, so any clip that was
                // playing is lost. Assigning the same mesh keeps the player and its clip.
                if (value != m_SkeletalMesh)
                {
                    m_AnimationPlayer = null;
                    m_SkeletalMesh = value;
                    if (m_SkeletalMesh != null)
                    {
                        m_AnimationPlayer = new AnimationPlayer(m_SkeletalMesh.SkinningData);
                    }
                }
            }
        }

        public AnimTree.AnimTree AnimationTree
        {
            get { return m_AnimTree; }
            // Init(this) runs on every assignment of a non-null tree, even the same one. Assigning
            // null removes the tree, so Tick and rendering fall back to the animation player.
            set 
            {
                m_AnimTree = value;
                if (m_AnimTree != null)
                {
                    m_AnimTree.Init(this);
                }
            }
        }

        public bool ShowSkeleton
        {
            get { return m_bShowSkeleton; }
            set { m_bShowSkeleton = value; }
        }

        public bool ShowBoneNames
        {
            get { return m_bShowBoneNames; }
            set { m_bShowBoneNames = value; }
        }

        public bool IsPlayingAnimation
        {
            // False when there is no player (for example after a null mesh) or when the player
            // holds no clip.
            get { return (m_AnimationPlayer != null && m_AnimationPlayer.CurrentClip != null); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="mesh">The skeletal mesh</param>
        public PreviewSkeletalMeshComponent(SkeletalMesh mesh) : base()
        {
            m_SkeletalMesh = mesh;
            // With a null mesh no player is created. SetAnimationTime, AdvanceAnimation and Tick
            // test for a missing player before using it.
            if (mesh != null)
            {
                m_AnimationPlayer = new AnimationPlayer(mesh.SkinningData);
            }
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        public override void Dispose()
        {
            // The references are cleared before base.Dispose runs, so the base finds
            // m_SkeletalMesh and m_AnimTree null and makes no resource-manager release calls for
            // them.
            m_AnimationSet = null;
            m_AnimationPlayer = null;
            m_SkeletalMesh = null;
            m_AnimTree = null;

            base.Dispose();
        }

        /// <summary>
        /// Set a new animation set
        /// </summary>
        /// <param name="set">The new animaation set</param>
        public void SetAnimationSet(AnimationSet set)
        {
            m_AnimationSet = set;
        }

        /// <summary>
        /// Set the current playing animation by index
        /// </summary>
        /// <param name="index">The index of the animation</param>
        public void SetAnimation(int index)
        {
            // -1 clears the current clip. Any other value is used as an index into the current
            // set's Clips with no range check here.
            if (index == -1)
            {
                m_AnimationPlayer.ClearClip();
            }
            else
            {
                AnimationClip clip = m_AnimationSet.Clips[index];
                m_AnimationPlayer.StartClip(clip);
            }
        }

        /// <summary>
        /// Set the current animation frame
        /// </summary>
        /// <param name="percent">The percent of animation total time</param>
        public void SetAnimationTime(float percent)
        {
            if (m_AnimationPlayer != null && m_AnimationPlayer.CurrentClip != null && m_SkeletalMesh != null)
            {
                // Converts the fraction into a position in the clip. For example, 0.5 on a
                // 4-second clip gives 2 seconds. The root transform is the mesh object matrix
                // combined with the world matrix, the same one Tick uses.
                TimeSpan time = TimeSpan.FromSeconds(m_AnimationPlayer.CurrentClip.Duration.TotalSeconds*percent);
                // The flag passed here is false, while AdvanceAnimation and Tick pass true, so
                // this call positions the clip at the computed time and does not step it by a
                // delta.
                m_AnimationPlayer.Update(time, /*relativeToRoot!=false*/false, m_SkeletalMesh.ObjectMatrix * WorldMatrix);
            }
        }

        /// <summary>
        /// Advance animation time an amount.
        /// </summary>
        /// <param name="DeltaTime">The interval</param>
        public void AdvanceAnimation(TimeSpan DeltaTime)
        {
            // Only the player and the mesh are checked, so this steps the player even while an
            // animation tree is set and drives rendering.
            if (m_AnimationPlayer != null && m_SkeletalMesh != null)
            {
                m_AnimationPlayer.Update(DeltaTime, /*relativeToRoot!=false*/true, m_SkeletalMesh.ObjectMatrix * WorldMatrix);
            }
        }

        /// <summary>
        /// Gets the current animation frame in seconds
        /// </summary>
        /// <returns>The animation frame</returns>
        public TimeSpan GetAnimationCurrentTime()
        {
            TimeSpan frame = TimeSpan.Zero;
            // Returns TimeSpan.Zero when there is no player.
            if (m_AnimationPlayer != null)
            {
                frame = m_AnimationPlayer.CurrentTime;
            }
            return frame;
        }

        /// <summary>
        /// Get the total animation length in seconds
        /// </summary>
        /// <returns>The animation length</returns>
        public TimeSpan GetAnimationTotalTime()
        {
            TimeSpan frame = TimeSpan.Zero;
            // Returns TimeSpan.Zero when there is no player or no current clip.
            if (m_AnimationPlayer != null && m_AnimationPlayer.CurrentClip != null)
            {
                frame = m_AnimationPlayer.CurrentClip.Duration;
            }
            return frame;
        }

        /// <summary>
        /// Update the animation
        /// </summary>
        /// <param name="DeltaTime">Time since last call</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            if (m_SkeletalMesh != null)
            {
                if (m_AnimTree == null && m_AnimationPlayer != null)
                {
                    m_AnimationPlayer.Update(DeltaTime, /*relativeToRoot!=false*/true, m_SkeletalMesh.ObjectMatrix * WorldMatrix);
                }
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Render the skeletal mesh and other information for the animation tool.
        /// </summary>
        /// <param name="highLight">Highlight effect. Mainly used by the editor</param>
        internal override void RenderDeferred(Vector3 highLight)
        {
            // base.RenderDeferred is not called here, so this method alone decides what is drawn:
            // the skeleton or the skinned mesh, never both.
            if (m_SkeletalMesh != null)
            {
                if (m_bShowSkeleton)
                {
                    if (m_AnimTree != null)
                    {
                        m_SkeletalMesh.RenderSkeleton(m_AnimTree.GetWorldTransforms());
                    }
                    else
                    {
                        // With no tree, the player is used without a null check.
                        m_SkeletalMesh.RenderSkeleton(m_AnimationPlayer.GetWorldTransforms());
                    }
                }
                else
                {
                    if (m_AnimTree != null)
                    {
                        m_SkeletalMesh.RenderDeferred(WorldMatrix, m_AnimTree.GetSkinTransforms(), highLight, m_MaterialParameters);
                    }
                    else
                    {
                        m_SkeletalMesh.RenderDeferred(WorldMatrix, m_AnimationPlayer.GetSkinTransforms(), highLight, m_MaterialParameters);
                    }
                }

                // Labels are drawn in both modes. Each bone's world translation is projected to
                // the screen, and its name is drawn 5 pixels right of and below that point. This
                // relies on BoneNames following the same order as the transform array.
                if (m_bShowBoneNames)
                {
                    Matrix[] transforms = (m_AnimTree != null) ? m_AnimTree.GetWorldTransforms() : m_AnimationPlayer.GetWorldTransforms();
                    for (int index = 0; index < transforms.Length; ++index)
                    {
                        Vector3 world = transforms[index].Translation;
                        Vector3 screen = Engine.Instance.RenderView.ProjectWorldLocation(world);
                        Engine.Instance.RenderView.DebugDrawer.DrawDebugText(m_SkeletalMesh.BoneNames[index], (int)screen.X + 5, (int)screen.Y + 5, Color.White, false);
                    }
                }
            }
        }

        #endregion
    }
}
