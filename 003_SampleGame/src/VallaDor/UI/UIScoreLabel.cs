/*
 * A floating score label that stays hidden for a short initial delay, then rises while
 * decelerating, then shrinks and fades until Update returns false. Each visible Update projects
 * WorldLocation through the owning scene's view and shifts the screen Y by the accumulated rise in
 * m_fOffsetY.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.UI;

namespace VallaDor.UI
{
    public class UIScoreLabel : UITextureFontLabel
    {
        float m_fUpSpeed = 250.0F;
        float m_fFadeTime = 1.0F;
        float m_fInitialDelay = 0.1F;
        float m_fOffsetY = 0.0f;

        Vector3 m_WorldLocation = new Vector3(0, 0, 0);
        public Vector3 WorldLocation { get { return m_WorldLocation; } set { m_WorldLocation = value; } }

        public UIScoreLabel()
            : base()
        {

        }

        public override bool Update(float fDeltaSeconds)
        {
            base.Update(fDeltaSeconds);

            m_fInitialDelay -= fDeltaSeconds;
            if (m_fInitialDelay <= 0.0F)
            {
                Visible = true;
                if (m_fUpSpeed > 0.0F)
                {
                    m_fOffsetY -= m_fUpSpeed * fDeltaSeconds;
                    // Speed drops by 200 per second, so starting from 250 the rise lasts 1.25
                    // seconds and moves the label about 156 units up the screen.
                    m_fUpSpeed -= 200.0F * fDeltaSeconds;
                    if (m_fUpSpeed <= 0.0F)
                    {
                        m_fUpSpeed = 0.0F;
                    }
                }
                else
                {
                    // Starting from 1 and falling 2 per second, m_fFadeTime reaches zero after
                    // half a second; returning false then reports that the label has finished.
                    m_fFadeTime -= 2.0F * fDeltaSeconds;
                    if (m_fFadeTime <= 0.0F)
                    {
                        return false;
                    }

                    // Scale the label down over time
                    m_fScale *= m_fFadeTime;

                    // Fade the label slowly
                    Color = new Color(Color.R, Color.G, Color.B, (byte)(255.0F * m_fFadeTime));
                }

                Vector3 projectedLocation = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);
                Location = new Vector2(projectedLocation.X, projectedLocation.Y + m_fOffsetY);
            }
            else
            {
                Visible = false;
            }

            return true;
        }
    }
}
