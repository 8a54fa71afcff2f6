/*
 * Renders a skeletal mesh and animates it. The mesh and the animation tree are named by
 * ResourceName properties; their setters load through Engine.Instance.ResourceMgr and release
 * whatever object they held before. Animation sets are kept both as a list of names and as a list
 * of the sets actually loaded from them. Each Tick updates the tree when one is loaded, otherwise
 * the AnimationPlayer built from the mesh's skinning data. Rendering, picking and bone queries
 * read transforms from the same source, with the same tree-first rule. LoadResources,
 * UnloadResources and Dispose pair each load with a release, and OnAnimationEnd routes clip-end
 * notices to the owner.
 */
using System;
using System.Collections.Generic;
using VallaDor.Models;
using VallaDor.Math;
using VallaDor.Core;
using Microsoft.Xna.Framework;
using VallaDor.Animation;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// Renders a skeletal mesh.
    /// </summary>
    public class SkeletalMeshComponent : PrimitiveComponent
    {
        /// <summary>
        /// Every name passed to AddAnimationSet is kept, even invalid ones or ones that failed to
        /// load. m_AnimationSets holds only the loaded sets, so positions in the two lists need not
        /// match. UnloadResources keeps the names so LoadResources can load them again.
        /// </summary>
        private List<ResourceName> m_AnimSetsNames = new List<ResourceName>();
        private List<AnimationSet> m_AnimationSets = new List<AnimationSet>();

        /// <summary>
        /// The template name can be set while m_SkeletalMesh is null, for example after
        /// UnloadResources.
        /// </summary>
        protected ResourceName m_SkeletalMeshTemplate;
        protected SkeletalMesh m_SkeletalMesh;

        protected ResourceName m_AnimTreeTemplate;
        protected AnimTree.AnimTree m_AnimTree;

        /// <summary>
        /// Rebuilt from the mesh's skinning data whenever the SkeletalMesh setter loads a mesh. It
        /// drives animation only when no tree is loaded.
        /// </summary>
        protected AnimationPlayer m_AnimationPlayer;

        #region Properties

        public ResourceName SkeletalMesh
        {
            get { return m_SkeletalMeshTemplate; }
            set
            {
                // A reload is needed when the name differs, when a valid name has no loaded mesh,
                // or when the loaded mesh's own name differs from the new one. After
                // UnloadResources the mesh is null, so assigning the same valid name, as
                // LoadResources does, still loads it.
                bool resChanged = m_SkeletalMeshTemplate.FullName != value.FullName || (value.IsValid == true && m_SkeletalMesh == null);
                if (resChanged == false && m_SkeletalMesh != null)
                {
                    if (m_SkeletalMesh.ResourceName.FullName != value.FullName)
                    {
                        resChanged = true;
                    }
                }

                if (resChanged)
                {
                    // if there is a skeletalmesh release it
                    if (m_SkeletalMesh != null)
                    {
                        // The player is dropped together with the mesh because it was built from
                        // that mesh's skinning data.
                        Engine.Instance.ResourceMgr.ReleaseSkeletalMesh(m_SkeletalMesh);
                        m_SkeletalMesh = null;
                        m_AnimationPlayer = null;
                    }

                    // Check for a new mesh and set it
                    if (value.IsValid)
                    {
                        m_SkeletalMesh = Engine.Instance.ResourceMgr.LoadSkeletalMesh(value);
                        // A fresh player for the new mesh starts with no clip.
                        m_AnimationPlayer = new AnimationPlayer(m_SkeletalMesh.SkinningData);
                    }
                }

                // The name is stored even when nothing was loaded, so an invalid name leaves no
                // mesh but is still remembered.
                m_SkeletalMeshTemplate = value;
            }
        }

        public SkeletalMesh Mesh
        {
            get { return m_SkeletalMesh; }
        }

        public ResourceName AnimationTree
        {
            get { return m_AnimTreeTemplate; }
            set
            {
                // Same reload rule as the SkeletalMesh setter, applied to the animation tree.
                bool resChanged = m_AnimTreeTemplate.FullName != value.FullName || (value.IsValid == true && m_AnimTree == null);
                if (resChanged == false && m_AnimTree != null)
                {
                    if (m_AnimTree.ResourceName.FullName != value.FullName)
                    {
                        resChanged = true;
                    }
                }

                if (resChanged)
                {
                    // if there is an animation tree release it
                    if (m_AnimTree != null)
                    {
                        Engine.Instance.ResourceMgr.ReleaseAnimTree(m_AnimTree);
                        m_AnimTree = null;
                    }

                    // Check for a new animation tree and set it
                    if (value.IsValid)
                    {
                        m_AnimTree = Engine.Instance.ResourceMgr.LoadAnimTree(value);

                        if (m_AnimTree != null)
                        {
                            // Init(this) runs only on a fresh load, binding the tree to this
                            // component.
                            m_AnimTree.Init(this);
                        }
                    }
                }

                m_AnimTreeTemplate = value;
            }
        }

        public override BoxSphereBounds Bounds
        {
            get
            {
                // Without a mesh, an empty BoxSphereBounds is returned. Otherwise the mesh's local
                // bounds are transformed by the world matrix.
                BoxSphereBounds bounds = new BoxSphereBounds();

                if (m_SkeletalMesh != null)
                {
                    bounds = m_SkeletalMesh.Bounds;

                    Matrix matrix = WorldMatrix;
                    bounds = Utils.TransformBounds(bounds, ref matrix);
                }

                return bounds;
            }
        }

        public List<ResourceName> AnimationSets
        {
            get { return m_AnimSetsNames; }
            set
            {
                // Replaces the whole list. Loaded sets are released and the names cleared, then
                // each name is added, and the valid ones are loaded.
                ClearAnimationSets();

                foreach (ResourceName resName in value)
                {
                    AddAnimationSet(resName);
                }
            }
        }

        #endregion

        #region Public Methods

        public override void LoadResources()
        {
            base.LoadResources();

            // Feeding the stored name back through the setter reloads the mesh and its player when
            // it was unloaded, and does nothing when it is already loaded.
            SkeletalMesh = m_SkeletalMeshTemplate;

            // Every valid stored name is loaded here, with the same checks used in
            // AddAnimationSet, unless the sets are already loaded.
            if (m_AnimationSets.Count == 0)
            {
                foreach (ResourceName resname in m_AnimSetsNames)
                {
                    if (resname.IsValid)
                    {
                        AnimationSet set = Engine.Instance.ResourceMgr.LoadAnimationSet(resname);
                        if (set != null)
                        {
                            m_AnimationSets.Add(set);
                        }
                    }
                }
            }
        }

        public override void UnloadResources()
        {
            // Releases the mesh and the sets but keeps both names lists. The player and the tree
            // are left in place, and Tick skips animation while the mesh is null.
            base.UnloadResources();

            if (m_SkeletalMesh != null)
            {
                Engine.Instance.ResourceMgr.ReleaseSkeletalMesh(m_SkeletalMesh);
                m_SkeletalMesh = null;
            }

            // Each set is taken from the front and removed from the list before it is released.
            while (m_AnimationSets.Count > 0)
            {
                AnimationSet set = m_AnimationSets[0];
                m_AnimationSets.Remove(set);
                Engine.Instance.ResourceMgr.ReleaseAnimationSet(set);
            }
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        public override void Dispose()
        {
            // Releases in this order: tree, then the sets (clearing their names), then the mesh,
            // then the base component.
            if (m_AnimTree != null)
            {
                Engine.Instance.ResourceMgr.ReleaseAnimTree(m_AnimTree);
                m_AnimTree = null;
            }

            ClearAnimationSets();

            if (m_SkeletalMesh != null)
            {
                Engine.Instance.ResourceMgr.ReleaseSkeletalMesh(m_SkeletalMesh);
                m_SkeletalMesh = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Adds an animation set we want to apply to this mesh
        /// </summary>
        /// <param name="resname">Resource name in resource's file</param>
        public void AddAnimationSet(ResourceName resname)
        {
            // The name is recorded first, whether or not it is valid or loads.
            m_AnimSetsNames.Add(resname);
            if (resname.IsValid)
            {
                AnimationSet set = Engine.Instance.ResourceMgr.LoadAnimationSet(resname);
                if (set != null)
                {
                    m_AnimationSets.Add(set);
                }
            }
        }

        /// <summary>
        /// Updates all animation set we want to apply to this mesh with a new set
        /// </summary>
        /// <param name="set">Resource name in resource's file</param>
        public void SetAnimationSet(ResourceName set)
        {
            // Leaves exactly one name, and at most one loaded set.
            ClearAnimationSets();
            AddAnimationSet(set);
        }

        /// <summary>
        /// Searches the loaded sets in load order and returns the first clip with the given name.
        /// Returns null when no set has it.
        /// </summary>
        public AnimationClip FindAnimation(string name)
        {
            foreach (AnimationSet animSet in m_AnimationSets)
            {
                AnimationClip clip = animSet.GetAnimation(name);
                if (clip != null)
                {
                    return clip;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes all animation sets
        /// </summary>
        public void ClearAnimationSets()
        {
            // Unlike UnloadResources, this also forgets the names, so LoadResources has nothing
            // left to reload.
            m_AnimSetsNames.Clear();
            while (m_AnimationSets.Count > 0)
            {
                AnimationSet set = m_AnimationSets[0];
                m_AnimationSets.Remove(set);
                Engine.Instance.ResourceMgr.ReleaseAnimationSet(set);
            }
        }

        /// <summary>
        /// Retrieves the bone world transforms.
        /// </summary>
        /// <returns>A array of matrices with the bone world transforms</returns>
        public Matrix[] GetBoneWorldTransforms()
        {
            // The tree takes priority. The player is used otherwise, without a null check.
            if (m_AnimTree != null)
            {
                return m_AnimTree.GetWorldTransforms();
            }
            else
            {
                return m_AnimationPlayer.GetWorldTransforms();
            }
        }

        public void OnAnimationEnd(string sequenceName)
        {
            // A pawn with a controller hands the notice to the controller, and a pawn without one
            // handles it itself. Any other owner is notified directly.
            if (Owner is Pawn)
            {
                Pawn pawn = Owner as Pawn;
                if (pawn.Controller != null)
                {
                    pawn.Controller.OnAnimationEnd(sequenceName);
                }
                else
                {
                    pawn.OnAnimationEnd(sequenceName);
                }
            }
            else
            {
                Owner.OnAnimationEnd(sequenceName);
            }
        }

        /// <summary>
        /// Called every frame to animate the mesh
        /// </summary>
        /// <param name="DeltaTime">Time since last call</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            // Nothing is animated while no mesh is loaded.
            if (m_SkeletalMesh != null)
            {
                if (m_AnimTree != null)
                {
                    m_AnimTree.Update(DeltaTime);
                }
                else if (m_AnimationPlayer != null)
                {
                    m_AnimationPlayer.Update(DeltaTime, /*relativeToRoot!=false*/true, m_SkeletalMesh.ObjectMatrix * WorldMatrix);
                }
            }
        }

        /// <summary>
        /// A linear search by exact string match that returns the first matching index, or -1. It
        /// needs a loaded mesh.
        /// </summary>
        public int FindBone(string name)
        {
            for (int ii = 0; ii < m_SkeletalMesh.BoneNames.Count; ++ii)
            {
                if (name == m_SkeletalMesh.BoneNames[ii])
                {
                    return ii;
                }
            }

            return -1;
        }

        public Matrix GetBoneWorldMatrix(int index)
        {
            Matrix[] transforms = GetBoneWorldTransforms();
            // The index is used as given, typically a value returned by FindBone.
            Matrix matrix = transforms[index];

            // The tree's bone world transform is combined with the mesh object matrix; the
            // player's transforms already include it.
            if (m_AnimTree != null)
            {
                return matrix * Mesh.ObjectMatrix;
            }

            return matrix;
        }

        internal override void RenderDeferred(Vector3 highLight)
        {
            // The base component renders first. The skinned mesh then draws with skin transforms
            // from the tree, or from the player when no tree is set.
            base.RenderDeferred(highLight);

            if (m_SkeletalMesh != null)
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
        }

        internal override void RenderToPickBuffer()
        {
            base.RenderToPickBuffer();

            if (m_SkeletalMesh != null)
            {
                if (m_AnimTree != null)
                {
                    // The owner's ActorId is written so the picked pixels map back to this actor.
                    // The same skin transforms as in RenderDeferred keep the picked shape matching
                    // what is drawn.
                    m_SkeletalMesh.RenderToPickBuffer(Owner.ActorId, WorldMatrix, m_AnimTree.GetSkinTransforms());
                }
                else
                {
                    m_SkeletalMesh.RenderToPickBuffer(Owner.ActorId, WorldMatrix, m_AnimationPlayer.GetSkinTransforms());
                }
            }
        }

        #endregion
    }
}
