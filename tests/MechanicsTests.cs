/*
 * Plays single shipped maps through GameDriver.Play and checks each mechanic by what it does:
 * actor states, recorded sound cues, pawn positions, the dying flag, score and the save file. The
 * constructor resets stored game data before it creates the driver. Dispose resets the data again
 * after disposing the driver, so nuts, scores or unlocks saved by one test do not carry into the
 * next, and it also sets trial mode to true. The timings in ticks and seconds depend on where each
 * map places its actors relative to the robot's start.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SampleGame;
using Tests.Support;
using VallaDor;
using VallaDor.Game;
using VallaDor.Objects;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The level mechanics as the shipped maps place and wire them, played through the real Game1:
    /// the level is picked on the level select, then the robot is driven with pad input.
    /// </summary>
    [Collection("Engine")]
    public class MechanicsTests : IDisposable
    {
        /// <summary>
        /// Full stick deflection along X, passed to Hold to walk the robot.
        /// </summary>
        private static readonly Vector2 Left = new Vector2(-1, 0);
        private static readonly Vector2 Right = new Vector2(1, 0);

        private readonly GameDriver m_Driver;

        public MechanicsTests()
        {
            GameDriver.ResetGameData();
            m_Driver = new GameDriver();
        }

        public void Dispose()
        {
            m_Driver.Dispose();
            GameDriver.ResetGameData();
            Guide.SetTrialModeForTest(true);
        }

        /// <summary>
        /// Reads the cue log rather than the audio. A cue played at any point since the log was
        /// last cleared counts.
        /// </summary>
        private static bool Played(string cue) { return SoundBank.PlayedCues.Contains(cue); }

        [Fact]
        public void Doors_YOpensTheNearDoor_WhichClosesByItselfOnceNoPawnIsNear()
        {
            m_Driver.Play("Level_A02");
            DoorActor door = m_Driver.Find<DoorActor>("Door");
            Pawn robot = m_Driver.Player.Pawn;
            Assert.True(door.IsInState(EName.NAME_CLOSED));

            // Walking into the closed door stops the robot before it.
            m_Driver.Hold(0, 90, Right);
            // This stop position is the lower bound for the door's X below.
            float stoppedX = robot.Location.X;
            // Y near the closed door starts it opening, and 0.5 s lets it finish.
            m_Driver.Press(Buttons.Y);
            Assert.True(Played("Puerta_Open"));
            m_Driver.Seconds(0.5f);
            Assert.True(door.IsOpen());
            // Open, it lets the robot through.
            m_Driver.Hold(0, 60, Right);
            // The door's X lying between where the robot stopped and where it is now shows that
            // the robot passed through the doorway.
            Assert.InRange(door.Location.X, stoppedX, robot.Location.X);

            // The robot stays near: the door stays open. Walking off beyond 448 closes it.
            m_Driver.Seconds(1f);
            Assert.True(door.IsOpen());
            m_Driver.Hold(0, 170, Left);
            // The extra second gives the door time to find no pawn near and close.
            m_Driver.Seconds(1f);
            Assert.True(Played("Puerta_Close"));
            Assert.True(door.IsInState(EName.NAME_CLOSED));
        }

        [Fact]
        public void Switches_YTurnsTheSwitchOn_UnlockingTheFarDoorAndLights_AndTheZoneTurnsItOff()
        {
            m_Driver.Play("Level_A02");
            SwitchActor lever = m_Driver.Find<SwitchActor>("Switch");
            DoorActor farDoor = m_Driver.Find<DoorActor>("FarDoor");
            PointLightActor lamp = m_Driver.Find<PointLightActor>("Lamp");
            Assert.True(farDoor.IsLocked);
            // The lamp's colour was animated at level start.
            Assert.Equal(new Color(255, 160, 0), lamp.Light.Color);

            // Thirty ticks left bring the robot within reach of the switch for Y.
            m_Driver.Hold(0, 30, Left);
            m_Driver.Press(Buttons.Y);
            Assert.True(lever.IsOn);
            Assert.True(Played("Switch_ON"));
            // The lamp brightness changes as soon as the switch goes on, but the far door is
            // checked only after two more ticks.
            Assert.Equal(2f, lamp.Light.Brightness);
            m_Driver.Ticks(2);
            Assert.False(farDoor.IsLocked);
            Assert.True(farDoor.IsInState(EName.NAME_OPENING));
            // Nobody is near the far door: once open it closes again by itself.
            m_Driver.Seconds(1.5f);
            Assert.True(Played("Puerta_Close"));
            Assert.True(farDoor.IsInState(EName.NAME_CLOSED));

            // The closed door at X 180 stops the robot; Y opens it and the robot walks on.
            m_Driver.Hold(0, 150, Right);
            m_Driver.Press(Buttons.Y);
            m_Driver.Seconds(0.5f);
            m_Driver.Hold(0, 60, Right);
            // Walking on past the door takes the robot into the zone that turns the switch off.
            // Two ticks later the far door is locked again and the lamp is dimmed to 0.2.
            Assert.False(lever.IsOn);
            Assert.True(Played("Switch_OFF"));
            m_Driver.Ticks(2);
            Assert.True(farDoor.IsLocked);
            Assert.Equal(0.2f, lamp.Light.Brightness);
        }

        [Fact]
        public void FloorButton_TheR2RobotWalkingOntoItOpensTheGate()
        {
            m_Driver.Play("Level_A07");
            GroundButtonActor button = m_Driver.Find<GroundButtonActor>("Button");
            DoorActor gate = m_Driver.Find<DoorActor>("Gate");
            Assert.True(button.IsInState(EName.NAME_IDLE));

            // No input is given: the R2 robot reaches the button by itself within 2.5 s.
            m_Driver.Seconds(2.5f);
            Assert.True(button.IsInState(EName.NAME_PRESSED));
            Assert.True(Played("Compuerta_ON"));
            Assert.True(gate.IsOpen());
        }

        [Fact]
        public void Pistons_TheCrusherSwitchedOnAtStartCrushesTheRobotStandingUnderIt()
        {
            m_Driver.Play("Level_A04");
            // No input is given: the robot starts under the crusher, so waiting is enough for the
            // loop cue, the impact and the death.
            m_Driver.Seconds(2.5f);
            Assert.True(Played("Piston_LOOP"));
            Assert.True(Played("Piston_Impacto"));
            Assert.True(m_Driver.Dying);
        }

        [Fact]
        public void LaserCanons_TheCannonFiresAlongTheFloorAndItsLaserKillsTheRobot()
        {
            m_Driver.Play("Level_A06");
            Assert.True(m_Driver.Find<LaserCanonActor>("Canon").CanonEnabled);
            // No input is given: the cannon's shot along the floor reaches the robot where it
            // stands.
            m_Driver.Seconds(2.5f);
            Assert.True(Played("Laser_Shoot"));
            Assert.True(Played("Laser_Impact"));
            Assert.True(m_Driver.Dying);
        }

        [Fact]
        public void Saws_TheSawOnItsRouteComesDownTheFloorAndCutsTheRobot_AndStopsWhereItsRouteEnds()
        {
            m_Driver.Play("Level_A05");
            SawActor saw = m_Driver.Find<SawActor>("Saw");
            Assert.True(saw.IsInState(EName.NAME_DOINGROUTE));
            // Within one second the saw comes down the floor to the robot.
            m_Driver.Seconds(1f);
            Assert.True(m_Driver.Dying);

            // A route that ends at a node with no next node stops the saw there.
            PathNode end = (PathNode)saw.Level.SpawnActor(typeof(PathNode), new Vector3(100f, 64f, 0f), Quaternion.Identity);
            // The freshly spawned node has no next node. After the saw stops there, its location
            // is compared a second later to show that it stays put.
            saw.SetRoute(end);
            m_Driver.Seconds(1f);
            Assert.True(saw.IsInState(EName.NAME_NONE));
            Vector3 stopped = saw.Location;
            m_Driver.Seconds(1f);
            Assert.Equal(stopped, saw.Location);
        }

        [Fact]
        public void PulseBombs_ArmedWithY_ChainToTheNextBombAndShortCircuitTheRobot()
        {
            m_Driver.Play("Level_A07");
            PulseBombActor bomb1 = m_Driver.Find<PulseBombActor>("Bomb1");
            PulseBombActor bomb2 = m_Driver.Find<PulseBombActor>("Bomb2");
            BaseRobotPawn patrol = m_Driver.Find<BaseRobotPawn>("Patrol");
            Assert.False(patrol.IsDeactivated());

            m_Driver.Press(Buttons.Y);
            Assert.True(bomb1.IsInState(EName.NAME_ON));
            Assert.True(Played("Granada_Beep"));
            // Walking left for 90 ticks takes the robot away from the bombs, so the chain blast
            // deactivates Patrol while the player survives.
            m_Driver.Hold(0, 90, Left);
            m_Driver.Seconds(4f);
            Assert.True(Played("Granada_Explo"));
            Assert.True(bomb1.IsInState(EName.NAME_DEAD));
            Assert.True(bomb2.IsInState(EName.NAME_DEAD));
            Assert.True(patrol.Controller.IsInState(EName.NAME_DEACTIVATED));
            Assert.True(m_Driver.Info.CurrentScore > 0);
            Assert.False(m_Driver.Dying);
        }

        [Fact]
        public void Asteroids_TheFieldEmitsAtStartAndTheAsteroidKillsTheRobotUnderIt()
        {
            m_Driver.Play("Level_A08");
            // The asteroid field is already emitting, so one second without input is enough.
            m_Driver.Seconds(1f);
            Assert.True(Played("Granada_Explo"));
            Assert.True(m_Driver.Dying);
        }

        [Fact]
        public void Cart_ThePlayerDrivesIt_ItsBackCannonClearsTheRobot_AndTheObstacleWrecksIt()
        {
            m_Driver.Play("Level_A09");
            VagonPawn cart = m_Driver.Find<VagonPawn>("Vagon");
            // On this map the player starts in the cart, not in a robot.
            Assert.Same(cart, m_Driver.Player.Pawn);
            Assert.True(m_Driver.Player.IsInState(EName.NAME_PLAYERDRIVING));
            float x = cart.Location.X;
            // No input is given, yet the cart must cover more than 200 units in 0.8 s, so it
            // drives forward by itself.
            m_Driver.Seconds(0.8f);
            Assert.True(cart.Location.X > x + 200);
            Assert.True(Played("Laser_Shoot"));
            Assert.True(m_Driver.Find<BaseRobotPawn>("Guard").IsDead);
            m_Driver.Press(Buttons.A);
            Assert.True(Played("Salto_Potente"));
            // The jump is not expected to clear the obstacle: within 2 s the cart is wrecked and
            // the player is dying.
            m_Driver.Seconds(2f);
            Assert.True(cart.IsDead);
            Assert.True(m_Driver.Dying);
        }

        [Fact]
        public void Nuts_PickedOnTheWayToTheExit_AreSavedAtTheLevelsEnd()
        {
            m_Driver.Play("Level_A02");
            // Y opens the door at X 180 on the way.
            m_Driver.Press(Buttons.Y);
            m_Driver.Seconds(0.5f);
            // Two hundred ticks right pass all four nuts and reach the exit. The names are
            // map-qualified and sorted, so the pickup order does not matter.
            m_Driver.Hold(0, 200, Right);
            Assert.Equal(new[] { "Level_A02.Nut1", "Level_A02.Nut2", "Level_A02.Nut3", "Level_A02.Nut4" }, m_Driver.Info.PickedItems.OrderBy(s => s).ToArray());
            Assert.True(Played("Checkpoint"));
            // Four ticks let the completed menu open and the save be written.
            m_Driver.Ticks(4);
            Assert.Contains(Engine.Instance.Views[0].OpenedUIScenes, s => s is LevelCompletedMenu);
            Assert.Equal(4, GameData.GetNutCount());
            // Level_A14 stays locked after these four nuts are saved.
            Assert.True(GameData.IsLevelLocked(m_Driver.Info.GetLevelIndex("Level_A14")));
            Assert.Single(Directory.GetFiles(m_Driver.StorageRoot, GameStaticData.DataFilename, SearchOption.AllDirectories));
        }

        [Fact]
        public void Movers_TheLiftFollowsItsRoute_AndTheZoneSendsThePlatformToItsNode()
        {
            m_Driver.Play("Level_A05");
            Mover lift = m_Driver.Find<Mover>("Lift");
            Mover bridge = m_Driver.Find<Mover>("Bridge");
            Assert.True(lift.IsInState(EName.NAME_DOINGROUTE));
            float y = lift.Location.Y;
            // The lift must have moved on Y during these 40 ticks of walking left.
            m_Driver.Hold(0, 40, Left);
            Assert.NotEqual(y, lift.Location.Y);
            m_Driver.Seconds(2.5f);
            Assert.True(bridge.IsInState(EName.NAME_IDLE));
            // The bridge, sent by the zone, must stand idle exactly on BridgeNode after 2.5 s.
            Assert.Equal(m_Driver.Find<PathNode>("BridgeNode").Location, bridge.Location);
        }
    }
}
