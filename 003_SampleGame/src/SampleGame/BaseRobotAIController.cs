/*
 * Drives a robot pawn through a small state machine. The robot starts deactivated, SetPath
 * switches it to route following and turns the pawn on, and running out of path nodes sends it to
 * idle. Each Tick steers the pawn toward the current node while in the route state. While the pawn
 * is active, the robot also kills any human-controlled pawn it touches, except one holding a
 * grabbed actor and facing the robot. A deactivated pawn in the deactivated state slowly turns to
 * a fixed 180 degree yaw. Casts assume a BaseRobotPawn and a SamplePlayerController for the human.
 */
namespace SampleGame
{
    using System;
    using VallaDor;
    using VallaDor.Game;
    using VallaDor.Math;
    using VallaDor.Objects;
    using VallaDor.Objects.Controllers;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Class BaseRobotAIController.
    /// </summary>
    public class BaseRobotAIController : AIController
    {
        /// <summary>
        /// Current circuit node.
        /// </summary>
        protected PathNode m_CurrentPathNode;

        /// <summary>
        /// Initializes the controller object.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Every robot begins deactivated, and BeginState turns the pawn off here if one is
            // already possessed.
            GotoState(EName.NAME_DEACTIVATED);
        }

        /// <summary>
        /// Disposes the controller.
        /// </summary>
        public override void Dispose()
        {
            // Clears the route reference so the disposed controller no longer holds the node
            // chain.
            m_CurrentPathNode = null;
            base.Dispose();
        }

        /// <summary>
        /// Sets the update path node to be followed.
        /// </summary>
        /// <param name="node">Object holding the path node to be followed.</param>
        public void SetPath(PathNode node)
        {
            // This node is the first target, and UpdatePathFollow walks on from it through
            // GetNextNode.
            m_CurrentPathNode = node;

            // The state changes before TurnOn, and the cast below needs a non-null Pawn that is a
            // BaseRobotPawn.
            GotoState(EName.NAME_DOINGROUTE);

            ((BaseRobotPawn)Pawn).TurnOn();
        }

