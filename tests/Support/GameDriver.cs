using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SampleGame;
using VallaDor;
using VallaDor.Objects;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// Starts the real Game1 through the XNA stand-in and drives it frame by frame with pad input.
    /// Each driver gets its own storage folder; the engine is a singleton, so tests using it run
    /// in the "Engine" collection.
    /// </summary>
    sealed class GameDriver : IDisposable
    {
        public readonly Game1 Game;
        public readonly string StorageRoot;
        public bool Exited;
        private bool m_Disposed;

        public GameDriver(string storageRoot = null)
        {
            StorageRoot = storageRoot ?? Path.Combine(Path.GetTempPath(), "vallador-tests-" + Guid.NewGuid().ToString("N"));
            StorageContainer.StorageRoot = StorageRoot;
            Guide.SetTrialModeForTest(true);
            SoundBank.PlayedCues.Clear();
            Release();
            Game = new Game1();
            Game.IsFixedTimeStep = true;
            Game.Exiting += delegate { Exited = true; };
            Game.Tick();
        }

        public SampleGameInfo Info { get { return (SampleGameInfo)Engine.Instance.GameInfo; } }

        public SamplePlayerController Player { get { return (SamplePlayerController)Game.World.GetPlayer(0); } }

        public bool Dying { get { return Player.IsInState(EName.NAME_DYING); } }

        public T Find<T>(string name) where T : Actor { return (T)Game.World.FindActor(name); }

        /// <summary>
        /// GameData is a process-wide singleton that a load replaces: tests that need a fresh one,
        /// as a new process would have, call this.
        /// </summary>
        public static void ResetGameData()
        {
            typeof(GameData).GetField("m_DefaultInstance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, Activator.CreateInstance(typeof(GameData), true));
        }

        /// <summary>Title Start, main-list A, then the level select (which opens on level 1) moved right to the level.</summary>
        public void ToLevelSelect(int levelIndex)
        {
            Press(Buttons.Start);
            Press(Buttons.A);
            for (int i = 1; i < levelIndex; i++)
                Press(Buttons.DPadRight);
        }

        /// <summary>The level picked on the level select and A pressed on it; half a second of the level.</summary>
        public void OpenLevel(int levelIndex)
        {
            ToLevelSelect(levelIndex);
            Press(Buttons.A);
            Seconds(0.5f);
        }

        /// <summary>
        /// The full game (trial off): the map picked on the level select and A pressed on it; then the
        /// first second of the level (skipped with settle false), whose cues are dropped. The last
        /// level (Level_A14) gets the nuts that unlock it.
        /// </summary>
        public void Play(string map, bool settle = true)
        {
            Guide.SetTrialModeForTest(false);
            int index = Info.GetLevelIndex(map);
            ToLevelSelect(index);
            // The level select checks the lock when A is pressed.
            if (index == Info.LevelCount)
                GameData.StoreItemList(Enumerable.Range(0, Info.NutsToUnlock).Select(i => "Level_A02.Nut" + i).ToList());
            Press(Buttons.A);
            Ticks(3);
            Assert.Equal(map, Game.World.CurrentMap);
            if (!settle)
                return;
            // Let the robot land and the level start sequence run.
            Seconds(1f);
            SoundBank.PlayedCues.Clear();
        }

        public void Ticks(int frames)
        {
            for (int i = 0; i < frames && !Exited; i++)
                Game.Tick();
        }

        public void Seconds(float seconds)
        {
            Ticks((int)(seconds * 60f) + 1);
        }

        /// <summary>Holds the buttons (and left stick) for the given frames, then releases them.</summary>
        public void Hold(Buttons buttons, int frames, Vector2 leftStick = default(Vector2))
        {
            SetPad(PlayerIndex.One, buttons, leftStick);
            Ticks(frames);
            Release();
        }

        /// <summary>One press as a player makes it: down for a few frames, then up long enough for menus' repeat delays.</summary>
        public void Press(Buttons buttons)
        {
            Hold(buttons, 3);
            Seconds(0.3f);
        }

        public static void SetPad(PlayerIndex pad, Buttons buttons, Vector2 leftStick = default(Vector2))
        {
            GamePad.SetState(pad, new GamePadState(new GamePadThumbSticks(leftStick, Vector2.Zero),
                new GamePadTriggers(0, (buttons & Buttons.RightTrigger) != 0 ? 1f : 0f), new GamePadButtons(buttons),
                new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released)));
        }

        public static void Release()
        {
            GamePad.SetState(PlayerIndex.One, new GamePadState());
            Keyboard.SetState(new KeyboardState());
        }

        public void Dispose()
        {
            // A test may end the game itself; the game is disposed once.
            if (m_Disposed)
                return;
            m_Disposed = true;
            Release();
            Game.Dispose();
        }
    }
}
