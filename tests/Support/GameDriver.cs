using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SampleGame;
using VallaDor;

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
            GamePad.SetState(PlayerIndex.One, new GamePadState(new GamePadThumbSticks(leftStick, Vector2.Zero),
                new GamePadTriggers(0, (buttons & Buttons.RightTrigger) != 0 ? 1f : 0f), new GamePadButtons(buttons),
                new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released)));
            Ticks(frames);
            Release();
        }

        /// <summary>One press as a player makes it: down for a few frames, then up long enough for menus' repeat delays.</summary>
        public void Press(Buttons buttons)
        {
            Hold(buttons, 3);
            Seconds(0.3f);
        }

        public static void Release()
        {
            GamePad.SetState(PlayerIndex.One, new GamePadState());
            Keyboard.SetState(new KeyboardState());
        }

        public void Dispose()
        {
            Release();
            Game.Dispose();
        }
    }
}
