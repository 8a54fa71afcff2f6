using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SampleGame;
using Tests.Support;
using VallaDor;
using VallaDor.Core;
using VallaDor.Game;
using VallaDor.Objects;
using VallaDor.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Enemy robots, the bomber and the level-script actions, each played through Game1 on the map
    /// that places it (Level_A10..A15, Level_Robots).
    /// </summary>
    [Collection("Engine")]
    public class ScriptingTests : IDisposable
    {
        private static readonly Vector2 Left = new Vector2(-1, 0);
        private static readonly Vector2 Right = new Vector2(1, 0);

        private readonly GameDriver m_Driver;

        public ScriptingTests()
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

        private static World World { get { return BaseGame.Instance.World; } }

        private static View View { get { return Engine.Instance.Views[0]; } }

        private static List<UIObject> Objects(UIScene scene)
        {
            return (List<UIObject>)typeof(UIScene).GetField("m_UIObjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene);
        }

        /// <summary>Scenes opened besides the in-game HUD.</summary>
        private static List<UIScene> OtherScenes(SampleGameInfo info)
        {
            return View.OpenedUIScenes.Where(s => s != info.GameHUD).ToList();
        }

        [Fact]
        public void EnemyRobot_SleepsUntilItsRouteIsSet_FollowsTheNodes_AndIdlesHarmlessAtTheEnd()
        {
            m_Driver.Play("Level_A15");
            R1RobotPawn guard = m_Driver.Find<R1RobotPawn>("Guard");
            Assert.True(guard.Controller.IsInState(EName.NAME_DEACTIVATED));
            Assert.Equal(450f, guard.Location.X, 1);

            // The WakeZone sets its route: GuardPath1 (X 420) -> GuardPath2 (X 100) -> GuardPath3 (X -200, Z -200).
            while (guard.Controller.IsInState(EName.NAME_DEACTIVATED))
                m_Driver.Hold(0, 1, Right);
            Assert.True(guard.Controller.IsInState(EName.NAME_DOINGROUTE));
            Assert.False(guard.IsDeactivated());

            // Back off faster than it walks, and wait for it at the west end.
            m_Driver.Hold(0, 110, Left);
            m_Driver.Seconds(1f);
            Assert.True(guard.Location.X < 100f);
            m_Driver.Seconds(3f);
            Assert.True(guard.Controller.IsInState(EName.NAME_IDLE));
            Assert.InRange(guard.Location.X, -216f, -168f);
            Assert.InRange(guard.Location.Z, -232f, -168f);

            // Idle, it no longer kills: the player walks past it.
            Assert.True(guard.IsDeactivated());
            m_Driver.Hold(0, 90, Right);
            Assert.False(m_Driver.Dying);
            Assert.True(m_Driver.Player.Pawn.Location.X > -150f);
        }

        [Fact]
        public void Bomber_HoversOverThePlayer_DropsABombThatGoesOff_AndHoldsItsBombsUnderTheShelter()
        {
            m_Driver.Play("Level_A10");
            BomberRobotPawn bomber = m_Driver.Find<BomberRobotPawn>("Bomber");
            // SeqAct_BomberRobotControl "Enable Bombs" ran at level start (the map places it with bombs off).
            Assert.True(bomber.CanThrowBombs);
            Assert.True(Math.Abs(bomber.Location.X - m_Driver.Player.Pawn.Location.X) < 250f);

            // The first bomb falls at least 5 s into the level.
            m_Driver.Seconds(4.5f);
            Assert.InRange(bomber.Location.Y - m_Driver.Player.Pawn.Location.Y, 270f, 340f);
            BomberPulseBombActor bomb = World.Actors.Values.OfType<BomberPulseBombActor>().Single();
            Assert.True(bomb.IsInState(EName.NAME_ON));
            Assert.Contains("Granada_Beep", SoundBank.PlayedCues);

            // Under the Shelter (X 480..640) the bomber holds its bombs.
            for (int i = 0; i < 300 && m_Driver.Player.Pawn.Location.X < 500f; i++)
                m_Driver.Hold(0, 1, Right);
            Assert.InRange(m_Driver.Player.Pawn.Location.X, 480f, 640f);
            Assert.False(bomber.CanThrowBombs);

            // The bomb goes off 5 s after it fell; no other one comes while the player is sheltered.
            m_Driver.Seconds(5f);
            Assert.Contains("Granada_Explo", SoundBank.PlayedCues);
            Assert.True(bomb.IsInState(EName.NAME_DEAD));
            Assert.DoesNotContain(World.Actors.Values.OfType<BomberPulseBombActor>(), b => !b.IsInState(EName.NAME_DEAD));
            Assert.False(m_Driver.Dying);

            // Out of the shelter, it throws again.
            m_Driver.Hold(0, 60, Left);
            Assert.True(bomber.CanThrowBombs);
        }

        [Fact]
        public void LowGravity_SlowMotionZone_AmbientLoop_AndTeleporterPad()
        {
            m_Driver.Play("Level_A11", false);
            m_Driver.Ticks(1);
            Assert.Contains("AmbientLoop", SoundBank.PlayedCues);
            m_Driver.Seconds(1f);
            // SeqAct_Rand2 picked one of the two SeqAct_GravityFactor values.
            Assert.Contains(Engine.Instance.GravityFactor, new float[] { 0.5f, 0.75f });
            Assert.Equal(1f, Engine.Instance.TimeDilatation);

            // SlowZone (X 200..400): time at half speed inside, normal again on leaving.
            m_Driver.Hold(0, 70, Right);
            Assert.InRange(m_Driver.Player.Pawn.Location.X, 200f, 400f);
            Assert.Equal(0.5f, Engine.Instance.TimeDilatation);
            m_Driver.Hold(0, 140, Left);
            Assert.True(m_Driver.Player.Pawn.Location.X < 200f);
            Assert.Equal(1f, Engine.Instance.TimeDilatation);

            // The Teleporter pad (X -364..-236) sends the robot to TeleportTarget (X 560).
            for (int i = 0; i < 200 && m_Driver.Player.Pawn.Location.X < 400f; i++)
                m_Driver.Hold(0, 1, Left);
            Assert.InRange(m_Driver.Player.Pawn.Location.X, 500f, 600f);

            // Loading another map puts gravity back.
            World.RequestOpenMap = "Level_A10";
            m_Driver.Ticks(3);
            Assert.Equal(1f, Engine.Instance.GravityFactor);
        }

        [Fact]
        public void Intro_TextsAndCameraMoveWithInputOff_ThenTheRobotWalksIn_AndTheCameraKeepsToItsRange()
        {
            m_Driver.Play("Level_A13", false);

            // Intro: no robot yet, input off, the intro HUD with its three lines, the camera from CamStart.
            UISceneIntroHUD intro = m_Driver.Info.IntroHUD;
            Assert.Contains(intro, View.OpenedUIScenes);
            Assert.Null(m_Driver.Player.Pawn);
            Assert.False(m_Driver.Player.IsInputEnabled());
            Assert.Equal(new[] { "ASTEROID ALERT!", "Meteors are falling on sector A13.", "Reach the exit before it is too late." },
                Objects(intro).OfType<UITextureFontLabel>().Select(l => l.Caption).ToArray());
            Vector3 start = m_Driver.Player.Location;
            m_Driver.Seconds(1f);
            Assert.NotEqual(start, m_Driver.Player.Location);
            m_Driver.Seconds(1.6f);
            Assert.Equal(new Vector3(0, 400, 1100), m_Driver.Player.Location);

            // The text fades out, the HUD goes, the robot is possessed and walks in to WalkNode (X 128).
            for (int i = 0; i < 120 && m_Driver.Player.Pawn == null; i++)
                m_Driver.Ticks(1);
            Assert.DoesNotContain(intro, View.OpenedUIScenes);
            Assert.Same(m_Driver.Find<R1RobotPawn>("Robot"), m_Driver.Player.Pawn);
            Assert.False(m_Driver.Player.IsInputEnabled());
            m_Driver.Seconds(1.5f);
            Assert.InRange(m_Driver.Player.Pawn.Location.X, 100f, 160f);
            Assert.True(m_Driver.Player.IsInputEnabled());

            Assert.True(m_Driver.Player.CameraXRangeEnabled);
            Assert.Equal(new Vector2(-300, 700), m_Driver.Player.CameraXRange);
            Assert.Equal(Vector3.Zero, m_Driver.Player.CameraOffset);
            // LookUpZone (X 336..464): the camera looks higher, and back on leaving.
            m_Driver.Hold(0, 60, Right);
            Assert.Equal(new Vector3(0, 200, 0), m_Driver.Player.CameraOffset);
            m_Driver.Hold(0, 80, Left);
            Assert.Equal(Vector3.Zero, m_Driver.Player.CameraOffset);
        }

        [Fact]
        public void LevelTitle_TutorialMessage_RobotSpecNearTheShowcase_AndTheTurningFan()
        {
            m_Driver.Play("Level_A12", false);
            SampleGameInfo info = m_Driver.Info;
            StaticMeshActor fan = m_Driver.Find<StaticMeshActor>("Fan");
            Quaternion fanStart = fan.Rotation;

            // Once the fade-in is over, the title types "Level 13" and the level description.
            m_Driver.Seconds(0.5f);
            Assert.Empty(OtherScenes(info));
            m_Driver.Seconds(2f);
            UIScene title = OtherScenes(info).Single();
            Assert.Equal(new[] { "Level 13", "Jump master" }, Objects(title).OfType<UITextureFontLabel>().Select(l => l.Caption).ToArray());
            Assert.Contains("Texto_02", SoundBank.PlayedCues);
            Assert.NotEqual(fanStart, fan.Rotation);

            // It closes by itself, and the tutorial message shows in the HUD.
            m_Driver.Seconds(2f);
            Assert.Empty(OtherScenes(info));
            Assert.Single(Objects(info.GameHUD).OfType<UITutorialMsg>());

            // Next to the Showcase robot (SpecZone X 186..314) its spec types out, and goes on leaving.
            m_Driver.Hold(0, 60, Right);
            m_Driver.Seconds(2f);
            UIScene spec = OtherScenes(info).Single();
            Assert.Equal("VT-J", Objects(spec).OfType<UITextureFontLabel>().First().Caption);
            m_Driver.Hold(0, 80, Left);
            m_Driver.Seconds(1f);
            Assert.Empty(OtherScenes(info));
        }

        [Fact]
        public void Pit_WestOfTheFloor_KillsTheRobotAtOnce()
        {
            m_Driver.Play("Level_A15");
            // Off the west end of the floor (X -700) into the Pit: SeqAct_KillPawn on the player.
            m_Driver.Hold(0, 200, Left);
            m_Driver.Seconds(0.5f);
            Assert.True(m_Driver.Dying);
            Assert.True(m_Driver.Player.Pawn.Location.Y > -1000f);
        }

        [Fact]
        public void AutosaveWarning_OncePerSession_AndTheAbyssIsGameOver()
        {
            m_Driver.Play("Level_A14");
            UIScene warning = OtherScenes(m_Driver.Info).Single();
            Assert.False(m_Driver.Info.ShowAutosaveWarning);
            Assert.Equal(2, Objects(warning).OfType<UISprite>().Count());
            // Logo 4 s, message 6 s (with their fades), then the scene closes.
            m_Driver.Seconds(11f);
            Assert.Empty(OtherScenes(m_Driver.Info));

            // Walking off the west end (X -700) into the Abyss: SeqAct_GameOver, then the game-over menu.
            // (long before the fall to Y -8000 would end the game).
            m_Driver.Hold(0, 200, Left);
            m_Driver.Seconds(0.5f);
            Assert.True(m_Driver.Dying);
            Assert.Contains(View.OpenedUIScenes, s => s is UISceneGameOverMenu);
            Assert.True(m_Driver.Player.Pawn.Location.Y > -4000f);
        }

        [Fact]
        public void EndCredits_RollInTheLastLevel_BSkipsThem_AndTheGameGoesBackToTheMainMenu()
        {
            // Level_Robots is reached from Level_A14's exit (X 672), Continue on the level-completed menu.
            m_Driver.Play("Level_A14");
            m_Driver.Hold(0, 200, Right);
            m_Driver.Seconds(0.5f);
            Assert.Contains(View.OpenedUIScenes, s => s is LevelCompletedMenu);
            m_Driver.Press(Buttons.A);
            m_Driver.Ticks(3);
            Assert.Equal("Level_Robots", World.CurrentMap);

            m_Driver.Seconds(1f);
            UIScene credits = OtherScenes(m_Driver.Info).Single();
            Assert.Contains(Objects(credits).OfType<UITextureFontLabel>(), l => l.Caption == "Special Thanks");

            // B (SeqEvent_SkipRequested): Abort closes the credits, Finished opens MainMenu (SeqAct_OpenLevel).
            m_Driver.Hold(Buttons.B, 2);
            m_Driver.Ticks(4);
            Assert.Equal("MainMenu", World.CurrentMap);
            Assert.DoesNotContain(credits, View.OpenedUIScenes);
            Assert.DoesNotContain(View.OpenedUIScenes, s => s.GetType() == typeof(UIScene));
        }
    }
}
