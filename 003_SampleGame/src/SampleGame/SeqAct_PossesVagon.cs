/*
 * Sequence action that hands control of player 0 to the vagon given on its "Vagon" object
 * variable. Activate checks the variable link in three steps and logs a distinct warning when the
 * link has no variable, the variable holds null, or the object is not a VagonPawn. PossesVagon
 * runs only when both a valid pawn and a player are found. The output always fires, so the
 * sequence continues even when nothing was possessed.
 */
using System;
using Microsoft.Xna.Framework;

using VallaDor.Core;
using VallaDor.Sequences;
using VallaDor.Objects;
using SampleGame;

namespace SampleGame
{
    public class SeqAct_PossesVagon : SequenceAction
    {
        public SeqAct_PossesVagon()
        {
            Caption = "Player Possess Vagon";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));

            // Variable link 0 is the one Activate reads; it must hold a SeqVar_Object for the cast
            // there to succeed.
            m_VariableLinks.Add(CreateVariableLink("Vagon", typeof(SeqVar_Object), false));
        }

        public override void Activate()
        {
            base.Activate();

            VagonPawn pawn = null;
            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object varVagon = (SeqVar_Object)m_VariableLinks[0].VarObject;
                VallaDor.Objects.Object obj = varVagon.GetObject();
                if (obj != null)
                {
                    if (obj is VagonPawn)
                    {
                        pawn = (VagonPawn)obj;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_PossesVagon: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_PossesVagon: Vagon is null.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_PossesVagon: No Vagon specified.");
            }

            if (pawn != null)
            {
                // A null player is logged; a non-null controller of another type makes this cast
                // throw.
                SamplePlayerController player = (SamplePlayerController)m_LevelSequence.Level.World.GetPlayer(0);
                if (player != null)
                {
                    player.PossesVagon(pawn);
                }
                else
                {
                    Log.LogWarning("SeqAct_PossesVagon: No player found.");
                }
            }

            ActivateOutput(0);
        }
    }
}
