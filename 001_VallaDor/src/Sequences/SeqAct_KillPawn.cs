/*
 * Kills the pawn named by the single "Target" variable link when the action fires. Activate
 * resolves that link to a pawn; a missing link, a null object or a non-pawn object only logs a
 * warning. The "Out" output fires in every case, so the sequence carries on whether or not a pawn
 * died.
 */
using System;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace VallaDor.Sequences
{
	/// <summary>
	/// This action kills a pawn
	/// </summary>
	public class SeqAct_KillPawn : SequenceAction
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SeqAct_KillPawn()
		{
			this.Caption = "Kill pawn";

			this.m_InputLinks.Add(this.CreateInputLink("In"));
			this.m_OutputLinks.Add(this.CreateOutputLink("Out"));

			this.m_VariableLinks.Add(this.CreateVariableLink("Target", typeof(SeqVar_Object), false));
		}

		/// <summary>
		/// Called when this action is activated
		/// </summary>
		public override void Activate()
		{
			base.Activate();

			Pawn PawnObj = null;
			if (this.m_VariableLinks[0].VarObject != null)
			{
                Objects.Object Obj = null;

				SeqVar_Object SeqVarObj = (SeqVar_Object)this.m_VariableLinks[0].VarObject;
				// A player variable holds a controller rather than a pawn, so its object is cast
				// to a controller and that controller's pawn is used; any other object variable is
				// used directly.
				if (SeqVarObj is SeqVar_Player)
				{
					PlayerController PC = (PlayerController)SeqVarObj.GetObject();
					if (PC != null)
						Obj = PC.Pawn;
				}
				else
					Obj = SeqVarObj.GetObject();
	
				if (Obj != null)
				{
					if (Obj is Pawn)
					{
						PawnObj = (Pawn)Obj;
					}
					else
					{
                        Log.LogWarning("SeqAct_KillPawn: Invalid object class.");
					}
				}
				else
				{
                    Log.LogWarning("SeqAct_KillPawn: Pawn is null.");
				}
			}
			else
			{
                Log.LogWarning("SeqAct_KillPawn: No Pawn specified.");
			}

			if (PawnObj != null)
			{
				PawnObj.Die();
			}

            ActivateOutput(0);
		}
	}
}
