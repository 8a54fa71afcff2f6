/*
 * Adds a bombing behaviour to the robot controller, and the bomber enters its bombing state right
 * after the base's deactivation. Each Tick in that state accelerates the pawn along the game's
 * reference forward axis toward player 0's X position and clamps the speed to 500. It also turns
 * the pawn toward its horizontal motion. When the pawn may throw, the player is within 128 units
 * on X and more than 5 seconds have passed, it spawns a pulse bomb carrying the pawn's velocity.
 * Base Tick runs first, so contact kills still apply.
 */
namespace SampleGame
{
    using System;
    using VallaDor;
    using VallaDor.Core;
    using VallaDor.Math;
    using VallaDor.Objects;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Class BomberAIController.
    /// </summary>
    public class BomberAIController : BaseRobotAIController
    {
        /// <summary>
        /// Time since last bomb thrown.
        /// </summary>
        protected float m_fTimeSinceLastBomb;

        /// <summary>
        /// Initializes the controller object.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // The base call has already passed through the deactivated state, and this replaces it
            // so bombers start in bombing.
            GotoState(EName.NAME_BOMBING);
        }

        /// <summary>
        /// Controller Update.
        /// </summary>
        /// <param name="DeltaTime">Elapsed time in seconds.</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            float fDeltaTime = (float)DeltaTime.TotalSeconds;

            base.Tick(DeltaTime);

            if (Pawn != null && m_CurrentStateName == EName.NAME_BOMBING)
            {
                SampleGameInfo gameInfo = (SampleGameInfo)(Engine.Instance.GameInfo);
                // Player 0's pawn is used without a null check, so every bombing Tick needs a
                // possessed player pawn.
                SamplePlayerController playerController = (SamplePlayerController)Level.World.GetPlayer(0);
                Vector3 playerPos = playerController.Pawn.Location;

                // Move towards player    
                Vector3 vVelocity = Pawn.LinearVelocity;
                // The direction is chosen by world X only, and the push always goes along the
                // reference transform's forward axis, with either sign.
                if (playerPos.X < Pawn.Location.X)
                {
                    vVelocity -= (gameInfo.ReferenceTransform.Forward * Pawn.AccelRate * fDeltaTime);
                }
                else
                {
                    vVelocity += (gameInfo.ReferenceTransform.Forward * Pawn.AccelRate * fDeltaTime);
                }

                // Keep maximum velocity
                if (vVelocity.LengthSquared() > 500.0f * 500.0f)
                {
                    // Speeds over 500 are rescaled to exactly 500. For example, (600,0,800),
                    // length 1000, becomes (300,0,400).
                    vVelocity.Normalize();
                    vVelocity *= 500.0f;
                }

                Pawn.SetLinearVelocity(vVelocity);

                // Rotate towards movement direction.
                Vector3 vPlanarVelocity = vVelocity;
                // Facing ignores vertical motion and uses the same Atan2 yaw convention as robot
                // path following.
                vPlanarVelocity.Y = 0.0f;
                if (vPlanarVelocity.LengthSquared() > 0.0f)
                {
                    vPlanarVelocity.Normalize();

                    Quaternion newRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, (float)System.Math.Atan2(-vPlanarVelocity.X, -vPlanarVelocity.Z));
                    // The blend factor is 2.5 times seconds, about 4% of the remaining turn per
                    // frame at 60 frames per second.
                    Pawn.Rotation = Quaternion.Slerp(Pawn.Rotation, newRotation, 2.5f * fDeltaTime);
                }

                // Throw bombs periodically
                m_fTimeSinceLastBomb += fDeltaTime;
                BomberRobotPawn bomberRobot = (BomberRobotPawn)Pawn;
                // The timer keeps counting while the player is out of range, so once 5 seconds
                // have passed a bomb drops the moment the player comes within 128 units on X.
                if (bomberRobot.CanThrowBombs && System.Math.Abs(playerPos.X - Pawn.Location.X) < 128.0f && m_fTimeSinceLastBomb > 5.0f)
                {
                    // This switches the pawn's own state, not the controller's.
                    Pawn.GotoState(EName.NAME_BOMBING);
                    m_fTimeSinceLastBomb = 0.0f;

                    Engine.Instance.AudioMgr.PlayActorCue("Salto01", Pawn);
                    // The bomb spawns at the pawn with its rotation and inherits the clamped
                    // velocity, and it is activated only after its mesh and 5 second fuse are set.
                    BomberPulseBombActor bomb = (BomberPulseBombActor)m_Level.SpawnActor(typeof(BomberPulseBombActor), Pawn.Location, Pawn.Rotation);
                    bomb.Mesh.StaticMesh = new ResourceName("Platforms.Special.PulseBomb");

                    bomb.SetLinearVelocity(vVelocity);
                    bomb.SecsToExplode = 5.0f;
                    bomb.ActivateBomb();
                }
            }
        }
    }
}
