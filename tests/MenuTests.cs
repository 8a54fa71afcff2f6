/*
 * Runs the main menu through a GameDriver that ticks the real game with scripted pad input, then
 * checks the result by reading MainMenu's private label fields through reflection, along with the
 * played sound cues, GameData and the audio manager. Each test gets a fresh driver over reset game
 * data. Dispose tears the driver down, resets the data again and turns trial mode back on, so a
 * test that switches trial off leaves nothing behind. Tests that check loading stop the driver and
 * build a new one over the same storage folder, so the next Start has to read what the first
 * session wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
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
    /// The main menu's jobs, run from the title with pad input through the real Game1: press start
    /// and the profile, highscores, options, credits, level select, exit and the trial limits.
    /// </summary>
    [Collection("Engine")]
    public class MenuTests : IDisposable
    {
        // Main list order: 0 Start, 1 Highscores, 2 Options, 3 Credits, 4 Exit.
        private const int Highscores = 1;
        /// <summary>
        /// Each value is the number of DPadDown presses Choose makes from Start, the first entry,
        /// to reach that entry.
        /// </summary>
        private const int Options = 2;
        private const int Credits = 3;

        /// <summary>
        /// Not readonly because the restart tests replace it with a driver over the same storage
        /// folder; Dispose always disposes whichever driver is current.
        /// </summary>
        private GameDriver m_Driver;

        /// <summary>
        /// Game data is reset before the driver is built, so every test starts from the default
        /// tables and volumes, whatever an earlier test stored.
        /// </summary>
        public MenuTests()
        {
            GameDriver.ResetGameData();
            m_Driver = new GameDriver();
        }

        /// <summary>
        /// The data reset and trial mode are static and shared by every test in the Engine
        /// collection, so they are put back here rather than inside the tests that change them.
        /// </summary>
        public void Dispose()
        {
            m_Driver.Dispose();
            GameDriver.ResetGameData();
            Guide.SetTrialModeForTest(true);
        }

        /// <summary>
        /// Reads a private instance field by name. A renamed field makes GetField return null and
        /// the call throws, and a field of another type fails the cast, so either way the test
        /// fails rather than passing quietly.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// The menu's scenes live on the first view only.
        /// </summary>
        private static List<UIScene> Scenes { get { return Engine.Instance.Views[0].OpenedUIScenes; } }

        /// <summary>
        /// Null once no MainMenu is open, which the level-select tests assert after A starts a map;
        /// Shown and Caption would throw at that point.
        /// </summary>
        private MainMenu Menu { get { return (MainMenu)Scenes.Find(s => s is MainMenu); } }

        /// <summary>
        /// Works for any menu field whose value derives from UIObject: labels, sprites and titles
        /// alike.
        /// </summary>
        private bool Shown(string name) { return Field<UIObject>(Menu, name).Visible; }

        private string Caption(string name) { return Field<UITextureFontLabel>(Menu, name).Caption; }

        /// <summary>The save files in the driver's storage folder, found by the game's own file name.</summary>
        private string[] SaveFiles { get { return Directory.GetFiles(m_Driver.StorageRoot, GameStaticData.DataFilename, SearchOption.AllDirectories); } }

        /// <summary>Start on the title (pad One, signed in), then down to the given main-list entry and A.</summary>
        private void Choose(int option)
        {
            // Start on the title opens the main list with the cursor on entry 0. For example,
            // Choose(2) presses down twice and lands on Options, while Choose(0) presses A on
            // Start at once and opens level select.
            m_Driver.Press(Buttons.Start);
            for (int i = 0; i < option; i++)
                m_Driver.Press(Buttons.DPadDown);
            m_Driver.Press(Buttons.A);
        }

        /// <summary>
        /// Holds the buttons for three ticks, then releases them and runs 0.3 s, so the menu sees
        /// both the press and the release on that pad. This is used for pad Two, which has no
        /// signed-in gamer.
        /// </summary>
        private void PressOn(PlayerIndex pad, Buttons buttons)
        {
            GameDriver.SetPad(pad, buttons);
            m_Driver.Ticks(3);
            GameDriver.SetPad(pad, 0);
            m_Driver.Seconds(0.3f);
        }

        /// <summary>A press on pad One; returns what the program printed meanwhile (the Guide stand-in prints its calls).</summary>
        private string PressAndRead(Buttons buttons)
        {
            // The previous writer is put back in the finally block, so a press that throws does
            // not leave later output going into this StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                m_Driver.Press(buttons);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Writes a version-0 save as GameData.Save lays it out (the top ten, no level records, one
        /// player) into the save container that the game made: the one folder in the storage folder.
        /// </summary>
        private void WriteSave(string topName, string player, float musicVolume, float effectsVolume)
        {
            // Single throws unless the storage folder holds exactly one folder. A Start with a
            // signed-in pad must therefore already have created the container.
            string saveFile = Path.Combine(Directory.GetDirectories(m_Driver.StorageRoot).Single(), GameStaticData.DataFilename);
            using (BinaryWriter writer = new BinaryWriter(File.Create(saveFile)))
            {
                // Writes ints and length-prefixed strings in this order: version, name count,
                // names, score count, scores, two zero ints, player count, player name, both
                // volumes, then two zero ints. The scores run from 20000 for "Ada" down to 11000
                // for Row9 (20000 - 9 * 1000).
                writer.Write(0);
                writer.Write(10);
                for (int i = 0; i < 10; i++)
                    writer.Write(i == 0 ? topName : "Row" + i);
                writer.Write(10);
                for (int i = 0; i < 10; i++)
                    writer.Write(20000 - i * 1000);
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                writer.Write(player);
                writer.Write(musicVolume);
                writer.Write(effectsVolume);
                writer.Write(0);
                writer.Write(0);
            }
        }

        [Fact]
        public void PressStart_SignedInGamer_LoadsProfileFromStorageAndAppliesVolumes()
        {
            // A first start makes the game's save container; the next start, on the same device,
            // reads the save written there.
            m_Driver.Press(Buttons.Start);
            // Writes the save after the first Start, then disposes the driver and resets the data,
            // so "Ada" and the 0.3 and 0.2 volumes can only come from the file.
            WriteSave("Ada", "Player", 0.3f, 0.2f);
            string storage = m_Driver.StorageRoot;
            m_Driver.Dispose();
            GameDriver.ResetGameData();
            m_Driver = new GameDriver(storage);
            // The new driver starts back on the title.
            Assert.True(Shown("m_PressStartLabel"));

            m_Driver.Press(Buttons.Start);

            Assert.Equal(PlayerIndex.One, m_Driver.Info.ControllingPlayer);
            Assert.True(m_Driver.Info.GameStarted);
            Assert.False(Shown("m_PressStartLabel"));
            Assert.True(Shown("m_StartLabel") && Shown("m_ExitLabel"));
            Assert.Contains("Menu_Click", SoundBank.PlayedCues);
            // The save file on the selected device was read: its table and the player's volumes.
            Assert.True(GameData.Instance.AutosaveEnabled);
            Assert.Equal("Ada", GameData.Instance.HighscoreNames[0]);
            Assert.Equal(0.3f, Engine.Instance.AudioMgr.MusicVolume);
            Assert.Equal(0.2f, Engine.Instance.AudioMgr.EffectsVolume);
        }

        [Fact]
        public void PressStart_OnPadWithNoGamer_WarnsThenBGoesBackAndAContinuesWithoutStorage()
        {
            // Pad Two becomes the controlling player but has no gamer, so the profile warning is
            // shown instead of the main list.
            PressOn(PlayerIndex.Two, Buttons.Start);

            Assert.Equal(PlayerIndex.Two, m_Driver.Info.ControllingPlayer);
            Assert.True(Shown("m_ProfileWarning"));
            Assert.False(m_Driver.Info.GameStarted);

            // B on the warning returns to the press-start label, and the game is still not
            // started.
            PressOn(PlayerIndex.Two, Buttons.B);
            Assert.False(Shown("m_ProfileWarning"));
            Assert.True(Shown("m_PressStartLabel"));
            Assert.False(m_Driver.Info.GameStarted);

            PressOn(PlayerIndex.Two, Buttons.Start);
            Assert.True(Shown("m_ProfileWarning"));
            PressOn(PlayerIndex.Two, Buttons.A);

            Assert.False(Shown("m_ProfileWarning"));
            Assert.True(m_Driver.Info.GameStarted);
            Assert.True(Shown("m_StartLabel"));
            // Nobody to save for: no device asked for, no container made.
            Assert.False(GameData.Instance.AutosaveEnabled);
            // Continuing without a gamer never creates even the storage folder, let alone a save
            // file.
            Assert.False(Directory.Exists(m_Driver.StorageRoot));
        }

        [Fact]
        public void Highscores_ShowsTheTenRowsFromGameData_AndBCloses()
        {
            Choose(Highscores);

            Assert.True(Shown("m_HighscoresTitle"));
            Assert.False(Shown("m_StartLabel"));
            // Both lists are read from the menu's private fields and hold exactly ten labels.
            List<UITextureFontLabel> names = Field<List<UITextureFontLabel>>(Menu, "m_HighscoresNames");
            List<UITextureFontLabel> values = Field<List<UITextureFontLabel>>(Menu, "m_HighscoresValues");
            Assert.Equal(10, names.Count);
            for (int i = 0; i < 10; i++)
            {
                Assert.True(names[i].Visible && values[i].Visible);
                // Names are numbered from 1, and each value is right-aligned to seven characters,
                // so 20000 is shown as two spaces followed by 20000.
                Assert.Equal((i + 1) + ". " + GameData.Instance.HighscoreNames[i], names[i].Caption);
                Assert.Equal(GameData.Instance.HighscoreValues[i].ToString().PadLeft(7), values[i].Caption);
            }

            m_Driver.Press(Buttons.B);
            Assert.False(Shown("m_HighscoresTitle"));
            Assert.True(Shown("m_StartLabel"));
            Assert.Equal("Menu_Cancelar", SoundBank.PlayedCues[SoundBank.PlayedCues.Count - 1]);
        }

        [Fact]
        public void Options_StepsVolumes_BSavesOnlyWhenChanged_AndTheNextStartReadsThemBack()
        {
            Choose(Options);
            Assert.True(Shown("m_OptionsTitle"));
            Assert.Equal("IIIIII----", Caption("m_MusicVolume"));

            // Leaving unchanged writes nothing.
            m_Driver.Press(Buttons.B);
            Assert.True(Shown("m_StartLabel"));
            // SaveFiles looks only for files, so the container folder may exist while the check
            // still requires that no save was written.
            Assert.Empty(SaveFiles);

            // Back on the list's first entry: down to Options again.
            m_Driver.Press(Buttons.DPadDown);
            m_Driver.Press(Buttons.DPadDown);
            m_Driver.Press(Buttons.A);
            // Two lefts lower music from 0.6 to 0.4. DPadDown then moves to the effects row, where
            // one left lowers effects from a full bar to 0.9.
            m_Driver.Press(Buttons.DPadLeft);
            m_Driver.Press(Buttons.DPadLeft);
            m_Driver.Press(Buttons.DPadDown);
            m_Driver.Press(Buttons.DPadLeft);
            Assert.Equal("IIII------", Caption("m_MusicVolume"));
            Assert.Equal("IIIIIIIII-", Caption("m_EffectsVolume"));
            Assert.Equal(0.4f, Engine.Instance.AudioMgr.MusicVolume, 3);
            Assert.Equal(0.9f, Engine.Instance.AudioMgr.EffectsVolume, 3);

            m_Driver.Press(Buttons.B);
            Assert.False(Shown("m_OptionsTitle"));
            Assert.True(Shown("m_StartLabel"));
            // The options' Back prompt goes with them.
            Assert.False(Shown("m_BackLabel"));
            // Changing a volume and leaving with B writes exactly one save file.
            Assert.Single(SaveFiles);

            // Next start, on the same device: the volumes come from the file, not from memory.
            string storage = m_Driver.StorageRoot;
            m_Driver.Dispose();
            // The in-memory volumes are set to 1 and 0, which differ from the file's values.
            // Getting 0.4 and 0.9 after Start therefore proves they were read from the file.
            GameData.SetMusicVolume(1f);
            GameData.SetEffectsVolume(0f);
            m_Driver = new GameDriver(storage);
            m_Driver.Press(Buttons.Start);

            Assert.Equal(0.4f, Engine.Instance.AudioMgr.MusicVolume, 3);
            Assert.Equal(0.9f, Engine.Instance.AudioMgr.EffectsVolume, 3);
        }

        [Fact]
        public void Credits_ScrollAndEndByThemselves()
        {
            Choose(Credits);
            // The last credit line is tracked because the credits end only after it has scrolled
            // off.
            List<UIObject> credits = Field<List<UIObject>>(Menu, "m_CreditLabels");
            UIObject last = credits[credits.Count - 1];
            Assert.True(last.Visible);
            Assert.False(Shown("m_StartLabel"));
            float startY = last.Location.Y;

            m_Driver.Seconds(1f);
            // The range around 48 units leaves room for the frame step in one second of scrolling.
            Assert.InRange(startY - last.Location.Y, 40f, 56f);

            // 48 px/s until the last line reaches the top.
            m_Driver.Seconds(startY / 48f);
            // After startY / 48 more seconds the last line has passed the top. Its label is
            // hidden, the main list returns, and the cancel cue plays without any input.
            Assert.False(last.Visible);
            Assert.True(Shown("m_StartLabel"));
            Assert.Contains("Menu_Cancelar", SoundBank.PlayedCues);
        }

        [Fact]
        public void Credits_BAborts()
        {
            Choose(Credits);
            m_Driver.Seconds(1f);

            // B during the scroll ends the credits early. It hides the remaining lines and also
            // the Back prompt that came with them.
            m_Driver.Press(Buttons.B);

            List<UIObject> credits = Field<List<UIObject>>(Menu, "m_CreditLabels");
            Assert.False(credits[credits.Count - 1].Visible);
            Assert.True(Shown("m_StartLabel"));
            Assert.False(Shown("m_BackLabel"));
        }

        [Fact]
        public void LevelSelect_BrowsesLevels_AndAOpensTheUnlockedOne()
        {
            // Level select opens on Level 0, whose description is the fixed "Introduction" text.
            Choose(0);
            Assert.True(Shown("m_SelectLevelTitle"));
            Assert.Equal("Level 0", Caption("m_CurrentLevelTitle"));
            Assert.Equal("Introduction", Caption("m_CurrentLevelDesc"));

            m_Driver.Press(Buttons.DPadRight);
            Assert.Equal("Level 1", Caption("m_CurrentLevelTitle"));
            // The description for the displayed Level 1 is the one Info returns for index 2, and a
            // level with no records shows a score of 0 and 0 of 4 nuts.
            Assert.Equal(m_Driver.Info.GetLevelDescription(2), Caption("m_CurrentLevelDesc"));
            Assert.Equal("Level Score: 0", Caption("m_CurrentLevelScore"));
            Assert.Equal("0 / 4", Caption("m_CurrentLevelNuts"));
            Assert.Contains("Menu_Over", SoundBank.PlayedCues);

            m_Driver.Press(Buttons.DPadLeft);
            Assert.Equal("Level 0", Caption("m_CurrentLevelTitle"));

            // A is held without a release. One tick is enough to request the map and close the
            // menu, and the map becomes current a few ticks after the release.
            GameDriver.SetPad(PlayerIndex.One, Buttons.A);
            m_Driver.Ticks(1);
            Assert.Equal("Level_Intro", BaseGame.Instance.World.RequestOpenMap);
            Assert.Null(Menu);

            GameDriver.Release();
            m_Driver.Ticks(3);
            Assert.Equal("Level_Intro", BaseGame.Instance.World.CurrentMap);
        }

        [Fact]
        public void LevelSelect_InTrial_RefusesTheSixthLevel_AndOffersTheMarketplaceWhichBuysNothing()
        {
            Choose(0);
            for (int i = 0; i < 5; i++)
                m_Driver.Press(Buttons.DPadRight);
            // Five rights from Level 0 reach Level 5, which trial mode locks. The unlock message
            // and the buy prompt are shown.
            Assert.Equal("Level 5", Caption("m_CurrentLevelTitle"));
            Assert.Equal("Level locked", Caption("m_CurrentLevelDesc"));
            Assert.True(Shown("m_UnlockMsg1"));
            Assert.True(Shown("m_BuyLabel"));
            // The cue list is cleared so that the next assertion sees only the refusal cue for A
            // on a locked level.
            SoundBank.PlayedCues.Clear();

            m_Driver.Press(Buttons.A);
            Assert.Equal(new[] { "Puerta_Negacion" }, SoundBank.PlayedCues.ToArray());
            Assert.Null(BaseGame.Instance.World.RequestOpenMap);
            Assert.NotNull(Menu);

            // X calls the Guide's marketplace for pad One. Nothing is bought, so trial mode and
            // the level lock both stay on.
            Assert.Contains("[guide] marketplace for player One", PressAndRead(Buttons.X));
            Assert.True(BaseGame.IsTrialMode);
            Assert.True(GameData.IsLevelLocked(6));

            // The fifth level is still open in trial.
            m_Driver.Press(Buttons.DPadLeft);
            Assert.Equal("Level 4", Caption("m_CurrentLevelTitle"));
            Assert.True(Shown("m_GoLabel"));
        }

        [Fact]
        public void MainList_InTrial_OffersTheMarketplace()
        {
            m_Driver.Press(Buttons.Start);
            Assert.True(Shown("m_BuyLabel"));

            Assert.Contains("[guide] marketplace for player One", PressAndRead(Buttons.X));
            Assert.True(BaseGame.IsTrialMode);
            Assert.True(Shown("m_StartLabel"));
        }

        [Fact]
        public void LevelSelect_OutOfTrial_OpensLaterLevelsButNotTheNutLockedLast()
        {
            // Trial is turned off before the menu opens; Dispose turns it back on.
            Guide.SetTrialModeForTest(false);
            Choose(0);
            // The loop presses right last - 1 times from Level 0. With seven levels, for example,
            // six presses land on Level 6, the nut-locked last one.
            int last = m_Driver.Info.LevelCount;
            for (int i = 1; i < last; i++)
                m_Driver.Press(Buttons.DPadRight);
            Assert.Equal("Level " + (last - 1), Caption("m_CurrentLevelTitle"));
            Assert.Equal("Level locked", Caption("m_CurrentLevelDesc"));
            Assert.Equal("0 / " + m_Driver.Info.NutsToUnlock, Caption("m_CurrentLevelNuts"));
            Assert.False(Shown("m_BuyLabel"));
            SoundBank.PlayedCues.Clear();

            m_Driver.Press(Buttons.A);
            Assert.Equal(new[] { "Puerta_Negacion" }, SoundBank.PlayedCues.ToArray());
            Assert.Null(BaseGame.Instance.World.RequestOpenMap);

            // One left lands on the displayed Level last-2, whose map Info indexes as last-1, one
            // above the displayed number as with the descriptions.
            m_Driver.Press(Buttons.DPadLeft);
            GameDriver.SetPad(PlayerIndex.One, Buttons.A);
            m_Driver.Ticks(1);
            Assert.Equal(m_Driver.Info.GetMapName(last - 1), BaseGame.Instance.World.RequestOpenMap);
        }

        [Fact]
        public void LevelSelect_OutOfTrial_AProfileWithEveryNutOfTheShippedMapsOpensTheLast()
        {
            // Every nut the maps of levels 2 .. last-1 place, named as the game stores a picked one.
            int last = m_Driver.Info.LevelCount;
            // Loads the maps for Info indexes 2 to last-1 and names each PickableItemActor as map
            // plus a dot plus the actor's name, then stores the whole list as already picked.
            List<string> nuts = new List<string>();
            for (int i = 2; i < last; i++)
            {
                string map = m_Driver.Info.GetMapName(i);
                foreach (Actor actor in VallaDor.Level.Level.CreateLevel(map).Actors)
                    if (actor is PickableItemActor)
                        nuts.Add(map + "." + actor.Name);
            }
            GameData.StoreItemList(nuts);

            Guide.SetTrialModeForTest(false);
            Choose(0);
            for (int i = 2; i < last; i++)
            {
                m_Driver.Press(Buttons.DPadRight);
                // Each of those levels shows 4 / 4, so every one of these maps places four
                // pickables.
                Assert.Equal("4 / 4", Caption("m_CurrentLevelNuts"));
            }
            m_Driver.Press(Buttons.DPadRight);
            // The last level's count adds up to exactly NutsToUnlock, so A opens its map.
            Assert.Equal(m_Driver.Info.NutsToUnlock + " / " + m_Driver.Info.NutsToUnlock, Caption("m_CurrentLevelNuts"));

            m_Driver.Press(Buttons.A);
            Assert.Equal(m_Driver.Info.GetMapName(last), BaseGame.Instance.World.CurrentMap);
        }

        [Fact]
        public void Exit_InTrial_ShowsTheBuyScreen_BGoesBack_AExits()
        {
            m_Driver.Press(Buttons.Start);
            // Up from Start wraps around to Exit, the last entry.
            m_Driver.Press(Buttons.DPadUp);
            m_Driver.Press(Buttons.A);
            // In trial, Exit first opens the buy screen, with its go prompt captioned "Exit", and
            // the game keeps running.
            Assert.True(Shown("m_MarketingSprite"));
            Assert.Equal("Exit", Caption("m_GoLabel"));
            Assert.False(m_Driver.Exited);

            m_Driver.Press(Buttons.B);
            Assert.False(Shown("m_MarketingSprite"));
            Assert.True(Shown("m_ExitLabel"));
            Assert.False(m_Driver.Exited);

            // Back on the list's first entry: up to Exit again.
            m_Driver.Press(Buttons.DPadUp);
            m_Driver.Press(Buttons.A);
            Assert.True(Shown("m_MarketingSprite"));
            // A on the buy screen is what actually exits.
            m_Driver.Press(Buttons.A);
            Assert.True(m_Driver.Exited);
        }

        [Fact]
        public void Exit_OutOfTrial_ExitsAtOnce()
        {
            // Out of trial, Exit ends the game at once, and the buy screen is never shown.
            Guide.SetTrialModeForTest(false);
            m_Driver.Press(Buttons.Start);
            m_Driver.Press(Buttons.DPadUp);
            m_Driver.Press(Buttons.A);

            Assert.True(m_Driver.Exited);
            Assert.False(Shown("m_MarketingSprite"));
        }
    }
}
