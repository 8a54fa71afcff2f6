/*
 * Configures a robot pawn variant that keeps BaseRobotPawn's defaults but sets gravity
 * acceleration to -800, turns off air damping and marks the pawn as able to fly.
 */
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace SampleGame
{
    public class R3RobotPawn : BaseRobotPawn
    {
        public R3RobotPawn()
        {
        }

        public R3RobotPawn(int id) : base(id)
        {
        }

        /// <summary>
        /// Init the default values of the Actor
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            m_fGravityAccel = -800.0f;
            m_fAirDampingFactor = 0.000f;
            m_bFlyCapable = true;
        }
    }
}
