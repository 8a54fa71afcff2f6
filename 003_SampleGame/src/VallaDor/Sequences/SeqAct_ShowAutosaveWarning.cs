/*
 * Latent action that shows a one-time splash: the game logo first, then a configurable texture,
 * each faded out in turn. Activate checks and clears the game info's ShowAutosaveWarning flag,
 * opens a UIScene on the first local player's view, and adds both sprites with the texture hidden.
 * UpdateOp runs the timeline: logo held 4 s, faded over 1 s, texture held 6 s, faded over 0.5 s,
 * 11.5 s in all. It then disposes everything and fires Finished. Dispose releases the same objects
 * plus the texture loaded through TextureName.
 */
using VallaDor.UI;
using VallaDor.Core;
using VallaDor.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Sequences
{
	public class SeqAct_ShowAutosaveWarning : SequenceAction
	{
		#region Members

		/// <summary>
		/// Loaded by the TextureName setter outside the editor; released when the name changes or
		/// in Dispose.
		/// </summary>
		protected VallaDor.Core.Texture m_Texture;

		protected UIScene m_Scene;
		protected UISprite m_Sprite;
		protected UISprite m_Logo;

		/// <summary>
		/// m_bFadeOut switches the current phase from hold to fade; m_fFadeTime is both the fade
		/// time left and the sprite alpha; m_fElapsedSecs counts hold time.
		/// </summary>
		protected bool m_bFadeOut;
		protected float m_fFadeTime;
		protected float m_fElapsedSecs;

		protected ResourceName m_TextureName = new ResourceName();
		protected Rectangle m_SrcRectangle = new Rectangle();
		/// <summary>
		/// True during the logo phase; cleared once the logo has faded and the texture takes over.
		/// </summary>
		protected bool m_bShowLogo = true;

		#endregion

		#region Properties

		public int SourceX { get { return m_SrcRectangle.X; } set { m_SrcRectangle.X = value; } }
		public int SourceY { get { return m_SrcRectangle.Y; } set { m_SrcRectangle.Y = value; } }
		public int SourceWidth { get { return m_SrcRectangle.Width; } set { m_SrcRectangle.Width = value; } }
		public int SourceHeight { get { return m_SrcRectangle.Height; } set { m_SrcRectangle.Height = value; } }

		public string TextureName 
		{
			get
			{
				return m_TextureName.FullName;
			}
			set
			{
				ResourceName pkg_res_name = new ResourceName(value);

				// In the editor only the name is stored. At runtime the texture is reloaded when
				// the name changes, when a valid name has no texture yet, or when the held
				// texture's own name differs.
				if (!Engine.Instance.IsEditor)
				{
					bool requestLoading = (m_TextureName.FullName != pkg_res_name.FullName || (pkg_res_name.IsValid && m_Texture == null));

					if (!requestLoading && m_Texture != null)
					{
						if (m_Texture.ResourceName.FullName != pkg_res_name.FullName)
						{
							requestLoading = true;
						}
					}

					if (requestLoading)
					{
						// The old texture is released before the new one loads; an invalid name
						// leaves m_Texture null.
						if (m_Texture != null)
						{
							Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
							m_Texture = null;
						}

						if (pkg_res_name.IsValid)
						{
							m_Texture = Engine.Instance.ResourceMgr.LoadTexture(pkg_res_name);
						}
					}
				}

				m_TextureName = pkg_res_name;
			}
		}

		#endregion Properties

		public SeqAct_ShowAutosaveWarning()
			: base()
		{
			m_bLatentAction = true;

			Caption = "Show Autosave Warning";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
			m_OutputLinks.Add(CreateOutputLink("Finished"));
		}

		/// <summary>
		/// Tears down the sprites, then the scene (closing it on its view if it still has one),
		/// then the texture; each is nulled, so a repeat call skips it.
		/// </summary>
		override public void Dispose()
		{
			if (m_Sprite != null)
			{
				m_Sprite.Dispose();
				m_Sprite = null;
			}

			if (m_Logo != null)
			{
				m_Logo.Dispose();
				m_Logo = null;
			}

			if (m_Scene != null)
			{
				if (m_Scene.OwnerView != null)
					m_Scene.OwnerView.CloseUIScene(m_Scene);
				m_Scene.Dispose();
				m_Scene = null;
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

			m_bFadeOut = false;
			// The first fade starts at 2 and falls by 2 per second, so the logo fade lasts one
			// second.
			m_fFadeTime = 2;
			m_fElapsedSecs = 0;

			SampleGame.SampleGameInfo gameInfo = (SampleGame.SampleGameInfo)Engine.Instance.GameInfo;
			// Because the flag is cleared here, later activations build no UI and UpdateOp fires
			// Finished on its first call.
			if (gameInfo != null && gameInfo.ShowAutosaveWarning)
			{
				// Display autosave warning only once.
				gameInfo.ShowAutosaveWarning = false;

				LocalPlayer player = new LocalPlayer();
				// The lookup result overwrites player; if no local player is found, no UI is
				// created and UpdateOp fires Finished at once.
				LevelSequence.Level.World.LocalPlayers.TryGetValue(LevelSequence.Level.World.GetPlayer(0), out player);
				if (player.View == null)
				{
					ActivateOutput(0);
					return;
				}

				// UpdateOp treats a sprite whose OwnerScene is null as finished, so the scene is
				// opened before the sprites are added.
				m_Scene = new UIScene();
				player.View.OpenUIScene(m_Scene);

				m_Logo = new UISprite();
				m_Logo.TextureName = new ResourceName("SampleGame.Logo");
				m_Logo.Scale = 0.75f;
				m_Scene.AddUIObject(m_Logo);

				m_Sprite = new UISprite();
				m_Sprite.TextureName = m_TextureName;
				m_Sprite.Color = new Color(Microsoft.Xna.Framework.Graphics.Color.White, 1.0f);
				// Stays hidden until the logo phase ends.
				m_Sprite.Visible = false;
				// Both sprites are centred at half the view size, e.g. (640, 360) on a 1280x720
				// view.
				m_Sprite.Location = new Vector2(player.View.Width >> 1, player.View.Height >> 1);
				m_Logo.Location = new Vector2(player.View.Width >> 1, player.View.Height >> 1);
				m_Scene.AddUIObject(m_Sprite);
			}

			// Out fires on every path through Activate; Finished comes later from UpdateOp.
			ActivateOutput(0);
		}

		public override bool UpdateOp(float fDeltaSeconds)
		{
			// Covers the case where no splash was built and the case where the sprite has no
			// owning scene.
			if (m_Sprite == null || m_Sprite.OwnerScene == null)
			{
				if (m_Scene != null)
				{
					if (m_Scene.OwnerView != null)
						m_Scene.OwnerView.CloseUIScene(m_Scene);
					m_Scene.Dispose();
					m_Scene = null;
				}

				ActivateOutput(1);
				return true;
			}
			else
			{
				if (m_bShowLogo)
				{
					if (m_bFadeOut)
					{
						m_fFadeTime -= 2 * fDeltaSeconds;

						if (m_fFadeTime <= 0)
						{
							m_bShowLogo = false;
							m_bFadeOut = false;
							// The second fade starts at 1, so at 2 per second the texture fades in
							// half a second.
							m_fFadeTime = 1;

							m_Sprite.Visible = true;
							m_Logo.Visible = false;
							m_fElapsedSecs = 0;
						}

						// The fade time left is used directly as the alpha.
						m_Logo.Color = new Color(m_Logo.Color, m_fFadeTime);
					}
					else
					{
						m_fElapsedSecs += fDeltaSeconds;
						if (m_fElapsedSecs >= 4)
						{
							m_bFadeOut = true;
						}
					}
				}
				else
				{
					if (m_bFadeOut)
					{
						m_fFadeTime -= 2 * fDeltaSeconds;

						// Tear-down matches Dispose, so everything is released before Finished
						// fires.
						if (m_fFadeTime <= 0)
						{
							m_Sprite.Dispose();
							m_Sprite = null;

							if (m_Logo != null)
							{
								m_Logo.Dispose();
								m_Logo = null;
							}

							if (m_Scene != null)
							{
								if (m_Scene.OwnerView != null)
									m_Scene.OwnerView.CloseUIScene(m_Scene);
								m_Scene.Dispose();
								m_Scene = null;
							}

							ActivateOutput(1);
							return true;
						}

						m_Sprite.Color = new Color(m_Sprite.Color, m_fFadeTime);
					}
					else
					{
						m_fElapsedSecs += fDeltaSeconds;
						// Texture hold of 6 seconds, counted from when it became visible.
						if (m_fElapsedSecs >= 6)
						{
							m_bFadeOut = true;
						}
					}
				}

				return false;
			}
		}
	}
}
