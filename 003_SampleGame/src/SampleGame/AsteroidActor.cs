/*
 * Moves and spins an asteroid each frame along TargetDirection at AsteroidSpeed, sweeping a
 * collision cylinder over the path before it moves. A hit kills a BaseRobotPawn if one is struck
 * and explodes the asteroid. Otherwise it rotates, moves and counts down its lifetime, and
 * explodes when that reaches zero. Explode adds camera shake, a positioned sound and HUD smoke and
 * flash effects scaled by distance to player 0's pawn, but only when CheckCollisions is set, and
 * then marks the actor for deletion. InitDefaultValues creates the mesh component and
 * PostBeginPlay picks the random spin rates that Tick uses.
 */
using System;
using System.Collections.Generic;
using VallaDor;
using VallaDor.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Objects.Components;
using VallaDor.CameraModifiers;
using VallaDor.Objects.Controllers;
using VallaDor.UI;

namespace SampleGame
{
    /// <summary>
    /// An asteroid Pawn : Global working of Actor
    /// </summary>
    public class AsteroidActor : Actor
    {
        #region Fields
        /// <summary>
        /// Created in InitDefaultValues and exposed read-only through Mesh; null until that call.
        /// </summary>
        protected StaticMeshComponent m_StaticMeshComponent;

        /// <summary>
        /// Speed in world units per second, because Tick multiplies it by TargetDirection and the
        /// frame time: at 500 and a 0.02 s frame the asteroid moves 10 units along a unit
        /// direction.
        /// </summary>
        protected float m_fAsteroidSpeed = 500;
        public float AsteroidSpeed
        {
            get { return m_fAsteroidSpeed; }
            set { m_fAsteroidSpeed = value; }
        }

        public StaticMeshComponent Mesh
        {
            get { return m_StaticMeshComponent; }
        }

        /// <summary>
        /// Travel direction, straight down by default. Tick does not normalise it, so its length
        /// scales the actual speed.
        /// </summary>
        protected Vector3 m_TargetDirection = -Vector3.Up;
        public Vector3 TargetDirection
        {
            get { return m_TargetDirection; }
            set { m_TargetDirection = value; }
        }

        /// <summary>
        /// When false, Tick does no trace, so the asteroid passes through everything. Explode then
        /// skips camera shake, sound and HUD effects and only deletes the actor.
        /// </summary>
        protected bool m_bCheckCollisions = true;
        public bool CheckCollisions
        {
            get { return m_bCheckCollisions; }
            set { m_bCheckCollisions = value; }
        }

        /// <summary>
        /// Seconds left before the asteroid explodes on its own; Tick subtracts each frame's time.
        /// </summary>
        protected float m_fLifeTime = 20;

        /// <summary>
        /// Spin rates in radians per second: X turns about Forward, Y about Right and Z about Up.
        /// Zero until PostBeginPlay.
        /// </summary>
        protected Vector3 m_RotSpeed = Vector3.Zero;
        #endregion

        #region Constructors
        public AsteroidActor() : base() { }
        public AsteroidActor(int id) : base(id) { }
        #endregion

        #region Methods
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Cleared because this actor changes Location and Rotation every Tick.
            m_bStatic = false;
            m_StaticMeshComponent = new StaticMeshComponent();
            AddComponent(m_StaticMeshComponent);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            Random random = new Random();
            // NextDouble is in [0, 1), so each axis gets a rate in [1.5, 6.5) radians per second.
            m_RotSpeed.X = 1.5f + 5 * (float)random.NextDouble();
            m_RotSpeed.Y = 1.5f + 5 * (float)random.NextDouble();
            m_RotSpeed.Z = 1.5f + 5 * (float)random.NextDouble();
        }

        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            float delta = (float)DeltaTime.TotalSeconds;

            Matrix worldMat = WorldMatrix;

            float stepUp = 0;
            Vector3 impactPoint = Vector3.Zero;
            List<Actor> actorsToIgnore = new List<Actor>();
            CollisionComponent collownwer = null;
            // This frame's displacement. The same vector is swept by the trace and then added to
            // Location, so collision covers exactly the path about to be travelled.
            Vector3 vtranslation = m_fAsteroidSpeed * m_TargetDirection * delta;

            if (m_bCheckCollisions)
            {
                // The cylinder query starts 48 units below the actor's position and is swept along
                // vtranslation; a non-null result means something was hit on that path.
                collownwer = Level.World.TraceCylinder(this, worldMat.Translation - Vector3.Up * 48, 96, 64,
                    vtranslation, false, out stepUp, out impactPoint, ref actorsToIgnore);
            }

