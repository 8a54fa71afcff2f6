// Stand-in for XNA Framework 3.1: GamerPrivileges.
namespace Microsoft.Xna.Framework.GamerServices
{
	public sealed class GamerPrivileges
	{
		internal GamerPrivileges()
		{
		}

		/// <summary>
		/// The local gamer may buy (the stand-in's marketplace sells nothing anyway).
		/// </summary>
		public bool AllowPurchaseContent { get { return true; } }
	}
}
