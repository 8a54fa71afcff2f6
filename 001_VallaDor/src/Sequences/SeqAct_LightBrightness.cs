/*
 * Sequence action that sets the brightness of the point or directional light actor linked through
 * its "Light" variable to the stored LightBrightness value. Activation resolves the linked object
 * and logs a warning, without changing anything, when the link is empty, the object is null, or
 * the object is not an actor or not one of the two light actor types. The single "Out" output
 * fires in every case, so the sequence continues whether or not a light was changed.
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
    public class SeqAct_LightBrightness : SequenceAction
    {
        #region Variables

        /// <summary>
        /// This value is written to the light's Brightness on each activation, exactly as stored,
        /// with no clamping. The default is 1.
        /// </summary>
        protected float m_fLightBrightness = 1f;

        #endregion Variables

        #region Accessors

        /// <summary>
        /// Get/Set the light brightness
        /// </summary>
        public float LightBrightness
        {
            get { return m_fLightBrightness; }
            set { m_fLightBrightness = value; }
        }

        #endregion Accessors

        /// <summary>
        /// Constructor
        /// </summary>
        public SeqAct_LightBrightness()
        {
            // Name
            Caption = "Light Brightness";

            // Init inputs
            m_InputLinks.Add(CreateInputLink("In"));

            // Init outputs
            m_OutputLinks.Add(CreateOutputLink("Out"));

            // Init variables
            m_VariableLinks.Add(CreateVariableLink("Light", typeof(SeqVar_Object), false));
        }

        /// <summary>
        /// Activate event.
        /// Performs the control
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            Actor targetActor = null;
            // Variable link 0 is the "Light" link created in the constructor. Each failure path
            // only logs a warning and leaves targetActor null, so the brightness step below is
            // skipped.
            if (m_VariableLinks[0].VarObject != null)
            {
                // The cast relies on the link having been declared with the SeqVar_Object type in
                // the constructor.
                SeqVar_Object var = (SeqVar_Object)(m_VariableLinks[0].VarObject);
                Objects.Object target = var.GetObject();
                if (target != null)
                {
                    if (target is Actor)
                    {
                        targetActor = (Actor)target;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_LightBrightness: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_LightBrightness: Light is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_LightBrightness: No light specified.");
            }

            if (targetActor != null)
            {
                // Only PointLightActor and DirectionalLightActor are handled. Each is cast
                // separately to reach its Light, and any other actor type logs its type name
                // instead.
                if (targetActor is PointLightActor)
                {
                    PointLightActor targetPoint = (PointLightActor)targetActor;
                    targetPoint.Light.Brightness = m_fLightBrightness;
                }
                else if (targetActor is DirectionalLightActor)
                {
                    DirectionalLightActor targetDirectional = (DirectionalLightActor)targetActor;
                    targetDirectional.Light.Brightness = m_fLightBrightness;
                }
                else
                {
                    Log.LogWarning("SeqAct_LightBrightness: Invalid actor class: " + targetActor.GetType().Name);
                }
            }

            // This will trigger our only output
            ActivateOutput(0);
        }
    }
}