            if (collownwer != null)
            {
                // A robot pawn that is hit is killed; any other hit still makes the asteroid
                // explode.
                if (collownwer.Owner is BaseRobotPawn)
                {
                    BaseRobotPawn rob = (BaseRobotPawn)collownwer.Owner;
                    rob.Die();
                }
                Explode();
                // Returning here skips rotation, movement and the lifetime countdown for the
                // exploding asteroid.
                return;
            }
            // Rotate the asteroid
            Rotation = Rotation * Quaternion.CreateFromAxisAngle(Vector3.Forward, m_RotSpeed.X * delta)
                * Quaternion.CreateFromAxisAngle(Vector3.Right, m_RotSpeed.Y * delta)
                * Quaternion.CreateFromAxisAngle(Vector3.Up, m_RotSpeed.Z * delta);

            // Translate the asteroid
            Location += vtranslation;

            // Update life time
            m_fLifeTime -= delta;
            // With the default 20 s lifetime, speed 500 and no hit, an asteroid travels about
            // 10000 units along a unit direction before exploding here.
            if (m_fLifeTime <= 0)
            {
                Explode();
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Plays the explosion feedback for local player 0, then reaches MarkForDelete on every
        /// path whether or not effects were shown.
        /// </summary>
        private void Explode()
        {
            if (m_bCheckCollisions)
            {
                // Check for distance to player
                LocalPlayer player;
                PlayerController PC = m_Level.World.GetPlayer(0);
                player = new LocalPlayer();

                // If player 0 has no local player entry or no pawn, every effect is skipped but the
                // asteroid is still deleted.
                if (m_Level.World.LocalPlayers.TryGetValue(PC, out player) && PC.Pawn != null)
                {
                    float distToPlayer = (PC.Pawn.Location - Location).Length();
                    // Intensity falls linearly over 2000 units and is then scaled by 1.5: 0 units
                    // gives 1.5, 1000 gives 0.75, and 2000 or more gives 0. At 0 a zero-strength
                    // shake is still added and the sound still plays.
                    float intensity = 1 - MathHelper.Clamp(distToPlayer / 2000.0f, 0, 1.0f);
                    intensity *= 1.5f;

                    // Add a camera shake
                    CameraModifier_Shake cameraShake = new CameraModifier_Shake();
                    // Every shake amplitude and frequency scales with intensity, so distant
                    // explosions shake the camera less and more slowly.
                    cameraShake.LocAmplitude = new Vector3(0, 7, 9) * intensity;
                    cameraShake.LocFrequency = new Vector3(1, 10, 20) * intensity;
                    cameraShake.RotAmplitude = new Vector3(MathHelper.ToRadians(2), MathHelper.ToRadians(2), MathHelper.ToRadians(3)) * intensity;
                    cameraShake.RotFrequency = new Vector3(MathHelper.ToRadians(150), MathHelper.ToRadians(150), MathHelper.ToRadians(300)) * intensity;
                    cameraShake.FOVAmplitude = MathHelper.ToRadians(5) * intensity;
                    cameraShake.FOVFrequency = MathHelper.ToRadians(10) * intensity;
                    player.View.Camera.AddCameraModifier(cameraShake);

                    // Play an explosion sound
                    Engine.Instance.AudioMgr.PlayPositionedCue("Granada_Explo", Location, Vector3.Forward, Vector3.Up);

                    // Add visual effects here since it will always be visible
                    SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
                    // The cast above requires the running GameInfo to be a SampleGameInfo,
                    // otherwise it throws InvalidCastException. When GameHUD is null the smoke and
                    // flash are skipped, but the shake and sound have already been applied.
                    UISceneInGameHUD hud = gameInfo.GameHUD;
                    if (hud != null)
                    {
                        // Explosion smoke
                        UISmokeEffect smoke = new UISmokeEffect(8);
                        // Both effects are HUD objects placed through WorldLocation, so they are
                        // tied to the explosion point rather than to a screen position.
                        smoke.TextureName = new VallaDor.Core.ResourceName("SampleGame.smoke_2x2");
                        smoke.WorldLocation = Location;
                        smoke.Visible = false;
                        smoke.Color = Color.Black;
                        smoke.LifeTime = 2;
                        smoke.ScaleRate = 0.8f;
                        smoke.RotationSpeed = 5;
                        hud.AddUIObject(smoke);

                        // Explosion flash
                        UIExplo01Effect explosion = new UIExplo01Effect();
                        explosion.TextureName = new VallaDor.Core.ResourceName("SampleGame.exp01");
                        explosion.WorldLocation = Location;
                        explosion.Visible = false;
                        explosion.Color = Color.White;
                        explosion.Scale = 3.0f;
                        explosion.FrameCount = 16;
                        explosion.FrameTime = 0.75f;
                        hud.AddUIObject(explosion);
                    }
                }
            }
            MarkForDelete();
        }
        #endregion
    }
}
