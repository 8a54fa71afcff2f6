using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace VallaDor.Components
{
    /// <summary>
    /// All counters are static, so Fps can be read without an instance and every instance shares
    /// the same counts.
    /// </summary>
    public class FpsCounter : DrawableGameComponent
    {
        protected SpriteBatch m_SpriteBatch;

        public static int Fps
        {
            get { return m_FpsLastSecond; }
        }

        static float m_ElapsedTimeThisFrameInMs = 0.001f;
        static float m_TotalTimeMs = 0.0f;

        static float m_StartTimeThisSecond = 0.0f;
        static int m_FrameCountThisSecond = 0;
        static int m_TotalFrameCount = 0;

        static int m_FpsLastSecond = 60;
        static float m_FpsInterpolated = 100.0f;

        public FpsCounter(Microsoft.Xna.Framework.Game app)
            : base(app)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Timing comes from Update, so the counter measures update calls rather than draws.
            m_ElapsedTimeThisFrameInMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            m_TotalTimeMs += m_ElapsedTimeThisFrameInMs;

            // The clamp comes after the total is summed, so a zero-length frame adds nothing to
            // the total.
            if (m_ElapsedTimeThisFrameInMs <= 0.0f)
            {
                m_ElapsedTimeThisFrameInMs = 0.001f;
            }

            m_FrameCountThisSecond++;        // Keep track of how many frames have occured in the amount of time displayed (epsilon seconds)                                                       // We will reset this count every epsilon seconds after calculating FPS
            m_TotalFrameCount++;             // Keep track of how many frames have gone by total

            // Example: 61 frames over 1016 ms give (int)(61000 / 1016) = 60.
            if (m_TotalTimeMs - m_StartTimeThisSecond > 1000.0f)    // If a epsilon amount of time has passed
            {
                // Calculate the fps
                m_FpsLastSecond = (int)((float)(m_FrameCountThisSecond * 1000.0f) / (m_TotalTimeMs - m_StartTimeThisSecond));

                // The result never drops below 1, even after a long stall.
                if (m_FpsLastSecond <= 0)
                {
                    m_FpsLastSecond = 1;
                }

                m_StartTimeThisSecond = m_TotalTimeMs;   // Reset the start time to the current amount of time, setting up our next epsilon
                m_FrameCountThisSecond = 0;     // epsilon seconds have passed, so we need to reset the count for the frames/time

                // Moves 10% toward the newest rate each window. Draw shows Fps, not this value.
                m_FpsInterpolated = MathHelper.Lerp(m_FpsInterpolated, (float)m_FpsLastSecond, 0.1f);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Created on first draw, once the engine's device is available.
            if (m_SpriteBatch == null)
            {
                m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);
            }

            // SaveState restores the device render states after the sprite pass, so the 3D
            // rendering that follows is not affected.
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // A black copy drawn one pixel right and down first acts as a shadow under the yellow
            // text.
            m_SpriteBatch.DrawString(Engine.Instance.DebugFont, "FPS: " + Fps, new Vector2(Engine.Instance.ResolutionWidth - 99, 101), Color.Black);
            m_SpriteBatch.DrawString(Engine.Instance.DebugFont, "FPS: " + Fps, new Vector2(Engine.Instance.ResolutionWidth - 100, 100), Color.Yellow);

            m_SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
