/*
 * A moving mesh that spins every tick and, once given a route, steers from path node to path node
 * at a fixed speed. SetRoute enters the DOINGROUTE state, which Tick checks before calling
 * UpdatePathFollow; the end of the node chain returns it to NAME_NONE. Tick also starts a looping
 * sound when the first player's pawn comes within 1024 units and stops it beyond that. None of
 * this runs in the editor.
 */
using System;
using Microsoft.Xna.Framework;

using VallaDor;
using VallaDor.Core;
using VallaDor.Objects.Components;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace SampleGame
{
	public class SawActor : StaticMeshActor
	{
		protected float		m_fSawSpeed = 350.0f;
		protected float		m_fSawRadius = 256.0f;
		protected float		m_fSawRotationSpeed = 3.0f;

		protected PathNode	m_CurrentPathNode = null;

		/// <summary>
		/// A value of -1 means no loop sound is playing; Tick and Dispose rely on this.
		/// </summary>
		protected int		m_iLoopSoundId = -1;


		// properties
		public float SawSpeed { get { return m_fSawSpeed; } set { m_fSawSpeed = value; } }
		public float SawRadius { get { return m_fSawRadius; } set { m_fSawRadius = value; } }
		public float SawRotationSpeed { get { return m_fSawRotationSpeed; } set { m_fSawRotationSpeed = value; } }

		
		public SawActor()
			: base()
		{
		}

		public SawActor(int id)
			: base(id)
		{
		}

		public override void Dispose()
		{
			VallaDor.Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
			m_iLoopSoundId = -1;

			m_CurrentPathNode = null;

			base.Dispose();
		}

		public override void InitDefaultValues()
		{
			base.InitDefaultValues();

			m_bStatic = false;
			m_ePhysics = Actor.EPhysics.PHYS_Moving;

			GotoState(EName.NAME_NONE);
		}

		public void SetRoute(PathNode node)
		{
			m_CurrentPathNode = node;
			GotoState(EName.NAME_DOINGROUTE);
		}

		public override void Tick(TimeSpan DeltaTime)
		{
			base.Tick(DeltaTime);

			if(!Engine.Instance.IsEditor)
			{
				float fDeltaSeconds = (float)DeltaTime.TotalSeconds;


				// rotate around z axis
				Mesh.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Forward, fDeltaSeconds * m_fSawRotationSpeed);


				if(m_CurrentStateName == EName.NAME_DOINGROUTE)
				{
					UpdatePathFollow((float)DeltaTime.TotalSeconds);
				}


				// check distance to player

				float fDistance = 0.0f;

				PlayerController controller = Level.World.GetPlayer(0);
				if(controller != null && controller.Pawn != null)
				{
					// This is the squared distance, compared below against 1024 * 1024 to avoid a
					// square root. With no player pawn it stays 0 and counts as in range.
					fDistance = Vector3.DistanceSquared(controller.Pawn.Location, Location);
				}

				if(m_iLoopSoundId == -1)
				{
					if(fDistance < (1024 * 1024))
					{
						m_iLoopSoundId = Engine.Instance.AudioMgr.PlayActorCue("Sierra_LOOP", this);
					}
				}
				else
				{
					if(fDistance >= (1024 * 1024))
					{
						Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
						m_iLoopSoundId = -1;
					}
				}
			}
		}
		
		/// <summary>
		/// Runs once per tick, so the velocity is re-aimed at the current node every frame at
		/// m_fSawSpeed units per second.
		/// </summary>
		private void UpdatePathFollow(float fDeltaTime)
		{
			if(m_CurrentPathNode != null)
			{
				Vector3 vDir = m_CurrentPathNode.Location - Location;

				float fLenSqr = vDir.LengthSquared();
				// A node counts as reached within 32 units; reaching the last node stops the saw
				// and leaves the Action state.
				if(fLenSqr <= 32 * 32)
				{
					m_CurrentPathNode = m_CurrentPathNode.GetNextNode();
					if(m_CurrentPathNode == null)
					{
						SetLinearVelocity(Vector3.Zero);
						GotoState(EName.NAME_NONE);
						return;
					}

					vDir = m_CurrentPathNode.Location - Location;
				}

				vDir.Normalize();

				// Velocity is set toward the node; the end of the path clears it above.
				SetLinearVelocity(vDir * m_fSawSpeed);
			}
		}

	}
}
