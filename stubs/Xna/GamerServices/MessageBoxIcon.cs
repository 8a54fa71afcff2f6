// Stand-in for XNA Framework 3.1: MessageBoxIcon.
namespace Microsoft.Xna.Framework.GamerServices
{
	public enum MessageBoxIcon
	{
		None,
	}
}
