/*
 * Sequence action that, when activated, passes the stored EmissiveColor to the
 * StaticMeshEmissiveToggeableActor linked through its "Target" variable. An empty link, a null
 * object or an object of another class only logs a warning. The single "Out" output fires in every
 * case.
 */
#region Using Directives

using System;
using Microsoft.Xna.Framework.Graphics;

using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;

#endregion Using Directives

namespace VallaDor.Sequences
{
    public class SeqAct_SMEmissiveToggeableControl : SequenceAction
    {
        #region Variables

        // Color to set
        protected Color m_EmissiveColor = Color.White;

        #endregion Variables

        #region Accessors

        /// <summary>
        /// The color is sent unchanged on each activation, so changing it affects only later
        /// activations. The default is white.
        /// </summary>
        public Color EmissiveColor
        {
            get { return m_EmissiveColor; }
            set { m_EmissiveColor = value; }
        }

        #endregion Accessors

        /// <summary>
        /// Constructor
        /// </summary>
        public SeqAct_SMEmissiveToggeableControl()
        {
            // Name
            Caption = "StaticMesh Emissive Toggeable Control";

            // Init inputs
            m_InputLinks.Add(CreateInputLink("In"));

            // Init outputs
            m_OutputLinks.Add(CreateOutputLink("Out"));

            // Init variables
            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
        }

        /// <summary>
        /// Activate event.
        /// Performs the control
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            StaticMeshEmissiveToggeableActor targetActor = null;
            if (m_VariableLinks[0].VarObject != null)
            {
                // The cast relies on the "Target" link having been declared with the SeqVar_Object
                // type in the constructor.
                SeqVar_Object var = (SeqVar_Object)(m_VariableLinks[0].VarObject);
                Objects.Object target = var.GetObject();
                if (target != null)
                {
                    if (target is StaticMeshEmissiveToggeableActor)
                    {
                        targetActor = (StaticMeshEmissiveToggeableActor)target;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_SMEmissiveToggeableControl: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_SMEmissiveToggeableControl: Target is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_SMEmissiveToggeableControl: No StaticMeshEmissiveToggeableActor specified.");
            }


            // SetEmissiveColor is this action's only effect on the actor. It is skipped whenever
            // the target could not be resolved above.
            if (targetActor != null)
            {
                targetActor.SetEmissiveColor(m_EmissiveColor);
            }

            // This will trigger our only output
            ActivateOutput(0);
        }
    }
}
