using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using SampleGame;
using Tests.Support;
using VallaDor;
using VallaDor.Math;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Driving the player's robot in the shipped maps, reached through the menu as a player does:
    /// LevelProto2 (a switch and a wall on the left, a step and the floor's edge on the right) and
    /// Level_A03 (a crate and a deactivated R3 on the left, an enemy patrolling from the right).
    /// </summary>
    [Collection("Engine")]
    public class RobotTests : IDisposable
    {
        private static readonly Vector2 StickLeft = new Vector2(-1f, 0f);
        private static readonly Vector2 StickRight = new Vector2(1f, 0f);

        private readonly GameDriver m_Driver = new GameDriver();

        public void Dispose()
        {
            m_Driver.Dispose();
        }

        /// <summary>
        /// Title, Start on the main list, then level select (which opens on level 1) moved right
        /// to the level; A is held one frame only, so it is up before the robot is possessed.
        /// </summary>
        private SamplePlayerController OpenLevel(int levelIndex)
        {
            m_Driver.ToLevelSelect(levelIndex);
            m_Driver.Hold(Buttons.A, 1);
            m_Driver.Seconds(0.5f);
            Assert.Equal(m_Driver.Info.GetMapName(levelIndex), m_Driver.Game.World.CurrentMap);
            return m_Driver.Player;
        }

        /// <summary>Walks with the left stick until the pawn passes x (or gives up after 10 s).</summary>
        private void WalkTo(Pawn pawn, float x, Buttons buttons = 0)
        {
            Vector2 stick = x > pawn.Location.X ? StickRight : StickLeft;
            for (int i = 0; i < 600 && (x - pawn.Location.X) * stick.X > 0f; i++)
            {
                m_Driver.Hold(buttons, 1, stick);
            }
        }

        [Fact]
        public void Walk_StandsOnFloorClimbsStepFallsOffEdgeAndIsBlockedByWall()
        {
            SamplePlayerController player = OpenLevel(2);
            Pawn robot = player.Pawn;
            Assert.Equal(Actor.EPhysics.PHYS_Walking, robot.Physics);
            Assert.InRange(robot.Location.Y, 0f, 1f);
            Assert.True(Vector3.Distance(Vector3.Up, robot.FloorNormal) < 1e-4f, "floor normal " + robot.FloorNormal);

            // Left: past the switch (no collision) into the wall at X -500; the robot turns to face
            // where it walks.
            m_Driver.Hold(0, 150, StickLeft);
            Assert.InRange(robot.Location.X, -500f + 36f - 1f, -500f + 36f + 1f);
            Assert.InRange(robot.Location.Y, 0f, 1f);
            Assert.True(QuatUtils.GetVectorBaseForward(robot.Rotation).X < -0.95f);

            // Right: up the 12-high step (the step height is 16), then off the floor's edge at 500.
            WalkTo(robot, 300f);
            Assert.Equal(Actor.EPhysics.PHYS_Walking, robot.Physics);
            Assert.InRange(robot.Location.Y, 11.5f, 13f);
            Assert.True(QuatUtils.GetVectorBaseForward(robot.Rotation).X > 0.95f);
            WalkTo(robot, 560f);
            m_Driver.Ticks(20);
            Assert.Equal(Actor.EPhysics.PHYS_Falling, robot.Physics);
            Assert.True(robot.Location.Y < -50f, "Y " + robot.Location.Y);
        }

        [Fact]
        public void Jump_ImpulseComesWhenTheJumpClipEnds_AndRepeats()
        {
            SamplePlayerController player = OpenLevel(2);
            Pawn robot = player.Pawn;
            for (int jump = 0; jump < 2; jump++)
            {
                SoundBank.PlayedCues.Clear();
                m_Driver.Hold(Buttons.A, 3);
                // The 0.1 s jump clip is still playing: no impulse yet.
                Assert.Equal(EName.NAME_JUMPING, player.CurrentStateName);
                Assert.InRange(robot.Location.Y, 0f, 1f);

                float peak = 0f;
                for (int i = 0; i < 90; i++)
                {
                    m_Driver.Ticks(1);
                    peak = System.Math.Max(peak, robot.Location.Y);
                }
                Assert.InRange(peak, 200f, 240f);
                Assert.Equal(EName.NAME_PLAYERWALKING, player.CurrentStateName);
                Assert.Equal(Actor.EPhysics.PHYS_Walking, robot.Physics);
                Assert.InRange(robot.Location.Y, 0f, 1f);
                Assert.Contains("Salto01", SoundBank.PlayedCues);
                Assert.Contains("Caida", SoundBank.PlayedCues);
            }
        }

        [Fact]
        public void TakeOver_OnXReleaseTheRobotInFrontIsPossessedAndTheOldOneGoesBackToItsAI()
        {
            SamplePlayerController player = OpenLevel(3);
            BaseRobotPawn first = (BaseRobotPawn)player.Pawn;
            BaseRobotPawn r3 = m_Driver.Find<BaseRobotPawn>("RobotR3");
            Assert.Null(player.TransferCandidate);

            // Face left (the crate stops the walk); the deactivated R3 is within reach in front.
            m_Driver.Hold(0, 30, StickLeft);
            Assert.Same(r3, player.TransferCandidate);

            SoundBank.PlayedCues.Clear();
            m_Driver.Hold(Buttons.X, 10);
            Assert.Same(first, player.Pawn);
            m_Driver.Ticks(2);

            Assert.Same(r3, player.Pawn);
            Assert.Same(player, r3.Controller);
            Assert.IsType<BaseRobotAIController>(first.Controller);
            Assert.Equal(EName.NAME_DEACTIVATED, first.Controller.CurrentStateName);
            Assert.True(first.IsDeactivated());
            Assert.Contains("Robot_Activacion", SoundBank.PlayedCues);

            // A robot pushed by another robot moves by the push once.
            float x = first.Location.X;
            first.PushedBy(r3, new Vector3(10f, 0f, 0f));
            m_Driver.Ticks(1);
            Assert.InRange(first.Location.X, x + 9.5f, x + 10.5f);
        }

        [Fact]
        public void Jetpack_R3RisesWhileAIsHeldAndComesDownAfter()
        {
            SamplePlayerController player = OpenLevel(3);
            m_Driver.Hold(0, 30, StickLeft);
            m_Driver.Hold(Buttons.X, 3);
            m_Driver.Ticks(2);
            Pawn r3 = player.Pawn;
            Assert.IsType<R3RobotPawn>(r3);

            SoundBank.PlayedCues.Clear();
            m_Driver.Hold(Buttons.A, 60);
            // A jump peaks near 220; the jetpack climbs at up to 350 a second while A is held.
            Assert.True(r3.Location.Y > 250f, "Y " + r3.Location.Y);
            Assert.Equal(EName.NAME_PLAYERWALKING, player.CurrentStateName);
            Assert.Contains("Jetpack_INI", SoundBank.PlayedCues);
            Assert.Contains("Jetpack_LOOP", SoundBank.PlayedCues);

            m_Driver.Seconds(2f);
            Assert.Equal(Actor.EPhysics.PHYS_Walking, r3.Physics);
            Assert.InRange(r3.Location.Y, 0f, 1f);
            Assert.Contains("Jetpack_FIN", SoundBank.PlayedCues);
        }

        [Fact]
        public void Grab_HoldingRTCarriesTheCrateAtTheSocketAndLettingGoPutsItDownInFront()
        {
            SamplePlayerController player = OpenLevel(3);
            Pawn robot = player.Pawn;
            GrabableItemActor crate = m_Driver.Find<GrabableItemActor>("Crate");
            m_Driver.Hold(0, 40, StickLeft);
            Assert.Same(crate, player.GrabCandidate);

            SoundBank.PlayedCues.Clear();
            m_Driver.Hold(Buttons.RightTrigger, 30);
            Assert.Same(crate, player.GrabbedActor);
            Assert.Equal(CollisionComponent.ECollisionType.NoCollision, crate.CollisionComponent.CollisionType);
            Assert.Same(robot.Mesh, crate.Mesh.BaseComponent);
            Assert.Contains("Item_Coger", SoundBank.PlayedCues);

            // Carried along while RT stays down.
            float startX = robot.Location.X;
            m_Driver.Hold(Buttons.RightTrigger, 40, StickLeft);
            Assert.True(robot.Location.X < startX - 50f);
            // Placed on the robot before this frame's move.
            Assert.True(Vector3.Distance(robot.Location, crate.Location) < 10f, "crate " + crate.Location + " robot " + robot.Location);

            // Let go: set down in front (the robot faces -X) and blocking again.
            m_Driver.Ticks(30);
            Assert.Null(player.GrabbedActor);
            Assert.Null(crate.Mesh.BaseComponent);
            Assert.Equal(CollisionComponent.ECollisionType.BlockAll, crate.CollisionComponent.CollisionType);
            Assert.InRange(robot.Location.X - crate.Location.X, 60f, 75f);
            Assert.InRange(crate.Location.Y, 0f, 1f);
            Assert.Contains("Item_Soltar", SoundBank.PlayedCues);
        }

        [Fact]
        public void ContextualAction_TogglesTheSwitchInReach_AndRefusesWithNothingInReach()
        {
            SamplePlayerController player = OpenLevel(2);
            SwitchActor lever = m_Driver.Find<SwitchActor>("Switch");

            // The switch is 300 away: out of reach (256).
            Assert.Null(player.ContextualTarget);
            SoundBank.PlayedCues.Clear();
            m_Driver.Press(Buttons.Y);
            Assert.Equal(new[] { "Puerta_Negacion" }, SoundBank.PlayedCues);
            Assert.False(lever.IsOn);

            m_Driver.Hold(0, 20, StickLeft);
            Assert.Same(lever, player.ContextualTarget);
            Assert.Equal("Activate", player.ContextualString);
            m_Driver.Press(Buttons.Y);
            Assert.True(lever.IsOn);
            Assert.Contains("Switch_ON", SoundBank.PlayedCues);
            m_Driver.Press(Buttons.Y);
            Assert.False(lever.IsOn);
            Assert.Contains("Switch_OFF", SoundBank.PlayedCues);
        }

        [Fact]
        public void Stomp_LandingOnAnActiveEnemyKillsItAndScores()
        {
            SamplePlayerController player = OpenLevel(3);
            BaseRobotPawn robot = (BaseRobotPawn)player.Pawn;
            BaseRobotPawn enemy = m_Driver.Find<BaseRobotPawn>("Enemy");
            Assert.False(enemy.IsDeactivated());

            // Wait ahead of the enemy walking its route toward the start, and jump as it comes.
            WalkTo(robot, 150f);
            for (int i = 0; i < 300 && enemy.Location.X - robot.Location.X > 190f; i++)
            {
                m_Driver.Ticks(1);
            }
            m_Driver.Hold(Buttons.A, 3);
            for (int i = 0; i < 120 && !enemy.IsDead; i++)
            {
                m_Driver.Ticks(1);
            }

            Assert.True(enemy.IsDead);
            Assert.False(robot.IsDead);
            Assert.Equal(EName.NAME_PLAYERWALKING, player.CurrentStateName);
            // The bounce.
            Assert.Equal(Actor.EPhysics.PHYS_Jumping, robot.Physics);
            Assert.True(robot.LinearVelocity.Y > 500f);
            // A kill within a second (real time) of the last score time counts double, and that
            // time starts when the controller is made.
            Assert.Contains(m_Driver.Info.CurrentScore, new[] { enemy.Score, 2 * enemy.Score });
        }

        [Fact]
        public void Touch_WalkingIntoAnActiveEnemyKillsThePlayer()
        {
            SamplePlayerController player = OpenLevel(3);
            BaseRobotPawn robot = (BaseRobotPawn)player.Pawn;
            BaseRobotPawn enemy = m_Driver.Find<BaseRobotPawn>("Enemy");

            for (int i = 0; i < 300 && !robot.IsDead; i++)
            {
                m_Driver.Hold(0, 1, StickRight);
            }
            // Positioned cues start on the next audio update.
            m_Driver.Ticks(2);

            Assert.True(robot.IsDead);
            Assert.Equal(EName.NAME_DYING, player.CurrentStateName);
            Assert.False(player.IsInputEnabled());
            Assert.False(enemy.IsDead);
            Assert.Equal(0, m_Driver.Info.CurrentScore);
            Assert.Contains("Muerte_Toque", SoundBank.PlayedCues);
        }

        [Fact]
        public void Camera_FollowsFromTheSide()
        {
            SamplePlayerController player = OpenLevel(2);
            Pawn robot = player.Pawn;
            m_Driver.Seconds(1f);

            // 1000 back along the level's side axis (+Z), pitched 6 degrees down, looking at a
            // point 150 above the robot.
            Vector3 back = new Vector3(0f, (float)System.Math.Sin(MathHelper.ToRadians(6f)), (float)System.Math.Cos(MathHelper.ToRadians(6f)));
            Vector3 offset = Vector3.Up * 150f + back * 1000f;
            Assert.True(Vector3.Distance(robot.Location + offset, player.CameraLocation) < 1f, "camera " + player.CameraLocation + " robot " + robot.Location);
            Vector3 look = Vector3.Transform(Vector3.Forward, player.CameraRotation);
            Assert.True(Vector3.Dot(look, -back) > 0.9999f, "look " + look);
            Assert.Equal(player.CameraLocation, m_Driver.Game.World.LocalPlayers[player].View.Camera.Location);

            // It trails a walk along the level, then catches up.
            m_Driver.Hold(0, 40, StickLeft);
            Assert.True(player.CameraLocation.X > robot.Location.X + 20f);
            m_Driver.Seconds(3f);
            Assert.True(Vector3.Distance(robot.Location + offset, player.CameraLocation) < 2f, "camera " + player.CameraLocation + " robot " + robot.Location);
        }
    }
}
