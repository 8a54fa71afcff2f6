/*
 * Tunes a robot pawn by overwriting BaseRobotPawn's movement fields after the base defaults are
 * set: walk speed 250, ground and air speed both capped at 350, jump impulse 825, plus its own
 * jump sound.
 */
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.UI;
using VallaDor.Objects.Components;
using VallaDor.Materials;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Game;

namespace SampleGame
{
	public class R4RobotPawn : BaseRobotPawn
	{
		public R4RobotPawn() :
			base()
		{
		}

		public R4RobotPawn(int id) :
			base(id)
		{
		}

		public override void InitDefaultValues()
		{
		    base.InitDefaultValues();

			m_fRobotWalkSpeed = 250;
			m_fRobotTurnSpeed = 6.5f;
			m_fGroundDampingFactor = 2.5f;
			m_fMaxGroundSpeed = 350;
			m_fMaxAirSpeed = m_fMaxGroundSpeed;
			m_fAccelRate = 2000;
			m_fJumpImpulse = 825;
			m_JumpSound = "Salto02";
		}
	}
}
