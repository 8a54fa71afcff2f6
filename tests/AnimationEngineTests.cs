using System;
using System.Collections.Generic;
using ContentPipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tests.Support;
using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Skeletal meshes, animation sets and anim trees read from .xnb files and played in a
    /// ticking world: what jumps, doors and footstep sounds rest on.
    /// </summary>
    [Collection("Engine")]
    public class AnimationEngineTests : IDisposable
    {
        private static readonly TimeSpan Frame = TimeSpan.FromTicks(166667);
        private static readonly ResourceName RobotMesh = new ResourceName("EngineTests.Meshes.Robot");
        private static readonly ResourceName RobotAnims = new ResourceName("EngineTests.Anims.Robot");
        private static readonly ResourceName RobotTree = new ResourceName("EngineTests.AnimTrees.Robot");

        // The skeleton: bone name, parent, bind pose relative to the parent.
        private static readonly string[] BoneNames = { "Root", "Hips", "Foot" };
        private static readonly int[] Parents = { -1, 0, 1 };
        private static readonly Vector3[] BindOffsets = { new Vector3(0f, 10f, 0f), new Vector3(0f, 40f, 0f), new Vector3(5f, -45f, 0f) };

        private readonly EngineHost m_Host = new EngineHost();
        private readonly World m_World;

        public AnimationEngineTests()
        {
            WriteRobotContent(m_Host.ContentRoot);
            m_World = Engine.Instance.CreateWorld();
        }

        public void Dispose()
        {
            Engine.Instance.DestroyWorld(m_World);
            m_Host.Dispose();
        }

        private class RecordingPawn : Pawn
        {
            public readonly List<int> Footsteps = new List<int>();

            public override void OnFootstepNotification(int footId)
            {
                Footsteps.Add(footId);
            }
        }

        /// <summary>
        /// A three-bone skeleton; a 0.5 s clip "Step" that lifts the foot 20 units along +Z by its
        /// end, with a footstep (foot 2) at 0.125 s; a tree whose root plays "Step" once and
        /// reports its end.
        /// </summary>
        private static void WriteRobotContent(string root)
        {
            XnbFile mesh = new XnbFile("VallaDor.Models.SkeletalMeshReader, VallaDor");
            mesh.Writer.Write(0);
            mesh.Vector3(Vector3.Zero);
            mesh.Vector3(new Vector3(0f, 30f, 0f));
            mesh.Object(XnbWriter.SingleReader);
            mesh.Writer.Write(40f);
            mesh.Vector3(new Vector3(-10f, 0f, -10f));
            mesh.Vector3(new Vector3(10f, 60f, 10f));
            mesh.Writer.Write(BoneNames.Length);
            Vector3 modelSpace = Vector3.Zero;
            for (int i = 0; i < BoneNames.Length; i++)
            {
                modelSpace += BindOffsets[i];
                mesh.Writer.Write(BoneNames[i]);
                mesh.Matrix(Matrix.CreateTranslation(BindOffsets[i]));
                mesh.Matrix(Matrix.CreateTranslation(-modelSpace));
                mesh.Writer.Write(Parents[i]);
            }
            mesh.Writer.Write(0);	// parts
            mesh.Writer.Write(0);	// collision shapes
            mesh.Save(root, RobotMesh.LoadPath);

            XnbFile anims = new XnbFile("VallaDor.Animation.AnimationSetReader, VallaDor");
            anims.Writer.Write(0);
            anims.Writer.Write(1);
            anims.Object("VallaDor.Animation.AnimationClipReader, VallaDor");
            anims.Writer.Write("Step");
            anims.Object(XnbWriter.TimeSpanReader);
            anims.Writer.Write(TimeSpan.FromSeconds(0.5).Ticks);
            anims.Object("Microsoft.Xna.Framework.Content.ListReader`1[[VallaDor.Animation.Keyframe, VallaDor]]");
            anims.Writer.Write(2);
            foreach (float seconds in new float[] { 0f, 0.5f })
            {
                anims.Object("VallaDor.Animation.KeyframeReader, VallaDor");
                anims.Object(XnbWriter.Int32Reader);
                anims.Writer.Write(2);
                anims.Object(XnbWriter.TimeSpanReader);
                anims.Writer.Write(TimeSpan.FromSeconds(seconds).Ticks);
                anims.Object(XnbWriter.MatrixReader);
                anims.Matrix(Matrix.CreateTranslation(BindOffsets[2] + new Vector3(0f, 0f, 40f * seconds)));
            }
            anims.Writer.Write(1);
            anims.Writer.Write("VallaDor.Animation.AnimNotify_FootStep, VallaDor");
            anims.Writer.Write(2);
            anims.Property("Time", 0.125f);
            anims.Property("FootId", 2);
            anims.Save(root, RobotAnims.LoadPath);

            XnbFile tree = new XnbFile("VallaDor.AnimTree.AnimTreeReader, VallaDor");
            tree.Writer.Write(0);
            tree.Writer.Write(1);
            tree.Writer.Write("VallaDor.AnimTree.AnimNodeSequence, VallaDor");
            tree.Writer.Write(3);
            tree.Property("SequenceName", "Step");
            tree.Property("Loop", false);
            tree.Property("NotifyAnimEnd", true);
            tree.Writer.Write(0);	// root node
            tree.Writer.Write(0);	// its children
            tree.Writer.Write(0);	// their property count
            tree.Save(root, RobotTree.LoadPath);
        }

        /// <summary>
        /// Gives a mesh component the robot mesh, its animations and its tree, in that order, and
        /// puts the actor in the world.
        /// </summary>
        private void Place(Actor actor, SkeletalMeshComponent mesh)
        {
            mesh.SkeletalMesh = RobotMesh;
            mesh.AnimationSets = new List<ResourceName> { RobotAnims };
            mesh.AnimationTree = RobotTree;
            m_World.PersistentLevel.AddActor(actor, true);
        }

        private void Seconds(float seconds)
        {
            for (int i = 0; i < (int)(seconds * 60f); i++)
            {
                Engine.Instance.Tick(Frame);
            }
        }

        [Fact]
        public void SkeletalMeshReader_GivesBonesAndSkinningData()
        {
            SkeletalMeshActor actor = new SkeletalMeshActor();
            actor.Location = new Vector3(100f, 0f, 0f);
            actor.Mesh.SkeletalMesh = RobotMesh;
            m_World.PersistentLevel.AddActor(actor, true);
            Engine.Instance.Tick(Frame);

            Assert.Equal(BoneNames, actor.Mesh.Mesh.BoneNames);
            Assert.Equal(Parents, actor.Mesh.Mesh.SkinningData.SkeletonHierarchy);

            // Unanimated, the skeleton holds its bind pose where the actor stands, and the skinning
            // palette (inverse bind pose times bone) only moves the mesh there.
            int foot = actor.Mesh.FindBone("Foot");
            Assert.Equal(2, foot);
            Matrix[] bones = actor.Mesh.GetBoneWorldTransforms();
            Assert.Equal(new Vector3(105f, 5f, 0f), bones[foot].Translation);
            for (int i = 0; i < bones.Length; i++)
            {
                Matrix skin = actor.Mesh.Mesh.SkinningData.InverseBindPose[i] * bones[i];
                Assert.Equal(Matrix.CreateTranslation(new Vector3(100f, 0f, 0f)), skin);
            }
        }

        [Fact]
        public void FootstepNotify_ReachesPawnOnFootstepNotification()
        {
            // A footstep is heard only when the pawn is on the first player's screen: a view (its
            // bloom effects blank), a camera looking at the pawn and a player.
            foreach (string name in new string[] { "BloomExtract", "BloomCombine", "GaussianBlur" })
            {
                XnbFile effect = new XnbFile("Microsoft.Xna.Framework.Content.EffectReader");
                effect.Writer.Write(0u);
                effect.Save(m_Host.ContentRoot, "Packages/Engine/Shaders/" + name);
            }
            View view = Engine.Instance.CreateView(0, 0, 800, 600, Color.Black);
            Camera camera = Engine.Instance.CreateCamera(Camera.EProjection.Perspective, 800f / 600f, 0.8f, 100f, 1f, 10000f);
            camera.Location = new Vector3(0f, 64f, 600f);
            view.Camera = camera;
            m_World.PersistentLevel.AddActor(new PlayerController(), true);

            RecordingPawn pawn = new RecordingPawn();
            pawn.Physics = Actor.EPhysics.PHYS_None;
            Place(pawn, pawn.Mesh);

            Seconds(1f);

            Assert.Equal(new[] { 2 }, pawn.Footsteps);
            // The last key holds: the foot is 20 units along +Z.
            Assert.Equal(new Vector3(5f, 5f, 20f), pawn.Mesh.GetBoneWorldTransforms()[2].Translation);

            Engine.Instance.DestroyView(view);
            Engine.Instance.DestroyCamera(camera);
        }
    }
}
