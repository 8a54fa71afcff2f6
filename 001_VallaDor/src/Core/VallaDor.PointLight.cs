/*
 * Declares a point light that adds nothing to its Light base.
 */
namespace VallaDor.Core
{
    public class PointLight : Light
	{
	}
}
