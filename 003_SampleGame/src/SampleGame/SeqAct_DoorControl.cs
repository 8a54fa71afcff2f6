/*
 * A sequence action that drives a door. It has four inputs (Open, Close, Lock and Unlock), one
 * output and one object variable. When activated, it resolves the variable to a DoorActor and
 * calls the door method for every input that carries an impulse. If the door cannot be resolved,
 * it logs a warning and still fires the output.
 */
using System;
using VallaDor;
using VallaDor.Core;
using VallaDor.Sequences;
using Microsoft.Xna.Framework.Graphics;

namespace SampleGame
{
    public class SeqAct_DoorControl : SequenceAction
    {
        #region methods
        /// <summary>
        /// Constructor
        /// </summary>
        public SeqAct_DoorControl()
            : base()
        {
            Caption = "Door Control";
            // The order of these Adds sets the indices that Activate tests: 0 is Open, 1 is Close,
            // 2 is Lock and 3 is Unlock. Reordering them changes which door call each input
            // triggers.
            m_InputLinks.Add(CreateInputLink("Open"));
            m_InputLinks.Add(CreateInputLink("Close"));
            m_InputLinks.Add(CreateInputLink("Lock"));
            m_InputLinks.Add(CreateInputLink("Unlock"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
            // This is the only variable link, and Activate reads it as index 0 and casts it to
            // SeqVar_Object.
            m_VariableLinks.Add(CreateVariableLink("Door", typeof(SeqVar_Object), false));
        }

        /// <summary>
        /// Sequence Action activation
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            DoorActor door = null;

            // Each of the three ways resolution can fail logs its own warning and leaves door
            // null, so no door call is made.
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object varObject = (SeqVar_Object)m_VariableLinks[0].VarObject;
                Object obj = varObject.GetObject();
                if (obj != null)
                {
                    if (obj is DoorActor)
                    {
                        door = (DoorActor)obj;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_DoorControl: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_DoorControl: Door is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_DoorControl: No door specified.");
            }

            if (door != null)
            {
                // The inputs are tested independently rather than with else-if, so impulses
                // arriving together all apply in the order open, close, lock, unlock. For example,
                // Open plus Lock opens the door and then locks it.
                if (m_InputLinks[0].bHasImpulse)
                {
                    door.OpenDoor();
                }
                if (m_InputLinks[1].bHasImpulse)
                {
                    door.CloseDoor();
                }
                if (m_InputLinks[2].bHasImpulse)
                {
                    door.LockDoor(true);
                }
                if (m_InputLinks[3].bHasImpulse)
                {
                    door.LockDoor(false);
                }
            }
            
            // The output fires on every activation, including when no door was found.
            ActivateOutput(0);
        }

        #endregion methods
    }
}
