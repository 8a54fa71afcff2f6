/*
 * Drives a VagonPawn from four inputs: Go, Stop, and switching back shooting on or off. Activate
 * resolves the pawn from the Vagon variable link and logs a warning, doing nothing more, when that
 * fails. It then applies each input that carries an impulse and always fires Out.
 */
using System;
using VallaDor.Objects;
using VallaDor.Core;
using VallaDor.Sequences;

namespace SampleGame
{
	public class SeqAct_VagonControl : SequenceAction
	{
		public SeqAct_VagonControl()
			: base()
		{
			Caption = "Vagon Control";
			m_InputLinks.Add(CreateInputLink("Go"));
			m_InputLinks.Add(CreateInputLink("Stop"));
			m_InputLinks.Add(CreateInputLink("Enable Back Shoot"));
			m_InputLinks.Add(CreateInputLink("Disable Back Shoot"));
			m_OutputLinks.Add(CreateOutputLink("Out"));

			m_VariableLinks.Add(CreateVariableLink("Vagon", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();
			
			VagonPawn vagonPawn = null;
			if (m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
				VallaDor.Objects.Object o = objVar.GetObject();

				if (o != null)
				{
					if (o is VagonPawn)
					{
						vagonPawn = (VagonPawn)o;
					}
					else
					{
						Log.LogWarning("SeqAct_VagonControl: Invalid object class.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_VagonControl: Vagon is null.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_VagonControl: No vagon specified.");
			}

			// The four checks are independent and run in input order, so if Go and Stop arrive
			// together, Go is called and then Stop.
			if (vagonPawn != null)
			{
				if (m_InputLinks[0].bHasImpulse)
				{
					vagonPawn.Go();
				}

				if (m_InputLinks[1].bHasImpulse)
				{
					vagonPawn.Stop();
				}

				if (m_InputLinks[2].bHasImpulse)
				{
					vagonPawn.EnableBackShoot = true;
				}

				if (m_InputLinks[3].bHasImpulse)
				{
					vagonPawn.EnableBackShoot = false;
				}
			}

			ActivateOutput(0);
		}
	}
}
