/*
 * Gives a robot a path node to follow through its AI controller. Activate resolves the Robot and
 * PathNode variable links in the same way: each yields null with a warning when the link is unset,
 * the object is null or it has the wrong class. The route is set only when both resolve and the
 * robot's controller is a BaseRobotAIController, whose SetPath takes the node. Out fires whether
 * or not the route was set.
 */
using System;
using VallaDor.Objects;
using VallaDor.Core;
using Microsoft.Xna.Framework;
using VallaDor.Sequences;
using SampleGame;

namespace SampleGame
{
	public class SeqAct_RobotSetRoute : SequenceAction
	{
		public SeqAct_RobotSetRoute()
			: base()
		{
			Caption = "Set Route";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
			m_VariableLinks.Add(CreateVariableLink("Robot", typeof(SeqVar_Object), false));
			m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
		}

		public override void Activate()
		{
			base.Activate();

			// Variable link 0 is Robot and 1 is PathNode, in the order the constructor added them.
			BaseRobotPawn robotPawn = null;
			if (m_VariableLinks[0].VarObject != null)
			{
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
				VallaDor.Objects.Object o = objVar.GetObject();

				if (o != null)
				{
					if (o is BaseRobotPawn)
					{
						robotPawn = (BaseRobotPawn)o;
					}
					else
					{
						Log.LogWarning("SeqAct_RobotSetRoute: Invalid object class.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_RobotSetRoute: Robot is null.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_RobotSetRoute: No Robot specified.");
			}
			PathNode pathNode = null;
			if (m_VariableLinks[1].VarObject != null)
			{
				SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[1].VarObject;
				VallaDor.Objects.Object o = objVar.GetObject();

				if (o != null)
				{
					if (o is PathNode)
					{
						pathNode = (PathNode)o;
					}
					else
					{
						Log.LogWarning("SeqAct_RobotSetRoute: Invalid object class.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_RobotSetRoute: PathNode is null.");
				}
			}
			else
			{
				Log.LogWarning("SeqAct_RobotSetRoute: No PathNode specified.");
			}

			// A missing controller, or one of another class, only logs a warning; no route is set.
			if (robotPawn != null && pathNode != null)
			{
				if (robotPawn.Controller != null)
				{
					if (robotPawn.Controller is BaseRobotAIController)
					{
						BaseRobotAIController robotController = (BaseRobotAIController)robotPawn.Controller;
						robotController.SetPath(pathNode);
					}
					else
					{
						Log.LogWarning("SeqAct_RobotSetRoute: Robot controller is not of class BaseRobotAIController.");
					}
				}
				else
				{
					Log.LogWarning("SeqAct_RobotSetRoute: Robot has no controller.");
				}
			}

			ActivateOutput(0);
		}
	}
}
