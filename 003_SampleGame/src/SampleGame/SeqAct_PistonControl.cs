/*
 * Switches a PistonActor on or off from the Enable and Disable inputs. Activate resolves the
 * object bound to the Piston variable link. If the link is unset, the object is null or it is not
 * a PistonActor, it logs a warning and changes nothing. Otherwise it applies whichever input
 * carries an impulse, and it fires Out in every case.
 */
using System;
using VallaDor.Objects;
using VallaDor.Core;
using Microsoft.Xna.Framework;
using VallaDor.Sequences;

namespace SampleGame
{
	public class SeqAct_PistonControl : SequenceAction
	{
		public SeqAct_PistonControl()
			: base()
		{
			Caption = "Piston Control";
			m_InputLinks.Add(CreateInputLink("Enable"));
			m_InputLinks.Add(CreateInputLink("Disable"));
			m_OutputLinks.Add(CreateOutputLink("Out"));

			m_VariableLinks.Add(CreateVariableLink("Piston", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

			PistonActor pistonActor = null;
			if (m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
				VallaDor.Objects.Object o = objVar.GetObject();

				if (o != null)
				{
					if (o is PistonActor)
					{
						pistonActor = (PistonActor)o;
					}
					else
					{
						Log.LogWarning("SeqAct_PistonControl: Invalid object class.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_PistonControl: Piston is null.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_PistonControl: No piston specified.");
			}
			if (pistonActor != null)
			{
				if (m_InputLinks[0].bHasImpulse)
				{
					pistonActor.PistonEnabled = true;
				}
				// Disable is checked after Enable, so if both inputs carry an impulse in one
				// activation the piston ends disabled.
				if (m_InputLinks[1].bHasImpulse)
				{
					pistonActor.PistonEnabled = false;
				}
			}
			ActivateOutput(0);
		}
	}
}
