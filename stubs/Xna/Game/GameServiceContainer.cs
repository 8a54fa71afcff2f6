// Stand-in for XNA Framework 3.1: GameServiceContainer.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// The game's services by type (the graphics device service, for one).
	/// </summary>
	public class GameServiceContainer : IServiceProvider
	{
		private Dictionary<Type, object> m_Services = new Dictionary<Type, object>();

		public void AddService(Type type, object provider)
		{
			// As XNA: a type can be registered once.
			m_Services.Add(type, provider);
		}

		public object GetService(Type type)
		{
			object provider;
			m_Services.TryGetValue(type, out provider);
			return provider;
		}
	}
}