        /// <summary>
        /// Controller Update.
        /// </summary>
        /// <param name="DeltaTime">Elapsed time in seconds</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            if (Pawn != null)
            {
                BaseRobotPawn robotPawn = (BaseRobotPawn)Pawn;

                // Path following runs only in the route state, so switching to idle at the end of
                // the route stops it.
                if (m_CurrentStateName == EName.NAME_DOINGROUTE)
                {
                    this.UpdatePathFollow((float)DeltaTime.TotalSeconds);
                }

                // Contact kills happen only while the robot is not deactivated.
                if (!robotPawn.IsDeactivated())
                {
                    // Check if killing player
                    foreach (Actor collidingActor in Pawn.CollidingActors)
                    {
                        if (collidingActor is Pawn)
                        {
                            Pawn pawn = (Pawn)collidingActor;

                            // Only human-controlled pawns are checked, and their controller is
                            // cast to SamplePlayerController, which throws for any other
                            // controller type.
                            if (pawn.IsHumanControlled())
                            {
                                SamplePlayerController sampleController = (SamplePlayerController)pawn.Controller;
                                if (sampleController.GrabbedActor != null)
                                {
                                    // Unit vector pointing from the player toward the robot.
                                    Vector3 vToPlayer = robotPawn.Location - pawn.Location;
                                    vToPlayer.Normalize();

                                    // If moving away, kill player
                                    if (Vector3.Dot(pawn.WorldMatrix.Forward, vToPlayer) < 0.5f)
                                    {
                                        // A player holding an actor dies when their facing and the
                                        // direction to the robot differ by more than 60 degrees
                                        // (dot below 0.5). A robot straight behind gives -1 and
                                        // kills, while one straight ahead gives 1 and the player
                                        // survives.
                                        pawn.Die();
                                    }
                                }
                                else
                                {
                                    // Player killed
                                    pawn.Die();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The deactivated pawn eases toward yaw 180 around Up, blending by
                    // RobotTurnSpeed times seconds each frame. For example, speed 2 at 0.016 s
                    // covers about 3% of the remaining turn.
                    if (m_CurrentStateName == EName.NAME_DEACTIVATED)
                    {
                        Quaternion oldRotation = m_Pawn.Rotation;

                        Quaternion newRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(180));
                        m_Pawn.Rotation = Quaternion.Lerp(oldRotation, newRotation, ((BaseRobotPawn)m_Pawn).RobotTurnSpeed * (float)DeltaTime.TotalSeconds);
                    }
                }
            }
        }

        /// <summary>
        /// Update the path to be followed.
        /// </summary>
        /// <param name="fDeltaTime">Elapsed time in seconds.</param>
        private void UpdatePathFollow(float fDeltaTime)
        {
            // Does nothing without both a pawn and a current node.
            if (m_Pawn != null && m_CurrentPathNode != null)
            {
                Vector3 vDist = m_CurrentPathNode.Location - m_Pawn.Location;
                // Arrival is tested in the horizontal plane only, so a height difference does not
                // stop the robot from advancing.
                vDist.Y = 0.0f;

                float fSqDist = vDist.LengthSquared();
                // 1024 is a squared distance, so a node counts as reached within 32 units
                // horizontally.
                if (fSqDist <= 1024.0f)
                {
                    // On the last node GetNextNode gives null, so the state goes to idle and the
                    // method returns without setting a velocity this frame.
                    m_CurrentPathNode = m_CurrentPathNode.GetNextNode();

                    if (m_CurrentPathNode == null)
                    {
                        GotoState(EName.NAME_IDLE);
                        return;
                    }

                    // Unlike the first distance, this one keeps its Y part, so the move direction
                    // toward a new node can point partly up or down.
                    vDist = m_CurrentPathNode.Location - m_Pawn.Location;
                }

                vDist.Normalize();

                // Walk speed sets the speed along the direction, and the current vertical velocity
                // is added back so vertical motion set elsewhere is kept.
                float fVertVelocity = m_Pawn.LinearVelocity.Y;
                m_Pawn.SetLinearVelocity((vDist * ((BaseRobotPawn)m_Pawn).RobotWalkSpeed) + new Vector3(0, fVertVelocity, 0));

                // Flattened again for facing, since the direction may carry a vertical part after
                // advancing.
                vDist.Y = 0.0f;
                vDist.Normalize();

                if (vDist.LengthSquared() > 0.0f)
                {
                    Quaternion oldRotation = m_Pawn.Rotation;

                    // Atan2(-x, -z) gives the yaw that points the -Z forward along the direction.
                    // For example, (0,0,-1) gives yaw 0 and (1,0,0) gives -90 degrees.
                    Quaternion newRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, (float)System.Math.Atan2(-vDist.X, -vDist.Z));
                    m_Pawn.Rotation = Quaternion.Lerp(oldRotation, newRotation, ((BaseRobotPawn)m_Pawn).RobotTurnSpeed * fDeltaTime);
                }
            }
        }

        /// <summary>
        /// Perform game code after a new state was entered.
        /// </summary>
        /// <param name="prevState">Name of the previous state.</param>
        protected override void BeginState(EName prevState)
        {
            base.BeginState(prevState);

            // Entering the deactivated state turns the pawn off, and the null check lets the state
            // be entered while no pawn is possessed.
            if (m_CurrentStateName == EName.NAME_DEACTIVATED && Pawn != null)
            {
                ((BaseRobotPawn)Pawn).TurnOff();
            }
        }

        /// <summary>
        /// Called when controller's pawn dieds.
        /// </summary>
        public override void PawnDied()
        {
            // The none-state guard makes base death handling run once, even if PawnDied is called
            // again.
            if (!IsInState(EName.NAME_NONE))
            {
                base.PawnDied();

                GotoState(EName.NAME_NONE);
            }
        }
    }
}
