/*
 * Level-sequence action that enables an asteroid field, disables it or makes it emit, acting on
 * the AsteroidFieldActor held by its one object variable link. Activate resolves that actor and
 * logs a warning if the link is empty, holds null or holds another class; an unresolved field is
 * left untouched. Each input is tested separately, in the order Enable, Disable, Emit, so Enable
 * and Disable together leave the field disabled. The output fires on every activation, including
 * failed lookups.
 */
using VallaDor.Sequences;

namespace SampleGame
{
    public class SeqAct_AsteroidFieldControl : VallaDor.Sequences.SequenceAction
    {
        public SeqAct_AsteroidFieldControl()
        {
            Caption = "Asteroid Field Control";

            m_InputLinks.Add(CreateInputLink("Enable"));
            m_InputLinks.Add(CreateInputLink("Disable"));
            m_InputLinks.Add(CreateInputLink("Emit"));

            m_OutputLinks.Add(CreateOutputLink("Out"));

            // The only variable link, read as m_VariableLinks[0] in Activate.
            m_VariableLinks.Add(CreateVariableLink("AsteroidField", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();

            // Retrieve AsteroidFieldActor object
            AsteroidFieldActor AsteroidField = null;
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object SeqObj = (m_VariableLinks[0].VarObject) as SeqVar_Object;
                VallaDor.Objects.Object Object = SeqObj.GetObject();
                if (Object != null)
                {
                    if (Object is AsteroidFieldActor)
                    {
                        AsteroidField = (AsteroidFieldActor)Object;
                    }
                    else
                    {
                        VallaDor.Core.Log.LogWarning("SeqAct_AsteroidFieldControl: Invalid object class.");
                    }
                }
                else
                {
                    VallaDor.Core.Log.LogWarning("SeqAct_AsteroidFieldControl: AsteroidField is null.");
                }
            }
            else
            {
                VallaDor.Core.Log.LogWarning("SeqAct_AsteroidFieldControl: No asteroid field specified.");
            }

            // Control asteroid field
            if (AsteroidField != null)
            {
                // The impulses are not exclusive: Enable plus Emit in the same activation enables
                // the field and then emits.
                if (m_InputLinks[0].bHasImpulse)
                {
                    AsteroidField.AsteroisFieldEnabled = true;
                }
                if (m_InputLinks[1].bHasImpulse)
                {
                    AsteroidField.AsteroisFieldEnabled = false;
                }
                if (m_InputLinks[2].bHasImpulse)
                {
                    AsteroidField.EmitAsteroid();
                }
            }

            // Activate ouput
            ActivateOutput(0);
        }
    }
}
