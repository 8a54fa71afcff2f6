/*
 * Screen-space explosion animation played from a grid texture. Update adds the frame time, derives
 * the current frame index, projects the world location through the owning view to place the
 * effect, and returns false once every frame has played. Draw cuts that frame from a four-column
 * grid of 128 pixel tiles, centered on the location.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Core;

namespace VallaDor.UI
{
    public class UIExplo01Effect : UIEffect
    {
        protected int m_Frame = 0;
        protected float m_fElapsedTime = 0.0f;

        protected int m_FrameCount = 16;
        public int FrameCount
        {
            get { return m_FrameCount; }
            set { m_FrameCount = value; }
        }

        protected float m_fFrameTime = 1.0f;
        public float FrameTime
        {
            get { return m_fFrameTime; }
            set { m_fFrameTime = value; }
        }

        private Vector3 m_WorldLocation = Vector3.Zero;
        public Vector3 WorldLocation
        {
            get { return m_WorldLocation; }
            set { m_WorldLocation = value; }
        }

        public override bool Update(float fDeltaSeconds)
        {
            base.Update(fDeltaSeconds);
            Visible = true;

            m_fElapsedTime += fDeltaSeconds;
            // Each frame lasts FrameTime divided by FrameCount; with the defaults that is 1/16 =
            // 0.0625 s, so 0.3 s elapsed gives frame 4.
            m_Frame = (int)(m_fElapsedTime / (m_fFrameTime / m_FrameCount));
            Vector3 A = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);
            Location = new Vector2(A.X, A.Y);

            // Returns true while frames remain, false once the animation has run past its last
            // frame.
            return (m_Frame < m_FrameCount);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (m_Texture != null)
            {
                Vector2 DrawLoc = GetSceneLocation();
                // Frame 5 maps to column 1, row 1, so the source tile starts at (128,128); the
                // origin at half the tile centers it on DrawLoc.
                Rectangle rect = new Rectangle((128 * (m_Frame % 4)), (m_Frame / 4) * 128, 128, 128);
                spriteBatch.Draw(m_Texture.XnaTexture, DrawLoc, rect, m_Color, 0.0f, new Vector2(rect.Width >> 1, rect.Height >> 1), m_fScale, SpriteEffects.None, 0.0f);
            }
        }
    }
}
