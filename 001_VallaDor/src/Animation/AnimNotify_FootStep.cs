/*
 * When fired, it tells the owning Pawn about a footstep, but only if the pawn is on screen for the
 * first local player. It projects a point half the collision cylinder's height above the pawn's
 * location and requires the result to lie within the view's width and height.
 */
using VallaDor.Objects.Components;
using VallaDor.Objects;

namespace VallaDor.Animation
{
    public class AnimNotify_FootStep : VallaDor.Animation.AnimNotify
    {
        protected int m_FootId;

        public int FootId { get { return m_FootId; } set { m_FootId = value; } }

        public AnimNotify_FootStep()
        {

        }

        public override void OnNotify(Objects.Components.SkeletalMeshComponent ownerComp)
        {
            // Owners that aren't Pawns are ignored, and so is a player 0 with no entry in
            // LocalPlayers.
            if (ownerComp.Owner is Pawn)
            {
                Pawn owner = (Pawn)ownerComp.Owner;
                LocalPlayer firstPlayer;
                if (owner.Level.World.LocalPlayers.TryGetValue(owner.Level.World.GetPlayer(0), out firstPlayer))
                {
                    Microsoft.Xna.Framework.Vector3 posOnScreen = firstPlayer.View.ProjectWorldLocation(owner.Location + owner.CylinderCollisionComponent.CylinderHeight * 0.5f * Microsoft.Xna.Framework.Vector3.Up);
                    if (posOnScreen.X >= 0 && posOnScreen.X < firstPlayer.View.Width && posOnScreen.Y >= 0 && posOnScreen.Y < firstPlayer.View.Height)
                    {
                        // FootId is passed through unchanged; the Pawn decides what it means.
                        owner.OnFootstepNotification(m_FootId);
                    }
                }
            }
        }
    }
}
