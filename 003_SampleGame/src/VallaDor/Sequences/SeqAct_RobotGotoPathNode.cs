/*
 * Latent action that steers a robot pawn over the ground towards a path node each frame until it
 * arrives or a time limit runs out. Activate resolves and stores the robot, either as the pawn of
 * a controller bound through SeqVar_Player or as a BaseRobotPawn object. It also stores the node,
 * resets the timer and fires Out at once. UpdateOp sets horizontal velocity and blends yaw towards
 * the node. It returns true after firing Finished (on arrival or when a target is missing) or
 * Timed Out (once elapsed time reaches Time), and false otherwise.
 */
using System;
using Microsoft.Xna.Framework;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using SampleGame;

namespace VallaDor.Sequences
{
	public class SeqAct_RobotGotoPathNode : SequenceAction
	{
		/// <summary>
		/// Elapsed time since Activate, scaled by the engine's InvTimeDilatation and compared
		/// against m_fTime.
		/// </summary>
		protected float m_fElapsedTime;

		/// <summary>
		/// Horizontal speed in units per second along the direction to the node.
		/// </summary>
		protected float m_fRobotSpeed = 150.0f;
		
		/// <summary>
		/// Seconds allowed before Timed Out fires.
		/// </summary>
		protected float m_fTime = 5.0f;
		protected BaseRobotPawn m_RobotPawn = null;
		protected PathNode m_PathNode = null;

		public float RobotSpeed { get { return m_fRobotSpeed; } set { m_fRobotSpeed = value; } }
		public float Time { get { return m_fTime; } set { m_fTime = value; } }

		public SeqAct_RobotGotoPathNode()
			: base()
		{
			Caption = "Robot Goto PathNode";
			m_bLatentAction = true;
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
			// Output indices: 0 is Out, fired on activation; 1 is Finished; 2 is Timed Out.
			m_OutputLinks.Add(CreateOutputLink("Finished"));
			m_OutputLinks.Add(CreateOutputLink("Timed Out"));

			m_VariableLinks.Add(CreateVariableLink("Robot", typeof(SeqVar_Object), false));
			m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

			m_fElapsedTime = 0.0f;
			m_RobotPawn = null;
			if (m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
				// A player variable holds the controller rather than the pawn, so the pawn is read
				// from it.
				if (objVar is SeqVar_Player)
				{
					PlayerController playerController = (PlayerController)objVar.GetObject();
					m_RobotPawn = (BaseRobotPawn)playerController.Pawn;
				}
				else
				{
					VallaDor.Objects.Object o = objVar.GetObject();
					if (o != null)
					{
						if (o is BaseRobotPawn)
						{
							m_RobotPawn = (BaseRobotPawn)o;
						}
						else
						{
							Core.Log.LogWarning("SeqAct_RobotGotoPathNode: Invalid object class.");
						}
					}
					else
					{
						Core.Log.LogWarning("SeqAct_RobotGotoPathNode: Robot is null.");
					}
				}
			}
			else
			{
				Core.Log.LogWarning("SeqAct_RobotGotoPathNode: No Robot specified.");
			}
			m_PathNode = null;
			if (m_VariableLinks[1].VarObject != null)
			{
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[1].VarObject;
				VallaDor.Objects.Object o = objVar.GetObject();
				if (o != null)
				{
					if (o is PathNode)
					{
						m_PathNode = (PathNode)o;
					}
					else
					{
						Core.Log.LogWarning("SeqAct_RobotGotoPathNode: Invalid object class.");
					}
				}
				else
				{
					Core.Log.LogWarning("SeqAct_RobotGotoPathNode: PathNode is null.");
				}
			}
			else
			{
				Core.Log.LogWarning("SeqAct_RobotGotoPathNode: No PathNode specified.");
			}

			ActivateOutput(0);
		}

		public override bool UpdateOp(float fDeltaSeconds)
		{
			m_fElapsedTime += fDeltaSeconds * Engine.Instance.InvTimeDilatation;
			
			if (m_RobotPawn != null && m_PathNode != null)
			{
				Vector3 displacement = m_PathNode.Location - m_RobotPawn.Location;
				// Ignore height
				displacement.Y = 0.0f;
				// Comparing squared distance with 16*16 = 256 needs no square root; e.g. an offset
				// of (10, 0, 12) gives 100 + 144 = 244 and counts as arrived.
				float distanceSqr = displacement.LengthSquared();
				
				// Consider arriving enough near the target as long as we get closer than 16 units
				if (distanceSqr <= 16 * 16)
				{
					m_RobotPawn = null;
					m_PathNode = null;
					ActivateOutput(1);
					return true;
				}
				
				// A unit direction makes the horizontal speed equal m_fRobotSpeed, 150 by default.
				displacement.Normalize();
        // Update Robot Movement toward PathNode
				float yLinearVelocity = m_RobotPawn.LinearVelocity.Y;
				m_RobotPawn.SetLinearVelocity(displacement * m_fRobotSpeed + new Vector3(0.0f, yLinearVelocity, 0.0f));
				
				// Rotate Robot towards PathNode
				displacement.Y = 0.0f;
				displacement.Normalize();
				
				// A zero or NaN direction fails this test and leaves the rotation untouched.
				if (displacement.LengthSquared() > 0)
				{
					Quaternion rotation = m_RobotPawn.Rotation;
					// Atan2 of the negated X and Z gives the yaw about the up axis that faces the
					// node, with -Z as forward; e.g. a node straight along -Z gives atan2(0, 1) =
					// 0.
					Quaternion rotationYaw = Quaternion.CreateFromAxisAngle(Vector3.Up, (float)System.Math.Atan2(-displacement.X, -displacement.Z));
					// The blend factor is RobotTurnSpeed times unscaled frame time, so a higher
					// turn speed closes the gap faster.
					m_RobotPawn.Rotation = Quaternion.Lerp(rotation, rotationYaw, m_RobotPawn.RobotTurnSpeed * fDeltaSeconds);
				}
			}
			else
			{
				// With no robot or no node, Finished fires at once instead of waiting for the
				// timeout.
				ActivateOutput(1);
				return true;
			}

			// The timeout is checked after moving, so the robot still moves on the frame it times
			// out.
			if (m_fElapsedTime >= m_fTime)
			{
				m_RobotPawn = null;
				m_PathNode = null;
				ActivateOutput(2);
				return true;
			}
			
			return false;
		}
	}
}
