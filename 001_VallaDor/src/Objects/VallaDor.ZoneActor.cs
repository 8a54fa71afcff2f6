/*
 * Defines trigger zones that notify their associated zone-triggered sequence events when a
 * player's pawn enters or leaves them. The base zone registers that event type, adds a sprite
 * hidden during play, and routes enter and leave notices to every matching event. BoxZoneActor
 * supplies the containment test and tracks which player controllers are inside by actor id, so
 * each crossing is reported once. Crossings are detected only when UpdateZone runs.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Objects.Controllers;
using VallaDor.Objects.Components;
using VallaDor.Sequences;
using VallaDor.Math;
using VallaDor.Core;

namespace VallaDor.Objects
{
	public class ZoneActor : Actor
	{
		/// <summary>
		/// Actor ids of player controllers currently inside; an id is added on entry and removed on
		/// exit, or when its controller or pawn is gone.
		/// </summary>
		protected List<int> m_ContainingPlayerIds = new List<int>();

		public ZoneActor()
		{
		}	

		public ZoneActor(int id)
			: base(id)
		{
		}
		
		public override void InitDefaultValues()
		{
			base.InitDefaultValues();
			m_SupportedEvents.Add(typeof(SeqEvent_ZoneTriggered));

			// Add Sprite Component for visual editor reference.
			SpriteComponent Billboard = new SpriteComponent();	
			AddComponent(Billboard);
			Billboard.Texture = new VallaDor.Core.ResourceName("Engine.Textures.Trigger");
			Billboard.HiddenGame = true;
		}

		public virtual void UpdateZone() {}
		public virtual void DrawZone() {}

		protected void OnPlayerEnter(PlayerController player)
		{
			// Every associated event of the zone-triggered type is told, in list order; other
			// event types are ignored.
			foreach(SequenceEvent Event in m_AssociatedEvents)
			{
				if(Event is SeqEvent_ZoneTriggered)
				{
					SeqEvent_ZoneTriggered Zone = (SeqEvent_ZoneTriggered)Event;
					Zone.RaisePlayerEnter(player);
				}
			}
		}

		protected void OnPlayerLeft(PlayerController player)
		{
			foreach(SequenceEvent Event in m_AssociatedEvents)
			{
				if(Event is SeqEvent_ZoneTriggered)
				{
					SeqEvent_ZoneTriggered Zone = (SeqEvent_ZoneTriggered)Event;
					Zone.RaisePlayerLeave(player);
				}
			}
		}
	}

	[Placeable(true)]
	public class BoxZoneActor : ZoneActor
	{
		public float BoxExtentForward { get { return m_BoxExtent.X; } set { m_BoxExtent.X = value; } }
		public float BoxExtentRight { get { return m_BoxExtent.Y; } set { m_BoxExtent.Y = value; } }
		public float BoxExtentUp { get { return m_BoxExtent.Z; } set { m_BoxExtent.Z = value; } }


		public BoxZoneActor()
		{
		}

		public BoxZoneActor(int id)
			: base(id)
		{
		}

		public override void InitDefaultValues()
		{
			base.InitDefaultValues();
			// Default size 128 on each axis, so the box reaches 64 from its center each way.
			m_BoxExtent = new Vector3(128, 128, 128);
		}

		public override void UpdateZone()
		{
			// If have associated events.
			if(m_AssociatedEvents.Count > 0)
			{
				// Compute Needed BBox data.
				Matrix World = WorldMatrix;
				// Inverting the world matrix brings pawn positions into the box's own space, where
				// the test reduces to comparing against half-extents.
				World = Matrix.Invert(World);
				Vector3 fHalfExtent = m_BoxExtent * 0.5f;

				// Player is already in zone?
				for(int i = 0; i < m_ContainingPlayerIds.Count;  i++)
				{
					int playerId = m_ContainingPlayerIds[i];

					// Has player left?
					PlayerController player = (PlayerController)Level.World.FindActor(playerId);
					if(player != null)
					{
						if(player.Pawn != null)
						{
							Vector3 position = player.Pawn.Location;
							position = Vector3.Transform(position, World);
							// Local X is checked against the right extent, Y against up and Z
							// against forward; with default extents, a pawn at local (10, 70, 0)
							// is outside because 70 > 64.
							if(position.X > fHalfExtent.Y || position.X < -fHalfExtent.Y || position.Y > fHalfExtent.Z || position.Y < -fHalfExtent.Z || position.Z > fHalfExtent.X || position.Z < -fHalfExtent.X)
							{
								m_ContainingPlayerIds.RemoveAt(i);
								OnPlayerLeft(player);
							}
						}
						else
						{
							// A controller that is missing or has no pawn is dropped without a
							// leave notice.
							m_ContainingPlayerIds.RemoveAt(i);
						}
					}
					else
					{
						m_ContainingPlayerIds.RemoveAt(i);
					}
				}

				// Player enter zone?
				foreach(PlayerController player in Level.World.PlayerControllers)
				{
					// Player inside zone?
					if(m_ContainingPlayerIds.IndexOf(player.ActorId) == -1 && player.Pawn != null)
					{
						// Only controllers not already tracked and having a pawn are tested, so a
						// player already inside gets no second enter notice.
						Vector3 position = player.Pawn.Location;
						position = Vector3.Transform(position, World);

						// Bounds are inclusive here and exclusive in the leave test, so a pawn
						// exactly on a face counts as inside for both.
						if(position.X <= fHalfExtent.Y && position.X >= -fHalfExtent.Y && position.Y <= fHalfExtent.Z && position.Y >= -fHalfExtent.Z && position.Z <= fHalfExtent.X && position.Z >= -fHalfExtent.X)
						{
							m_ContainingPlayerIds.Add(player.ActorId);
							OnPlayerEnter(player);
						}
					}
				}
			}

			// Base update.
			base.UpdateZone();
		}

		public override void DrawZone()
		{
			Matrix ObjectMatrix = WorldMatrix;
			// Draws the box centered on the actor, with half-extents along its forward, right and
			// up axes.
			Engine.Instance.RenderView.DebugDrawer.DrawBox(ObjectMatrix.Translation, ObjectMatrix.Forward * m_BoxExtent.X * 0.5f, ObjectMatrix.Right * m_BoxExtent.Y * 0.5f, ObjectMatrix.Up * m_BoxExtent.Z * 0.5f, Color.Green);
		}

		/// <summary>
		/// Stays zero until InitDefaultValues sets it.
		/// </summary>
		protected Vector3 m_BoxExtent = Vector3.Zero;
	}
}
