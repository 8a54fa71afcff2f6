/*
 * Shows a texture region as a tutorial message on the in-game HUD, fades it in, keeps it up, then
 * fades it out, as a latent sequence action. Activate builds the HUD objects and fires Out at
 * once; UpdateOp then runs on each update and returns true after firing Finished. In timed mode
 * the message closes by itself after Duration seconds. In pause mode it pauses the game and adds a
 * dark strip, a pulsing B-button icon and a Close label, then waits until the message sprite
 * leaves its scene. The texture loaded through TextureName is released on Dispose or when the name
 * changes.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.UI;
using Microsoft.Xna.Framework;
using VallaDor.Game;

namespace VallaDor.Sequences
{
	/// <summary>
	/// Simple launcher for the tutorial message.
	/// </summary>
	public class SeqAct_ShowTutorialMsg : SequenceAction
	{
		public int SourceX
		{
			set { m_SrcRectangle.X = value; }
			get { return m_SrcRectangle.X; }
		}

		public int SourceY
		{
			set { m_SrcRectangle.Y = value; }
			get { return m_SrcRectangle.Y; }
		}

		public int SourceWidth
		{
			set { m_SrcRectangle.Width = value; }
			get { return m_SrcRectangle.Width; }
		}

		public int SourceHeight
		{
			set { m_SrcRectangle.Height = value; }
			get { return m_SrcRectangle.Height; }
		}

		public float Duration
		{
			set { m_fDuration = value; }
			get { return m_fDuration; }
		}

		public bool PauseGame
		{
			set { m_bPauseGame = value; }
			get { return m_bPauseGame; }
		}

		/// <summary>
		/// Vertical placement of the message; horizontally, every mode centers it on the view.
		/// </summary>
		public enum ECenter
		{
			Top,
			Center,
			Bottom,
		}

		public ECenter CenterMode
		{
			set { m_eCenter = value; }
			get { return m_eCenter; }
		}

		public String TextureName
		{
			set
			{
				ResourceName newResourceName = new ResourceName(value);
				if (!Engine.Instance.IsEditor)
				{
					// Only load texture if not in editor.
					bool reload = (m_TextureName.FullName != newResourceName.FullName) ||
						(newResourceName.IsValid && m_Texture == null);
					// Also reload when the held texture was loaded under a different name, so a
					// texture with a stale name is not kept.
					if (!reload && m_Texture != null)
					{
						if (m_Texture.ResourceName.FullName != newResourceName.FullName)
							reload = true;
					}

					if (reload)
					{
						// The old texture is released before loading so that only one is held; an
						// invalid new name leaves m_Texture null.
						if (m_Texture != null)
						{
							Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
							m_Texture = null;
						}

						if (newResourceName.IsValid)
						{
							m_Texture = Engine.Instance.ResourceMgr.LoadTexture(newResourceName);
						}
					}
				}
				m_TextureName = newResourceName;
			}
			get { return m_TextureName.FullName; }
		}

		protected ECenter m_eCenter = ECenter.Bottom;
		protected bool m_bPauseGame = false;

		/// <summary>
		/// Seconds the message stays at full opacity in timed mode, counted after the fade-in ends;
		/// with the default 8 s and half-second fades it is on screen about 9 s.
		/// </summary>
		protected float m_fDuration = 8.0f;
		protected ResourceName m_TextureName = new ResourceName();
		protected Rectangle m_SrcRectangle = new Rectangle();

		protected VallaDor.Core.Texture m_Texture = null;

		protected UITutorialMsg m_Sprite = null;
		protected UITutorialMsg m_SpriteB = null;

		protected UITextureFontLabel m_LabelContinue = null;
		protected UIQuad m_Quad = null;

		/// <summary>
		/// Fade progress from 0 to 1, moved by 2 per second, so each fade takes half a second.
		/// </summary>
		protected float m_fFadeTime = 0;
		protected bool m_bFadeIn = false;
		protected bool m_bFadeOut = false;

		protected float m_fElapsedSecs = 0;

		public SeqAct_ShowTutorialMsg()
		{
			m_bLatentAction = true;
			Caption = "Show Tutorial Msg";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
			m_OutputLinks.Add(CreateOutputLink("Finished"));
		}

		public override void Dispose()
		{
			if (m_Sprite != null)
			{
				m_Sprite.Dispose();
				m_Sprite = null;
			}

			if (m_Texture != null)
			{
				Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
				m_Texture = null;
			}
			
			base.Dispose();
		}

		public override void Activate()
		{
			base.Activate();

			// Fade and timer state are reset here so that the action can be activated again.
			m_bFadeIn = true;
			m_bFadeOut = false;
			m_fFadeTime = 0;
			m_fElapsedSecs = 0;

			SampleGame.SampleGameInfo gameInfo = (SampleGame.SampleGameInfo)Engine.Instance.GameInfo;
			// Without a HUD and its view no sprite is made; UpdateOp then sees a null sprite and
			// finishes on its first call.
			if ((gameInfo.GameHUD != null) && (gameInfo.GameHUD.OwnerView != null))
			{
				m_Sprite = new UITutorialMsg();
				m_Sprite.TextureName = m_TextureName;
				m_Sprite.UseSrcRect = true;
				m_Sprite.SrcRectangle = m_SrcRectangle;
				// Starts fully transparent; UpdateOp raises the alpha during the fade-in.
				m_Sprite.Color = new Color(Color.White, 0);
				m_Sprite.PauseGame = m_bPauseGame;

				Viewport ViewPort = gameInfo.GameHUD.OwnerView.Viewport;
				Rectangle TitleSafe = ViewPort.TitleSafeArea;
				if (m_eCenter == ECenter.Bottom)
				{
					// In bottom mode, y is half the region height above the title-safe bottom; for
					// example, a 200-high region with a safe bottom at 680 gives y = 580.
					float x = gameInfo.GameHUD.OwnerView.Width >> 1;
					float y = TitleSafe.Bottom - (m_SrcRectangle.Height >> 1);
					m_Sprite.Location = new Vector2(x, y);
				}
				else if (m_eCenter == ECenter.Center)
				{
					float x = gameInfo.GameHUD.OwnerView.Width >> 1;
					float y = gameInfo.GameHUD.OwnerView.Height >> 1;
					m_Sprite.Location = new Vector2(x, y);
				}
				else
				{
					float x = gameInfo.GameHUD.OwnerView.Width >> 1;
					float y = TitleSafe.Top + (m_SrcRectangle.Height >> 1);
					m_Sprite.Location = new Vector2(x, y);
				}

				gameInfo.GameHUD.ClearTutorialMessages();
				gameInfo.GameHUD.AddUIObject(m_Sprite);

				if (m_bPauseGame)
				{
					m_Quad = new UIQuad();
					m_Quad.Color = new Color(Color.Black, 0);
					float width = m_SrcRectangle.Width;
					// The strip spans the region's width right below it and is 44 pixels high; x
					// and y are the sprite location minus and plus half the region size.
					float x = m_Sprite.Location.X - (m_SrcRectangle.Width >> 1);
					float y = m_Sprite.Location.Y + (m_SrcRectangle.Height >> 1);
					float height = 44;
					m_Quad.Rectangle = new Rectangle((int)x, (int)y, (int)width, (int)height);
					gameInfo.GameHUD.AddUIObject(m_Quad);

					m_SpriteB = new UITutorialMsg();
					m_SpriteB.TextureName = new ResourceName("SampleGame.xboxControllerButtonB");
					m_SpriteB.Scale = 0.5f;
					// The B icon sits 108 pixels left of the region's right edge and 20 below its
					// bottom, and pulses between 0.45 and 0.55 scale; the Close label is placed 28
					// right of it and 4 up.
					m_SpriteB.Location = new Vector2(m_Sprite.Location.X + (m_SrcRectangle.Width >> 1) - 108,
						m_Sprite.Location.Y + (m_SrcRectangle.Height >> 1) + 20);
					m_SpriteB.Color = new Color(Color.White, 0);
					gameInfo.GameHUD.AddUIObject(m_SpriteB);

					UIAnimationScale scaleAnim = new UIAnimationScale();
					scaleAnim.ScaleMinValue = 0.45f;
					scaleAnim.ScaleMaxValue = 0.55f;
					scaleAnim.Speed = 5.5f;
					m_SpriteB.AddAnimation(scaleAnim);

					m_LabelContinue = new UITextureFontLabel();
					m_LabelContinue.Color = new Color(Color.WhiteSmoke, 0);
					m_LabelContinue.Caption = "Close";
					m_LabelContinue.Scale = 0.7f;
					m_LabelContinue.CenterText = false;
					m_LabelContinue.Location = new Vector2(m_SpriteB.Location.X + 28, m_SpriteB.Location.Y - 4);
					gameInfo.GameHUD.AddUIObject(m_LabelContinue);
				}
			}

			// Out fires immediately; Finished fires later from UpdateOp.
			ActivateOutput(0);
		}

		public override bool UpdateOp(float fDeltaSeconds)
		{
			// The message is done when no sprite was made or its scene no longer holds it; the
			// pause-mode extras are disposed, the game is unpaused and Finished fires.
			if ((m_Sprite == null) || (m_Sprite.OwnerScene == null))
			{
				// Cleanup.
				if (m_Quad != null)
				{
					m_Quad.Dispose();
					m_Quad = null;
				}

				if (m_SpriteB != null)
				{
					m_SpriteB.Dispose();
					m_SpriteB = null;
				}

				if (m_LabelContinue != null)
				{
					m_LabelContinue.Dispose();
					m_LabelContinue = null;
				}

				if (m_bPauseGame)
					BaseGame.GamePaused = false;

				ActivateOutput(1);
				return true;
			}

			if (m_bFadeIn)
			{
				// With 1/60 s deltas the fade reaches 1 after 30 updates and is then clamped.
				m_fFadeTime += 2 * fDeltaSeconds;
				if (m_fFadeTime >= 1)
				{
					m_fFadeTime = 1;
					m_bFadeIn = false;
				}
				m_Sprite.Color = new Color(m_Sprite.Color, m_fFadeTime);
				if (m_SpriteB != null)
					m_SpriteB.Color = new Color(m_SpriteB.Color, m_fFadeTime);
				if (m_LabelContinue != null)
					m_LabelContinue.Color = new Color(m_LabelContinue.Color, m_fFadeTime);
				if (m_Quad != null)
					m_Quad.Color = new Color(m_Quad.Color, 0.8f * m_fFadeTime);
			}
			else if (m_bFadeOut)
			{
				// Fade-out is only entered in timed mode, where the main sprite is the only object
				// made, so only its alpha changes here.
				m_fFadeTime -= 2 * fDeltaSeconds;
				if (m_fFadeTime <= 0)
				{
					if (m_Quad != null)
					{
						m_Quad.Dispose();
						m_Quad = null;
					}

					if (m_SpriteB != null)
					{
						m_SpriteB.Dispose();
						m_SpriteB = null;
					}

					if (m_LabelContinue != null)
					{
						m_LabelContinue.Dispose();
						m_LabelContinue = null;
					}

					m_Sprite.Dispose();
					m_Sprite = null;
					
					if (m_bPauseGame)
						BaseGame.GamePaused = false;
						
					ActivateOutput(1);
					return true;
				}
				m_Sprite.Color = new Color(m_Sprite.Color, m_fFadeTime);
			}
			else
			{
				// In pause mode the pause is set again on each update after the fade-in and no
				// timer runs; the message ends only through the first branch.
				if (m_bPauseGame)
				{
					if (!BaseGame.GamePaused)
						BaseGame.GamePaused = true;
				}
				else
				{
					m_fElapsedSecs += fDeltaSeconds;
					if (m_fElapsedSecs >= m_fDuration)
					{
						m_bFadeOut = true;
					}
				}
			}
			return false;
		}
	}
}
