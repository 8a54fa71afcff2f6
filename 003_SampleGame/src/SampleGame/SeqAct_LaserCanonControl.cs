/*
 * Scripting sequence action that switches a laser cannon actor on or off. When the sequence fires
 * Activate, it reads the object bound to the single variable link and checks that it is a
 * LaserCanonActor. It then sets the actor's CanonEnabled flag from whichever input link carries an
 * impulse. Afterwards it passes control on through the one output link.
 */
#region Using Statements

using System;

using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Sequences;


#endregion

namespace SampleGame
{
    public class SeqAct_LaserCanonControl : SequenceAction
    {
        #region Constructors
        /// <summary>
        /// Activate relies on this link order: input 0 is Enable, input 1 is Disable, and variable
        /// link 0 holds the cannon.
        /// </summary>
        public SeqAct_LaserCanonControl() : base()
        {
            Caption = "Laser Canon Control";

            // Input links
            m_InputLinks.Add( CreateInputLink( "Enable" ) );
            m_InputLinks.Add( CreateInputLink( "Disable" ) );

            // Output links
            m_OutputLinks.Add( CreateOutputLink( "Out" ) );

            // Variable link
            m_VariableLinks.Add( CreateVariableLink( "LaserCanon", typeof( SeqVar_Object ), false ) );
        }

        #endregion

        #region Methods

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        /// Method called when activated in scripting.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            // Get canon
            LaserCanonActor obj = null;
            // A missing binding, a null object or an object of the wrong class only logs a warning
            // and leaves obj null. The cannon is then untouched, but the action still completes.
            if ( m_VariableLinks[0].VarObject != null )
            {
                SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
                VallaDor.Objects.Object o = objVar.GetObject();
                if ( o != null )
                {
                    if ( o is LaserCanonActor )
                    {
                        obj = (LaserCanonActor)o;
                    }
                    else
                    {
                        Log.LogWarning( "SeqAct_LaserCanonControl: Invalid object class." );
                    }
                }
                else
                {
                    Log.LogWarning( "SeqAct_LaserCanonControl: LaserCanon is null." );
                }
            }
            else
            {
                Log.LogWarning( "SeqAct_LaserCanonControl: No canon specified." );
            }

            if ( obj != null )
            {
                if ( m_InputLinks[0].bHasImpulse )
                {
                    // Enable canon
                    obj.CanonEnabled = true;
                }

                // This is checked after Enable, so if both inputs pulse in the same activation the
                // cannon ends up disabled.
                if ( m_InputLinks[1].bHasImpulse )
                {
                    // Disable canon
                    obj.CanonEnabled = false;
                }
            }

            // The output fires on every activation, including when no valid cannon was found, so
            // the sequence keeps running.
            ActivateOutput( 0 );
        }
        #endregion
    }
}
