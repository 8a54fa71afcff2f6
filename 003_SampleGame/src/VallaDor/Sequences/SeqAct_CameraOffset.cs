/*
 * A sequence action that, when its In link fires, copies its configured CameraOffset onto the
 * player controller bound to its Target variable link, then fires Out.
 */
using Microsoft.Xna.Framework;

using VallaDor.Sequences;
using VallaDor.Objects.Controllers;
using VallaDor.Core;

using SampleGame;

namespace VallaDor.Sequences
{
	public class SeqAct_CameraOffset : SequenceAction
	{
		public Vector3 CameraOffset
		{
			set { m_CameraOffset = value; }
			get { return m_CameraOffset; }
		}

		protected Vector3 m_CameraOffset = Vector3.Zero;

		public SeqAct_CameraOffset()
		{
			Caption = "Camera Offset";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
			m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

			// Only a SeqVar_Player target is used; a missing target, a non-player target or an
			// empty player target each log a warning, and Out still fires in every case.
			if (m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object targetObj = (SeqVar_Object)m_VariableLinks[0].VarObject;
				if (targetObj is SeqVar_Player)
				{
					PlayerController targetPlayer = (PlayerController)targetObj.GetObject();
					if (targetPlayer != null)
					{
						// The controller must be a SamplePlayerController, or this cast throws.
						SamplePlayerController p = (SamplePlayerController)targetPlayer;
						p.CameraOffset = m_CameraOffset;
					}
					else
					{
						Log.LogWarning("SeqAct_CameraOffset: No player controller.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_CameraOffset: Not a player.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_CameraOffset: No Player specified.");
			}
			ActivateOutput(0);
		}
	}
}
