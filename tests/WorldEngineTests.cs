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
    /// level and anim tree writers store, and queued screen text.
    /// </summary>
    [Collection("Engine")]
    public class WorldEngineTests : IDisposable
    {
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
        public void TextureFont_QueuedTextIsDrawnOnce()
        {
            TextureFont font = new TextureFont();
            SpriteBatch batch = new SpriteBatch(Engine.Instance.Device);
            Action writeAll = delegate
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                font.WriteAll(batch);
                batch.End();
            };
            // The queue is shared by the whole process: start from an empty one.
            writeAll();

            TextureFont.WriteText(10, 20, "PRESS START", Color.White, 1f);
            writeAll();
            Assert.Equal(new[] { "PRESS START" }, batch.DrawnStrings);

            // Drawn once: the queue is empty.
            writeAll();
            Assert.Empty(batch.DrawnStrings);
            font.Dispose();
        }
    }
}
