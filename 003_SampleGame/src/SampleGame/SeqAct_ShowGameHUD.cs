/*
 * Provides a sequence action with Show and Hide inputs that opens or closes the game HUD on player
 * 0's view, clearing HUD effects on both paths, and then always fires its single output.
 */
using VallaDor.Core;
using VallaDor.Sequences;
using VallaDor.Game;
using VallaDor;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using Microsoft.Xna.Framework;
namespace SampleGame
{
    public class SeqAct_ShowGameHUD : SequenceAction
    {
        public SeqAct_ShowGameHUD() 
        {
            Caption = "Show Game HUD";

            // Input order matters: Activate reads index 0 as Show and index 1 as Hide.
            m_InputLinks.Add(CreateInputLink("Show"));
            m_InputLinks.Add(CreateInputLink("Hide"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }

        public override void Activate()
        {
            base.Activate();

            LocalPlayer player;

            SampleGameInfo mechanoidsGameInfo = (SampleGameInfo)Engine.Instance.GameInfo;

            // If the lookup fails, player has no view and the HUD is neither shown nor hidden.
            m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player);
            if (player.View == null)
            {
                ActivateOutput(0);
                return;
            }



            // Both inputs are checked, so if both have an impulse in the same activation the HUD
            // is opened and then closed again.
            if (m_InputLinks[0].bHasImpulse)
            {
                mechanoidsGameInfo.GameHUD.ClearEffects();
                player.View.OpenUIScene(mechanoidsGameInfo.GameHUD);
            }

            if (m_InputLinks[1].bHasImpulse)
            {
                player.View.CloseUIScene(mechanoidsGameInfo.GameHUD);
                mechanoidsGameInfo.GameHUD.ClearEffects();
            }

            ActivateOutput(0);
        }
    }
}
