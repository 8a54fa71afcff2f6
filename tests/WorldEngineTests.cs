using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tests.Support;
using VallaDor;
using VallaDor.Collision;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What a running game rests on once the engine is up: properties restored from the text the
    /// level and anim tree writers store, physics in a ticking world, and queued screen text.
    /// </summary>
    [Collection("Engine")]
    public class WorldEngineTests : IDisposable
    {
        private static readonly TimeSpan Frame = TimeSpan.FromTicks(166667);

        private readonly EngineHost m_Host = new EngineHost();

        public void Dispose()
        {
            m_Host.Dispose();
        }

        /// <summary>
        /// Sets a property from the record a writer makes of it: the type's assembly qualified name
        /// and the value's ToString text.
        /// </summary>
        private static void Restore(object target, string propertyName, object value)
        {
            Serialization.AssignObjectProperty(target, propertyName, value.GetType().AssemblyQualifiedName, value.ToString());
        }

        [Fact]
        public void AssignObjectProperty_RestoresWrittenTextOntoEngineObjects()
        {
            Vector3 location = new Vector3(1.5f, -2f, 300.25f);
            Quaternion rotation = Quaternion.CreateFromYawPitchRoll(0.5f, 0.1f, 0f);
            Pawn pawn = new Pawn();
            Restore(pawn, "Location", location);
            Restore(pawn, "Rotation", rotation);
            Restore(pawn, "Physics", Actor.EPhysics.PHYS_Falling);
            Restore(pawn, "MaxGroundSpeed", 412.5f);
            Assert.Equal(location, pawn.Location);
            Assert.Equal(rotation, pawn.Rotation);
            Assert.Equal(Actor.EPhysics.PHYS_Falling, pawn.Physics);
            Assert.Equal(412.5f, pawn.MaxGroundSpeed);

            PointLightActor light = new PointLightActor();
            Restore(light.Light, "Color", new Color(10, 20, 30, 40));
            Assert.Equal(new Color(10, 20, 30, 40), light.Light.Color);

            Matrix transform = Matrix.CreateFromYawPitchRoll(0.3f, 0f, 0f) * Matrix.CreateTranslation(new Vector3(1f, 2f, 3f));
            CollisionShapeBox shape = new CollisionShapeBox();
            Restore(shape, "Transform", transform);
            Assert.Equal(transform, shape.Transform);

            // The preview component redeclares AnimationTree as a tree object: the resource name
            // goes to the base component's property of that type.
            ResourceName tree = new ResourceName("Robots.Anims.RobotTree");
            PreviewSkeletalMeshComponent preview = new PreviewSkeletalMeshComponent(null);
            Restore(preview, "AnimationTree", tree);
            Assert.Equal(tree, ((SkeletalMeshComponent)preview).AnimationTree);

            pawn.Dispose();
            light.Dispose();
            preview.Dispose();
        }

        [Fact]
        public void PawnFallingOntoBlockingBox_StopsOnItsTopAndWalks()
        {
            World world = Engine.Instance.CreateWorld();
            // The box's half extents are 128: its top is 128 up.
            world.PersistentLevel.SpawnActor(typeof(BlockingBoxActor), Vector3.Zero, Quaternion.Identity);
            Pawn pawn = (Pawn)world.PersistentLevel.SpawnActor(typeof(Pawn), new Vector3(0f, 300f, 0f), Quaternion.Identity);

            for (int i = 0; i < 120; i++)
            {
                Engine.Instance.Tick(Frame);
            }

            Assert.Equal(Actor.EPhysics.PHYS_Walking, pawn.Physics);
            Assert.True(Vector3.Distance(Vector3.Up, pawn.FloorNormal) < 1e-4f, "floor normal " + pawn.FloorNormal);
            Assert.InRange(pawn.Location.Y, 128f, 129f);

            Engine.Instance.DestroyWorld(world);
        }

        [Fact]
        public void TextureFont_QueuedTextIsDrawnOnce()
        {
            // The stand-in SpriteBatch draws nothing but refuses a draw outside Begin/End: that is
            // how this test sees whether WriteAll draws.
            TextureFont font = new TextureFont();
            SpriteBatch batch = new SpriteBatch(Engine.Instance.Device);
            // The queue is shared by the whole process: start from an empty one.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            font.WriteAll(batch);
            batch.End();

            TextureFont.WriteText(10, 20, "PRESS START", Color.White, 1f);
            Assert.Throws<InvalidOperationException>(() => font.WriteAll(batch));

            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            font.WriteAll(batch);
            batch.End();

            // Drawn once: nothing is left to draw.
            font.WriteAll(batch);
            font.Dispose();
        }
    }
}
