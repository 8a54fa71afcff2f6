/*
 * Places the audio listener each update from the first player controller. With a pawn, the
 * listener sits 128 units behind the pawn along the camera direction, uses the camera axes and
 * moves with the pawn's velocity. Without a pawn it uses the controller's own transform and
 * velocity.
 */
namespace SampleGame
{
    using VallaDor.Audio;
    using VallaDor.Math;
    using VallaDor.Objects;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Class SampleGameAudioManager.
    /// It takes care of updating the listener from SamplePlayerController actor.
    /// </summary>
    public class SampleGameAudioManager : AudioManager
    {
        #region Update

        /// <summary>
        /// Updates the audio listener using the new world state.
        /// </summary>
        /// <param name="world">Current world object.</param>
        public override void UpdateListener(World world)
        {
            // With no player controllers the listener keeps its previous values.
            if (world.PlayerControllers.Count > 0)
            {
                // The cast throws if the first controller is not a SamplePlayerController.
                SamplePlayerController player = (SamplePlayerController)world.PlayerControllers[0];
                if (player.Pawn != null)
                {
                    Vector3 cameraDir = Vector3.Zero;
                    Vector3 cameraRight = Vector3.Zero;
                    Vector3 cameraUp = Vector3.Zero;
                    QuatUtils.GetAxes(player.CameraRotation, out cameraDir, out cameraRight, out cameraUp);

                    // The listener is pulled back 128 units opposite the camera direction, so
                    // sounds are heard from behind the pawn along the view.
                    m_AudioListener.Position = player.Pawn.Location - (cameraDir * 128.0f);
                    m_AudioListener.Forward = cameraDir;
                    m_AudioListener.Up = cameraUp;
                    m_AudioListener.Velocity = player.Pawn.LinearVelocity;
                }
                else
                {
                    // Without a pawn, the controller's own transform and velocity drive the
                    // listener.
                    Matrix transform = player.WorldMatrix;
                    m_AudioListener.Position = transform.Translation;
                    m_AudioListener.Forward = transform.Forward;
                    m_AudioListener.Up = transform.Up;
                    m_AudioListener.Velocity = player.LinearVelocity;
                }
            }
        }

        #endregion
    }
}
