/*
 * Latent action that spins the actor bound to its Target link about RotationAxis at RotationSpeed
 * radians per second. Activate only stores the actor. UpdateOp applies a small rotation each frame
 * and returns false; it fires Finished and returns true only when no actor was resolved.
 */
using System;
using Microsoft.Xna.Framework;

namespace VallaDor.Sequences
{
	public class SeqAct_RotationAnim : SequenceAction
	{
		protected float m_fRotationSpeed = 0.5f;
		protected Vector3 m_RotationAxis = Vector3.Forward;
		protected Objects.Actor m_Actor;

		public float RotationSpeed
		{
			get { return m_fRotationSpeed; }
			set { m_fRotationSpeed = value; }
		}

		public Vector3 RotationAxis
		{
			get { return m_RotationAxis; }
			set { m_RotationAxis = value; }
		}
		
		public SeqAct_RotationAnim()
			: base()
		{
			m_bLatentAction = true;

			Caption = "Rotation Animation";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Finished"));

			m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

			// Cleared first, so a missing or non-actor target leaves it null and UpdateOp finishes
			// on its first call.
			m_Actor = null;

			if (m_VariableLinks[0].VarObject != null)
			{
				Objects.Object o = null;
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
				o = objVar.GetObject();

				if (o is Objects.Actor)
				{
					m_Actor = (Objects.Actor)o;
				}
			}
		}

		public override bool UpdateOp(float fDeltaSeconds)
		{
			if (m_Actor == null)
			{
				ActivateOutput(0);
				return true;
			}

			// Multiplying the orientation by a per-frame axis-angle step adds up the rotation;
			// e.g. 0.5 rad/s at 1/60 s adds about 0.0083 rad per frame, before the dilation factor
			// is applied.
			m_Actor.Rotation *= Quaternion.CreateFromAxisAngle(m_RotationAxis, m_fRotationSpeed * fDeltaSeconds * Engine.Instance.InvTimeDilatation);

			return false;
		}
	}
}
