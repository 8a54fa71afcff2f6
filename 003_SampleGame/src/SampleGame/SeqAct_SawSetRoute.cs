/*
 * A sequence action that reads a SawActor from its first object link and a PathNode from its
 * second, and passes the node to the saw's SetRoute only when both resolve. Each lookup logs its
 * own warning for a missing link, a null object or the wrong class. Any failure skips the route
 * change, but the output still fires.
 */
namespace SampleGame
{
    using System;
    using VallaDor;
    using VallaDor.Core;
    using VallaDor.Objects;
    using VallaDor.Sequences;

    /// <summary>
    /// SeqAct_SawSetRoute class.
    /// Sets a route to the passed saw.
    /// </summary>
    public class SeqAct_SawSetRoute : SequenceAction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SeqAct_SawSetRoute()
        {
            this.Caption = "Saw Set Route";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));

            // Link order matters, since Activate reads index 0 as the saw and index 1 as the path
            // node.
            m_VariableLinks.Add(CreateVariableLink("Saw", typeof(SeqVar_Object), false));
            m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
        }

        /// <summary>
        /// Action activation.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            SawActor sawActor = null;
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object varObject = (SeqVar_Object)m_VariableLinks[0].VarObject;
                VallaDor.Objects.Object oObject = varObject.GetObject();
                if (oObject != null)
                {
                    // The type is tested before the cast, so a wrong object logs a warning instead
                    // of throwing.
                    if (oObject is SawActor)
                    {
                        sawActor = (SawActor)oObject;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_SawSetRoute: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_SawSetRoute: Saw is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_SawSetRoute: No saw specified.");
            }

            // The node is resolved independently of the saw, so warnings for both can appear in
            // one activation.
            PathNode pathNode = null;
            if (m_VariableLinks[1].VarObject != null)
            {
                SeqVar_Object varObject = (SeqVar_Object)m_VariableLinks[1].VarObject;
                VallaDor.Objects.Object oObject = varObject.GetObject();
                if (oObject != null)
                {
                    if (oObject is PathNode)
                    {
                        pathNode = (PathNode)oObject;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_SawSetRoute: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_SawSetRoute: PathNode is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_SawSetRoute: No PathNode specified.");
            }

            // The route is set only when both lookups succeeded, and otherwise the saw is left
            // unchanged.
            if (sawActor != null && pathNode != null)
            {
                sawActor.SetRoute(pathNode);
            }

            // The output fires even when the route was not set, so the sequence keeps running.
            this.ActivateOutput(0);
        }
    }
}
