/*
 * A sequence action that, when its In link fires, copies its X and Y camera-range flags and ranges
 * onto the player controller bound to its Target variable. An invalid target only logs a warning,
 * and the Out link fires in every case.
 */
using System;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace VallaDor.Sequences
{
	public class SeqAct_CameraTargetRange : SequenceAction
	{
		protected bool m_bEnableXRange = false;
		protected bool m_bEnableYRange = false;

		public bool EnableXRange { get { return m_bEnableXRange; } set { m_bEnableXRange = value; } }
		public Microsoft.Xna.Framework.Vector2 CameraXRange { get { return m_CameraXRange; } set { m_CameraXRange = value; } }

		public bool EnableYRange { get { return m_bEnableYRange; } set { m_bEnableYRange = value; } }
		public Microsoft.Xna.Framework.Vector2 CameraYRange { get { return m_CameraYRange; } set { m_CameraYRange = value; } }

		protected Microsoft.Xna.Framework.Vector2 m_CameraXRange = Microsoft.Xna.Framework.Vector2.Zero;
		protected Microsoft.Xna.Framework.Vector2 m_CameraYRange = Microsoft.Xna.Framework.Vector2.Zero;


		public SeqAct_CameraTargetRange()
		{
			Caption = "Camera Target Range";

			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
			// This becomes index 0 of m_VariableLinks, which Activate reads.
			m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

			if (m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object obj = (SeqVar_Object)m_VariableLinks[0].VarObject;

				if (obj is SeqVar_Player)
				{
					VallaDor.Objects.Controllers.PlayerController controlObj = (VallaDor.Objects.Controllers.PlayerController)obj.GetObject();
					if (controlObj != null)
					{
						// This is a direct cast, so a controller that is not a
						// SamplePlayerController throws InvalidCastException here.
						SampleGame.SamplePlayerController pc = (SampleGame.SamplePlayerController)controlObj;
						pc.CameraXRangeEnabled = m_bEnableXRange;
						pc.CameraXRange = m_CameraXRange;
						pc.CameraYRangeEnabled = m_bEnableYRange;
						pc.CameraYRange = m_CameraYRange;
					}
					else
					{
						Log.LogWarning("SeqAct_CameraTargetRange: No player controller.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_CameraTargetRange: Not a player.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_CameraTargetRange: No Player specified.");
			}

			// Runs after every branch, including the warning ones, so the sequence continues even
			// when nothing was applied.
			ActivateOutput(0);
		}
	}
}
