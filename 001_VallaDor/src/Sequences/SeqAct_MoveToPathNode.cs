/*
 * When activated, sends a Mover toward a path node's location. The path node comes from the second
 * variable link and the Mover from the first. A warning is logged for each missing, null or
 * wrong-typed value. The output link fires whether or not a move was issued.
 */
using System;
using VallaDor.Core;

namespace VallaDor.Sequences
{
	public class SeqAct_MoveToPathNode : SequenceAction
	{	
		public SeqAct_MoveToPathNode()
		{
            Caption = "Move To PathNode";

            // The order in which links are added fixes the indices Activate reads: variable 0 is
            // Target and variable 1 is PathNode.
            m_InputLinks.Add(CreateInputLink("In"));

            m_OutputLinks.Add(CreateOutputLink("Out"));

			m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
			m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

            Objects.PathNode node = null;
			if(m_VariableLinks[1].VarObject != null)
			{	
				SeqVar_Object pathNodeVar = (SeqVar_Object)m_VariableLinks[1].VarObject;

				Objects.Object pathNodeObj = pathNodeVar.GetObject();
				if(pathNodeObj != null)
				{
                    if (pathNodeObj is Objects.PathNode)
					{
                        node = (Objects.PathNode)pathNodeObj;
					}
					else
					{
                        Log.LogWarning("SeqAct_MoveToPathNode: Invalid object class.");
					}
				}
				else
				{
                    Log.LogWarning("SeqAct_MoveToPathNode: PathNode is null.");
				}
			}
			else
			{	
                Log.LogWarning("SeqAct_MoveToPathNode: No PathNode specified.");
			}

            // The target is examined only once a valid path node was found, so a bad node yields
            // one warning and no target check.
            if (node != null)
            {
                if (m_VariableLinks[0].VarObject != null)
                {
                    SeqVar_Object var = (SeqVar_Object)m_VariableLinks[0].VarObject;

                    Objects.Object obj = var.GetObject();
                    if (obj != null)
                    {
                        if (obj is Objects.Mover)
                        {
                            Objects.Mover mover = (Objects.Mover)obj;

                            // The goal is the node's location as read at activation.
                            mover.MoveToGoal(node.Location);
                        }
                        else
                        {
                            Log.LogWarning("SeqAct_MoveToPathNode: Unexpected object class.");
                        }
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_MoveToPathNode: The object is null.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_MoveToPathNode: No object specified.");
                }
            }

			// Output 0 fires on every path, including the failures above, so the sequence
			// continues even when nothing moved.
			ActivateOutput(0);
		}
	}
}
