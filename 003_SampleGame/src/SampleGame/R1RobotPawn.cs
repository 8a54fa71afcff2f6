/*
 * Declares a robot pawn that adds nothing to BaseRobotPawn: both constructors and
 * InitDefaultValues only pass through to the base class.
 */
using VallaDor.Objects;
using VallaDor.UI;
using VallaDor.Core;
using VallaDor.Objects.Components;
using VallaDor.Materials;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Game;

namespace SampleGame
{
	public class R1RobotPawn : BaseRobotPawn
	{
		public R1RobotPawn() :
			base()
		{
		}

		public R1RobotPawn(int id) :
			base(id)
		{
		}

		public override void InitDefaultValues()
		{
		    base.InitDefaultValues();
		}
	}
}
