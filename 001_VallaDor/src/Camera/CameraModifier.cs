using Microsoft.Xna.Framework;

namespace VallaDor.CameraModifiers
{
    /// <summary>
    /// Base camera modifier; it leaves the camera values as they are and returns true.
    /// </summary>
    public class CameraModifier
    {
        /// <summary>
        /// Update the modifier. The CamLoc, CamRot and CamFOV parameters are filled with their default
        /// value. This function returns a boolean that indicates whether or not the game should update
        /// its own ViewPointLocation/Rotation/FieldOfView variables. If false is returned, the camera
        /// manager will completely discard its current value and stop the camera rendering.
        /// </summary>
        /// <returns>False to override ViewPoint* variables and discard the value.</returns>
        public virtual bool Update(ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaSeconds)
        {
            return true;
        }
    }
}
