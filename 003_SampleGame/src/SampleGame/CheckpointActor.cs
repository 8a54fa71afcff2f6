/*
 * Turns a skeletal-mesh checkpoint into an activation zone with a pulsing emissive glow. While the
 * checkpoint is not yet reached, it tests each frame whether any player's pawn stands inside an
 * oriented box around it. PostBeginPlay sets the starting state from the game info's last reached
 * checkpoint and attaches one color parameter to every mesh part. Tick then rewrites that
 * parameter's color each frame and runs the box test. On a hit, the checkpoint marks itself
 * activated, reports its id to SampleGameInfo, plays a positioned sound and adds two green effects
 * to the in-game HUD. Engine.Instance.GameInfo must be a SampleGameInfo, or the casts throw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Game;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using VallaDor.Core;
using VallaDor.Math;
using VallaDor.UI;
using VallaDor.Objects.Components;
using VallaDor.Materials;

namespace SampleGame
{
	public class CheckpointActor : SkeletalMeshActor
	{
		public int CheckpointId
		{
			set { m_iCheckpointId = value; }
			get { return m_iCheckpointId; }
		}

		public float BoxExtentForward
		{
			set { m_BoxExtent.X = value; }
			get { return m_BoxExtent.X; }
		}

		public float BoxExtentRight
		{
			set { m_BoxExtent.Y = value; }
			get { return m_BoxExtent.Y; }
		}

		public float BoxExtentUp
		{
			set { m_BoxExtent.Z = value; }
			get { return m_BoxExtent.Z; }
		}

		public String ActivationSoundName
		{
			set { m_ActivationSoundName = value; }
			get { return m_ActivationSoundName; }
		}

		protected int m_iCheckpointId = 0;
		/// <summary>
		/// Full box size, halved in Tick for the containment test; InitDefaultValues sets it to 512
		/// forward, 256 right and 512 up.
		/// </summary>
		protected Vector3 m_BoxExtent = Vector3.Zero;

		protected MaterialParameterColor m_LightColorParameter = new MaterialParameterColor();
		protected bool m_bActivated = false;
		protected float m_fSinOffset = 0;

		/// <summary>
		/// Cue played on activation; setting it to null skips the sound but still adds the effects.
		/// </summary>
		protected String m_ActivationSoundName = "Checkpoint_2";

		public CheckpointActor() :
			base()
		{
		}

		public CheckpointActor(int id) :
			base(id)
		{
		}

		public override void InitDefaultValues()
		{
			base.InitDefaultValues();

			// Set after the base call so that any base value for the box is replaced.
			m_BoxExtent = new Vector3(512, 256, 512);
		}

		public override void PostBeginPlay()
		{
			base.PostBeginPlay();

			SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
			// Checkpoints whose id is at or below the last one reached start green and skip the
			// box test; with LastCheckpoint 3, ids 0 to 3 start activated and id 4 does not.
			m_bActivated = m_iCheckpointId <= gameInfo.LastCheckpoint;

			m_LightColorParameter.Enabled = true;
			m_LightColorParameter.Color = Microsoft.Xna.Framework.Graphics.Color.OrangeRed;
			m_LightColorParameter.PropertyName = "EmissiveColor";
			// The same parameter instance is added to every part by index, and Tick only ever
			// writes this one instance.
			for (int i = 0; i < Mesh.Mesh.Parts.Count; ++i)
				Mesh.AddMaterialParameter(m_LightColorParameter, i);
		}

		public override void Tick(TimeSpan DeltaTime)
		{
			base.Tick(DeltaTime);

			// The phase grows by 3 radians per second, scaled by the engine's inverse time
			// dilation.
			m_fSinOffset += 3 * (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;

			Vector3 Color;
			if (!m_bActivated)
				Color = Microsoft.Xna.Framework.Graphics.Color.OrangeRed.ToVector3();
			else
				Color = Microsoft.Xna.Framework.Graphics.Color.LimeGreen.ToVector3();
			// The brightness factor runs from 0.15 to 1.0 because |sin| stays in [0,1]; it peaks
			// once per pi/3 of elapsed seconds, about every 1.05 s at normal speed, and at phase
			// pi/2 the color is at full strength.
			Color *= 0.15f + 0.85f * (float)Math.Abs(Math.Sin(m_fSinOffset));
			m_LightColorParameter.Color = new Microsoft.Xna.Framework.Graphics.Color(Color.X, Color.Y, Color.Z);

			if (!m_bActivated)
			{
				// Pawn locations are brought into the actor's local space so that the box follows
				// the actor's position and rotation.
				Matrix WorldToLocalMatrix = this.WorldMatrix;
				WorldToLocalMatrix = Matrix.Invert(WorldToLocalMatrix);

				Vector3 HalfBoxExtents = m_BoxExtent * 0.5f;

				foreach (PlayerController Player in Level.World.PlayerControllers)
				{
					if (Player.Pawn != null)
					{
						Vector3 LocalPawnLocation = Player.Pawn.Location;
						LocalPawnLocation = Vector3.Transform(LocalPawnLocation, WorldToLocalMatrix);

						// Axis mapping: local X is bounded by half of BoxExtentRight, local Y by
						// half of BoxExtentUp and local Z by half of BoxExtentForward; with the
						// defaults a pawn counts as inside for |X| ≤ 128, |Y| ≤ 256 and |Z| ≤ 256,
						// edges included.
						if ((LocalPawnLocation.X <= HalfBoxExtents.Y) && (LocalPawnLocation.X >= -HalfBoxExtents.Y) &&
							(LocalPawnLocation.Y <= HalfBoxExtents.Z) && (LocalPawnLocation.Y >= -HalfBoxExtents.Z) &&
							(LocalPawnLocation.Z <= HalfBoxExtents.X) && (LocalPawnLocation.Z >= -HalfBoxExtents.X))
						{
							// Setting the flag stops the box test from the next Tick on and
							// switches the pulse to green.
							m_bActivated = true;

							SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
							gameInfo.OnCheckpointReached(m_iCheckpointId);

							if (m_ActivationSoundName != null)
							{
								Engine.Instance.AudioMgr.PlayPositionedCue(m_ActivationSoundName, Location, Vector3.Forward, Vector3.Up);
							}

							// Both effects are created hidden; UIBubblesEffect.Update sets itself
							// visible on its first update.
							UISmokeEffect energyEffect = new UISmokeEffect(4);
							energyEffect.TextureName = new ResourceName("SampleGame.smoke_2x2");
							energyEffect.WorldLocation = Location + Vector3.Up * 32;
							energyEffect.Visible = false;
							energyEffect.Color = Microsoft.Xna.Framework.Graphics.Color.LimeGreen;
							energyEffect.LifeTime = 1;
							energyEffect.ScaleRate = 0.5f;

							UIBubblesEffect bubblesEffect = new UIBubblesEffect();
							bubblesEffect.TextureName = new ResourceName("SampleGame.spark");
							// Bubbles emit 32 units below and 64 to the right of the actor, spread
							// over a 232-unit square in the XZ plane, and rise under the upward
							// acceleration.
							bubblesEffect.WorldLocation = Location + -Vector3.Up * 32 + Vector3.Right * 64;
							bubblesEffect.Visible = false;
							bubblesEffect.Color = Microsoft.Xna.Framework.Graphics.Color.LimeGreen;
							bubblesEffect.ScaleOverLife = new Vector2(0, 0.9f);
							bubblesEffect.StartColor = Microsoft.Xna.Framework.Graphics.Color.LimeGreen;
							bubblesEffect.EndColor = new Microsoft.Xna.Framework.Graphics.Color(0, 1, 0, 0);
							bubblesEffect.Velocity = new Vector3(0, 0, 0);
							bubblesEffect.Acceleration = new Vector3(0, 300, 0);
							// A LifeTime of 0 would keep the bubbles alive forever, so the
							// 50-particle limit ends them: at 4 every 0.1 s this takes 13
							// emissions, about 1.2 s, and the last particles then live 1 s more.
							bubblesEffect.SpawnCount = 4;
							bubblesEffect.LifeTime = 0;
							bubblesEffect.ParticleLimit = 50;
							bubblesEffect.EmissionRadius = 232;
							bubblesEffect.ParticleLifeTime = 1;
							bubblesEffect.RotationSpeed = 0.01f;
							bubblesEffect.EmissionFrequency = 0.1f;

							UISceneInGameHUD inGameHUD = ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD;
							inGameHUD.AddUIObject(energyEffect);
							inGameHUD.AddUIObject(bubblesEffect);
						}
					}
				}
			}
		}
	}
}
