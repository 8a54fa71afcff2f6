/*
 * Drives the sample game through GameDriver one tick or button press at a time and checks how it
 * reacts to console events raised through test hooks on the storage device, the Guide and
 * SignedInGamer. xUnit builds a new instance, and with it a new driver, for each test, but the
 * Guide's message box answer, the signed-in gamers, GameStaticData and GameData.Instance are
 * reached statically and outlive it. The Engine collection keeps these tests from running at the
 * same time as the others that share the engine singleton.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SampleGame;
using Tests.Support;
using VallaDor;
using VallaDor.Core;
using VallaDor.Game;
using VallaDor.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Game1's handlers for the console services: a lost storage device, the controlling gamer
    /// signing out or in, rich presence, and skipping a level's cut scene.
    /// </summary>
    [Collection("Engine")]
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh driver; the sign-in test relies on it starting on the title map
        /// with exactly one opened scene.
        /// </summary>
        private readonly GameDriver m_Driver = new GameDriver();

        /// <summary>
        /// The driver goes first; then the static hooks are put back, so the next test starts with
        /// no message box answer and player one signed in, even after a sign-out test.
        /// </summary>
        public void Dispose()
        {
            m_Driver.Dispose();
            Guide.SetMessageBoxResultForTest(null);
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                SignedInGamer.SignInForTest(PlayerIndex.One, "Player");
        }

        /// <summary>
        /// The engine's first view; the scene assertions read its opened UI scenes.
        /// </summary>
        private View View { get { return Engine.Instance.Views[0]; } }

        /// <summary>Whether the save file was written in any container under the driver's storage folder.</summary>
        private bool SaveFileWritten()
        {
            // Directory.Exists comes first because GetFiles throws on a missing folder;
            // AllDirectories is needed because each container is a subfolder,
            // StorageRoot/titleName.
            return Directory.Exists(m_Driver.StorageRoot)
                && Directory.GetFiles(m_Driver.StorageRoot, GameStaticData.DataFilename, SearchOption.AllDirectories).Length > 0;
        }

        /// <summary>The level reaches its exit (as SeqAct_OpenNextLevel does), and the device is
        /// unplugged between the save icon's frame and the save's.</summary>
        private void CompleteLevelLosingTheDevice()
        {
            // Captured before the ticks, so it is the device in use at the level's end that gets
            // unplugged, not one chosen afterwards.
            StorageDevice device = GameStaticData.XnaUserDevice;
            m_Driver.Info.OpenLevelCompletedMenu = true;
            // First tick: the completed-level flag is seen and the save icon frame is shown while
            // the device is still connected.
            m_Driver.Ticks(1);
            device.SetConnectedForTest(false);
            // Second tick: the save runs against the now unplugged device, which triggers the loss
            // handling.
            m_Driver.Ticks(1);
        }

        [Fact]
        public void StorageDeviceLost_ChoosingADeviceAgain_KeepsAutosaveAndWritesTheLevelSave()
        {
            m_Driver.OpenLevel(2);
            // OpenLevel(2) lands on the map LevelProto2.
            Assert.Equal("LevelProto2", m_Driver.Game.World.CurrentMap);
            // Kept to prove below that the handler replaced the device rather than reconnecting
            // this one.
            StorageDevice lost = GameStaticData.XnaUserDevice;
            // Answers the message box with button 0; null, which Dispose restores and the NoChoice
            // test keeps, stands for no choice.
            Guide.SetMessageBoxResultForTest(0);

            CompleteLevelLosingTheDevice();

            Assert.True(GameData.Instance.AutosaveEnabled);
            StorageDevice chosen = GameStaticData.XnaUserDevice;
            Assert.NotSame(lost, chosen);
            Assert.True(chosen.IsConnected);
            // The level save still reaches disk, now through the newly chosen device.
            Assert.True(SaveFileWritten());
            Assert.Contains(View.OpenedUIScenes, s => s is LevelCompletedMenu);
        }

        [Fact]
        public void StorageDeviceLost_NoChoice_TurnsAutosaveOffAndWritesNothing()
        {
            m_Driver.OpenLevel(2);

            CompleteLevelLosingTheDevice();

            // With no answer, autosave is switched off and no save file appears, yet the
            // level-completed menu still opens.
            Assert.False(GameData.Instance.AutosaveEnabled);
            Assert.False(SaveFileWritten());
            Assert.Contains(View.OpenedUIScenes, s => s is LevelCompletedMenu);
        }

        [Fact]
        public void ControllingGamerSigningOut_ClosesAllScenesAndBringsBackTheTitle()
        {
            m_Driver.OpenLevel(2);
            m_Driver.Press(Buttons.Start);
            Assert.True(BaseGame.GamePaused);
            Assert.Contains(View.OpenedUIScenes, s => s is UISceneInGameMenu);

            SignedInGamer.SignOutForTest(PlayerIndex.One);
            // Four ticks give the sign-out handler time to unpause, close every scene and load the
            // title map.
            m_Driver.Ticks(4);

            Assert.Equal("MainMenu", m_Driver.Game.World.CurrentMap);
            Assert.False(BaseGame.GamePaused);
            Assert.True(m_Driver.Info.ShowPressStart);
            Assert.False(m_Driver.Info.GameStarted);
            Assert.Single(View.OpenedUIScenes);
            Assert.IsType<MainMenu>(View.OpenedUIScenes[0]);
        }

        [Fact]
        public void SigningIn_ReturnsToTheTitleOnlyOnceTheGameHasStarted()
        {
            // On the title screen a sign-in must change nothing, so the world and the single scene
            // are compared by identity, not by map name or type.
            VallaDor.Objects.World title = m_Driver.Game.World;
            UIScene menu = View.OpenedUIScenes.Single();
            SignedInGamer.RaiseSignedInForTest(PlayerIndex.One);
            m_Driver.Ticks(4);
            Assert.Same(title, m_Driver.Game.World);
            Assert.Same(menu, View.OpenedUIScenes.Single());

            m_Driver.OpenLevel(1);
            Assert.Equal("Level_Intro", m_Driver.Game.World.CurrentMap);
            SignedInGamer.RaiseSignedInForTest(PlayerIndex.One);
            m_Driver.Ticks(4);

            Assert.Equal("MainMenu", m_Driver.Game.World.CurrentMap);
            Assert.False(m_Driver.Info.GameStarted);
            Assert.Single(View.OpenedUIScenes);
            Assert.IsType<MainMenu>(View.OpenedUIScenes[0]);
        }

        [Fact]
        public void RichPresence_FollowsMenuLevelPauseAndGameOver()
        {
            // Read once; the later assertions watch this same presence object change.
            GamerPresence presence = Gamer.SignedInGamers[PlayerIndex.One].Presence;
            Assert.Equal(GamerPresenceMode.AtMenu, presence.PresenceMode);

            m_Driver.OpenLevel(2);
            Assert.Equal(GamerPresenceMode.Level, presence.PresenceMode);
            // For OpenLevel(2) the value is 1, so it is not the number passed to OpenLevel.
            Assert.Equal(1, presence.PresenceValue);

            m_Driver.Press(Buttons.Start);
            Assert.Equal(GamerPresenceMode.Paused, presence.PresenceMode);
            m_Driver.Press(Buttons.B);
            // After B closes the pause menu, half a second passes before the mode reads Level
            // again.
            m_Driver.Seconds(0.5f);
            Assert.Equal(GamerPresenceMode.Level, presence.PresenceMode);

            m_Driver.Player.Pawn.Die();
            // Two ticks let the death reach the game-over handling.
            m_Driver.Ticks(2);
            Assert.Equal(GamerPresenceMode.GameOver, presence.PresenceMode);
        }

        [Fact]
        public void SkipRequested_BEndsLevelIntroCutSceneAndGivesBackControl()
        {
            m_Driver.OpenLevel(1);
            Assert.Equal("Level_Intro", m_Driver.Game.World.CurrentMap);
            SamplePlayerController player = m_Driver.Player;
            Assert.Contains(View.OpenedUIScenes, s => s is UISceneIntroHUD);
            // While the intro cut scene runs, the player's input is off.
            Assert.False(player.IsInputEnabled());

            // B held for two ticks and then two more ticks let the skip end the cut scene, drop
            // IntroHUD and give input back.
            m_Driver.Hold(Buttons.B, 2);
            m_Driver.Ticks(2);

            Assert.DoesNotContain(View.OpenedUIScenes, s => s is UISceneIntroHUD);
            Assert.Null(m_Driver.Info.IntroHUD);
            Assert.True(player.IsInputEnabled());
        }
    }
}
