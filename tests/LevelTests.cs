/*
 * Drives the real game through a GameDriver to check level flow end to end: opening a map from the
 * level select, finishing at the exit with score and save, the pause menu, death and game over,
 * checkpoint restarts, and loading every map of the level table. Each test builds its own driver
 * in the field initializer and disposes it in Dispose. The private helpers wrap recurring steps
 * (open LevelProto2, teleport the pawn, pause, kill) and assert that each step reached the
 * expected screen before the test goes on. The Engine collection stops xUnit from running these
 * tests in parallel with others in that collection, since they all use the static Engine and
 * BaseGame instances.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using SampleGame;
using Tests.Support;
using VallaDor;
using VallaDor.Game;
using VallaDor.Objects;
using VallaDor.UI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Levels: open from level select, play to the exit (score, save, next level), pause menu,
	/// death and game over, checkpoints, and every map of the level table.
	/// </summary>
	[Collection("Engine")]
	public class LevelTests : IDisposable
	{
		private readonly GameDriver m_Driver = new GameDriver();

		public void Dispose()
		{
			m_Driver.Dispose();
		}

		private static World World { get { return BaseGame.Instance.World; } }

		private static bool IsOpen<T>()
		{
			// Looks only at the first view's open scenes, and a scene of type T or of any subclass
			// counts as a match.
			return Engine.Instance.Views[0].OpenedUIScenes.Exists(s => s is T);
		}

		/// <summary>Title Start, main list Start, DPadRight once (LevelProto2, index 2), A.</summary>
		private void OpenLevelProto2()
		{
			// The equality check fails at once if level index 2 no longer opens LevelProto2, so
			// later failures are not blamed on the wrong map.
			m_Driver.OpenLevel(2);
			Assert.Equal("LevelProto2", World.CurrentMap);
		}

		/// <summary>Puts the pawn at a named actor of the plan every map keeps (Exit, CheckpointNode).</summary>
		private void MovePawnTo(string name)
		{
			// Copies the target actor's location, so the pawn lands exactly on Exit or
			// CheckpointNode and whatever the game checks there fires on the next ticks.
			m_Driver.Player.Pawn.Location = m_Driver.Find<Actor>(name).Location;
		}

		private void Pause()
		{
			m_Driver.Press(Buttons.Start);
			// Both the menu scene and the global pause flag are checked, because callers rely on
			// the level timer being stopped.
			Assert.True(IsOpen<UISceneInGameMenu>());
			Assert.True(BaseGame.GamePaused);
		}

		private void Kill()
		{
			// Keeps X, puts the pawn far below the floor so it falls past the kill height, and
			// sets Z to 0.
			m_Driver.Player.Pawn.Location = new Vector3(m_Driver.Player.Pawn.Location.X, -7990, 0);
			// The wait must cover both the death and the opening of the game over menu, because
			// both are asserted straight after it.
			m_Driver.Seconds(2.5f);
			Assert.True(m_Driver.Dying);
			Assert.True(IsOpen<UISceneGameOverMenu>());
		}

		[Fact]
		public void LevelSelectOpensTheLevelWithMusicHudTimerAndTheRobotUnderControl()
		{
			m_Driver.ToLevelSelect(2);
			// A is held for one frame. The loading scene opens while MainMenu is still the current
			// map, so the switch to the level happens on later ticks, and 30 are allowed for it.
			m_Driver.Hold(Buttons.A, 1);
			Assert.True(IsOpen<UISceneLoading>());
			Assert.Equal("MainMenu", World.CurrentMap);
			m_Driver.Ticks(30);

			Assert.Equal("LevelProto2", World.CurrentMap);
			Assert.False(IsOpen<UISceneLoading>());
			Assert.False(IsOpen<MainMenu>());
			Assert.True(IsOpen<UISceneInGameHUD>());
			Assert.Contains("Ingame1", SoundBank.PlayedCues);
			Assert.IsType<R1RobotPawn>(m_Driver.Player.Pawn);
			Assert.True(m_Driver.Player.IsInState(EName.NAME_PLAYERWALKING));

			TimeSpan time = m_Driver.Info.CurrentTime;
			float x = m_Driver.Player.Pawn.Location.X;
			// Pushes right for 30 ticks. The robot must move more than 50 units while Y stays
			// within 1 of 0, so it walks on the floor rather than falling or jumping, and the
			// level timer must advance.
			m_Driver.Hold(0, 30, new Vector2(1, 0));
			Assert.True(m_Driver.Player.Pawn.Location.X > x + 50);
			Assert.True(Math.Abs(m_Driver.Player.Pawn.Location.Y) < 1);
			Assert.True(m_Driver.Info.CurrentTime > time);
		}

		[Fact]
		public void ReachingTheExitScoresSavesAndContinuesToTheNextMap()
		{
			// Clears stored data so the best-score and highscore checks start from known values.
			GameDriver.ResetGameData();
			OpenLevelProto2();
			// This run's global score falls between the last two of the ten highscores.
			GameData.StoreLevelScore(3, 7600 - m_Driver.Info.TimeBonusA);
			MovePawnTo("Exit");
			bool sawSaveIcon = false;
			// Ticks one at a time, up to 10, so a scene that is open for only a frame can still be
			// seen. The loop stops as soon as the completed menu opens.
			for (int i = 0; i < 10 && !IsOpen<LevelCompletedMenu>(); i++)
			{
				m_Driver.Ticks(1);
				// The exact type is compared, because IsOpen<UIScene> would match every scene.
				sawSaveIcon |= Engine.Instance.Views[0].OpenedUIScenes.Exists(s => s.GetType() == typeof(UIScene));
			}

			Assert.True(IsOpen<LevelCompletedMenu>());
			Assert.True(sawSaveIcon);
			Assert.True(BaseGame.GamePaused);
			Assert.True(m_Driver.Info.CurrentTime < TimeSpan.FromSeconds(50));
			Assert.Equal(m_Driver.Info.TimeBonusA, m_Driver.Info.CurrentScore);
			string[] saves = Directory.GetFiles(m_Driver.StorageRoot, GameStaticData.DataFilename, SearchOption.AllDirectories);
			Assert.Single(saves);

			GameData before = GameData.Instance;
			// Load replaces the instance, as NotSame proves, so the checks below read what was
			// written to the save file and not the in-memory copy.
			GameData.Load();
			Assert.NotSame(before, GameData.Instance);
			Assert.Equal(m_Driver.Info.TimeBonusA, GameData.GetLevelBestScore(2));
			Assert.Equal(10, GameData.Instance.HighscoreValues.Count);
			// Index 9 is the last of ten entries: with a total of 7600, the player's entry goes
			// there.
			Assert.Equal(GameStaticData.PlayerName, GameData.Instance.HighscoreNames[9]);
			Assert.Equal(7600, GameData.Instance.HighscoreValues[9]);
			Assert.DoesNotContain(Engine.Instance.Views[0].OpenedUIScenes, s => s.GetType() == typeof(UIScene));

			// The menu takes input after 0.25 s; Continue is selected.
			m_Driver.Seconds(0.3f);
			m_Driver.Press(Buttons.A);
			m_Driver.Seconds(0.5f);
			// Continue opens Level_A03, and the score there starts again at 0.
			Assert.Equal("Level_A03", World.CurrentMap);
			Assert.False(BaseGame.GamePaused);
			Assert.Equal(0, m_Driver.Info.CurrentScore);
		}

		[Fact]
		public void EndingTheProgramOnTheLevelCompletedMenuWithReplaySelectedShutsDown()
		{
			OpenLevelProto2();
			MovePawnTo("Exit");
			m_Driver.Seconds(0.5f);
			// One Down moves the selection from Continue to Restart level, as the next assert
			// confirms.
			m_Driver.Press(Buttons.DPadDown);
			LevelCompletedMenu menu = (LevelCompletedMenu)Engine.Instance.Views[0].OpenedUIScenes.Find(s => s is LevelCompletedMenu);
			Assert.Equal((int)LevelCompletedMenu.VALID_OPTIONS.RESTART_LEVEL, menu.SelectedOption);

			// The view closes its scenes after the world is gone.
			m_Driver.Dispose();
			// Disposing the driver with the completed menu still open must leave no engine
			// instance.
			Assert.Null(Engine.Instance);
		}

		[Fact]
		public void PauseMenuPausesSetsVolumesRestartsAndExits()
		{
			OpenLevelProto2();
			Pause();
			TimeSpan time = m_Driver.Info.CurrentTime;
			m_Driver.Seconds(0.5f);
			Assert.Equal(time, m_Driver.Info.CurrentTime);

			// Options: Music up one step, B saves and goes back; B again resumes.
			float music = Engine.Instance.AudioMgr.MusicVolume;
			for (int i = 0; i < 3; i++)
				m_Driver.Press(Buttons.DPadDown);
			m_Driver.Press(Buttons.A);
			m_Driver.Press(Buttons.DPadRight);
			m_Driver.Press(Buttons.B);
			// A music step is taken as 0.1, clamped to 0..1 and compared to 3 decimals: 0.5
			// becomes 0.6, and 0.95 becomes 1.
			Assert.Equal(MathHelper.Clamp(music + 0.1f, 0, 1), Engine.Instance.AudioMgr.MusicVolume, 3);
			// Backing out of Options writes a single save file.
			Assert.Single(Directory.GetFiles(m_Driver.StorageRoot, GameStaticData.DataFilename, SearchOption.AllDirectories));
			m_Driver.Press(Buttons.B);
			Assert.False(IsOpen<UISceneInGameMenu>());
			Assert.False(BaseGame.GamePaused);
			Assert.True(IsOpen<UISceneInGameHUD>());
			m_Driver.Ticks(10);
			Assert.True(m_Driver.Info.CurrentTime > time);

			// Restart level: the map reloads with the time from zero.
			m_Driver.Seconds(1f);
			Pause();
			m_Driver.Press(Buttons.DPadDown);
			m_Driver.Press(Buttons.A);
			m_Driver.Press(Buttons.A);
			m_Driver.Seconds(0.3f);
			Assert.Equal("LevelProto2", World.CurrentMap);
			Assert.False(BaseGame.GamePaused);
			Assert.True(m_Driver.Info.CurrentTime < TimeSpan.FromSeconds(0.5));

			// Exit to the main menu (Up wraps to the last entry).
			Pause();
			m_Driver.Press(Buttons.DPadUp);
			m_Driver.Press(Buttons.A);
			m_Driver.Press(Buttons.A);
			m_Driver.Seconds(0.3f);
			Assert.Equal("MainMenu", World.CurrentMap);
			Assert.True(IsOpen<MainMenu>());
			// Leaving by this route must not show the Press Start prompt.
			Assert.False(m_Driver.Info.ShowPressStart);
			Assert.False(BaseGame.GamePaused);
		}

		[Fact]
		public void FallingBelowTheKillHeightOpensGameOverWithRetryAndExit()
		{
			OpenLevelProto2();
			Kill();
			// One frame of A: a press still held when the new map starts also makes the new robot jump.
			m_Driver.Hold(Buttons.A, 1);
			m_Driver.Seconds(0.3f);
			// A on the game over menu retries the same map, and the new robot is walking on the
			// floor.
			Assert.Equal("LevelProto2", World.CurrentMap);
			Assert.False(IsOpen<UISceneGameOverMenu>());
			Assert.True(m_Driver.Player.IsInState(EName.NAME_PLAYERWALKING));
			Assert.True(Math.Abs(m_Driver.Player.Pawn.Location.Y) < 1);

			Kill();
			// B on the game over menu exits to the main menu.
			m_Driver.Press(Buttons.B);
			m_Driver.Seconds(0.3f);
			Assert.Equal("MainMenu", World.CurrentMap);
			Assert.True(IsOpen<MainMenu>());
		}

		[Fact]
		public void AFloorWidenedDuringPlayHoldsThePawnOnItsNewPart()
		{
			OpenLevelProto2();
			// The robot has stood on the floor, so its collision bounds were in use before it grows.
			m_Driver.Find<BlockingBoxActor>("Floor").BoxCollisionComponent.ExtentRight = 2000;
			// The spot is one the test expects only the widened floor to cover. After a second,
			// the pawn must rest at Y near 0 instead of falling.
			m_Driver.Player.Pawn.Location = new Vector3(-1800, 100, 0);
			m_Driver.Seconds(1f);
			Assert.True(Math.Abs(m_Driver.Player.Pawn.Location.Y) < 1);
		}

		[Fact]
		public void RestartFromTheCheckpointPutsThePawnThereAndResumesTheTimer()
		{
			OpenLevelProto2();
			// The wait makes the recorded checkpoint time greater than zero.
			m_Driver.Seconds(0.5f);
			MovePawnTo("CheckpointNode");
			m_Driver.Ticks(2);
			Assert.Equal(1, m_Driver.Info.LastCheckpoint);
			TimeSpan checkpointTime = m_Driver.Info.LastCheckpointTime;
			Assert.True(checkpointTime > TimeSpan.Zero);
			Assert.Contains("Checkpoint_2", SoundBank.PlayedCues);
			// Walks away from the node, so the restart has to move the pawn back.
			m_Driver.Hold(0, 20, new Vector2(-1, 0));

			Pause();
			m_Driver.Press(Buttons.DPadDown);
			m_Driver.Press(Buttons.DPadDown);
			m_Driver.Press(Buttons.A);
			m_Driver.Press(Buttons.A);
			// Clearing the cue log before the reload lets the last assert show that respawning
			// does not play the checkpoint cue again.
			SoundBank.PlayedCues.Clear();
			m_Driver.Seconds(0.3f);

			Assert.Equal("LevelProto2", World.CurrentMap);
			Assert.Equal(1, m_Driver.Info.LastCheckpoint);
			Assert.Equal(m_Driver.Find<Actor>("CheckpointNode").Location.X, m_Driver.Player.Pawn.Location.X, 0);
			// The timer resumes from the checkpoint time, not from zero, and the 0.5 s window
			// bounds the time since the reload.
			Assert.True(m_Driver.Info.CurrentTime > checkpointTime);
			Assert.True(m_Driver.Info.CurrentTime < checkpointTime + TimeSpan.FromSeconds(0.5));
			Assert.DoesNotContain("Checkpoint_2", SoundBank.PlayedCues);
		}

		[Fact]
		public void EveryMapInTheTableOpens()
		{
			// Runs from 1 to LevelCount + 1 inclusive: with LevelCount 14, indexes 1 to 15 are
			// opened.
			for (int i = 1; i <= m_Driver.Info.LevelCount + 1; i++)
			{
				string map = m_Driver.Info.GetMapName(i);
				// Setting RequestOpenMap skips the menus, and 3 ticks are allowed for the map to
				// load.
				World.RequestOpenMap = map;
				m_Driver.Ticks(3);
				Assert.Equal(map, World.CurrentMap);
				Assert.IsType<R1RobotPawn>(m_Driver.Find<Actor>("Robot"));
			}
		}
	}
}
