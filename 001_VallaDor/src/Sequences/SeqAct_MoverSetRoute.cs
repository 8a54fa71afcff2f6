/*
 * Sends a mover along a chain of path nodes when the action fires. Activate resolves the "Mover"
 * link (index 0) and the "PathNode" link (index 1) separately. For each, it logs a warning if the
 * link is missing, the object is null or the class is wrong. SetRoute is called only when both
 * resolve, and "Out" fires either way.
 */
using System;
using VallaDor.Objects;
using VallaDor.Core;

namespace VallaDor.Sequences
{
	/// <summary>
	/// Action that instructs a mover to move over a path
	/// </summary>
	public class SeqAct_MoverSetRoute : SequenceAction
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SeqAct_MoverSetRoute() 
		{
			this.Caption = "Mover Set Route";

			this.m_InputLinks.Add(this.CreateInputLink("In"));
			this.m_OutputLinks.Add(this.CreateOutputLink("Out"));

			this.m_VariableLinks.Add(this.CreateVariableLink("Mover", typeof(SeqVar_Object), false));
			this.m_VariableLinks.Add(this.CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
		}

		/// <summary>
		/// Called when this action is activated
		/// </summary>
		public override void Activate()
		{
			base.Activate();

			Mover MoverObj = null;
			if (this.m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object SeqVarObj = (SeqVar_Object)this.m_VariableLinks[0].VarObject;
                Objects.Object Obj = SeqVarObj.GetObject();
				if (Obj != null)
				{
					if (Obj is Mover)
					{
                        MoverObj = (Mover)Obj;
					}
					else
					{
						Log.LogWarning("SeqAct_MoverSetRoute: Invalid object class.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_MoverSetRoute: Mover is null.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_MoverSetRoute: No Mover specified.");
			}

			// The node link is checked even when the mover failed to resolve, so one activation
			// can log a warning for each bad link.
			PathNode PathObj = null;
			if (this.m_VariableLinks[1].VarObject != null)
			{
				SeqVar_Object SeqVarObj = (SeqVar_Object)this.m_VariableLinks[1].VarObject;
                Objects.Object Obj = SeqVarObj.GetObject();
				if (Obj != null)
				{
					if (Obj is PathNode)
					{
                        PathObj = (PathNode)Obj;
					}
					else
					{
						Log.LogWarning("SeqAct_MoverSetRoute: Invalid object class.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_MoverSetRoute: PathNode is null.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_MoverSetRoute: No PathNode specified.");
			}

			// If either side failed, the mover is left in its current state.
			if (MoverObj != null && PathObj != null)
			{
                // The mover then heads for this node at its speed and moves on to GetNextNode once
                // within 32 units. It goes idle when GetNextNode returns null.
                MoverObj.SetRoute(PathObj);
			}

            ActivateOutput(0);
		}
	}
}
