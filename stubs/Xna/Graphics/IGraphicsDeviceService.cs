// Stand-in for XNA Framework 3.1: IGraphicsDeviceService.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// The service (registered by GraphicsDeviceManager) through which content readers find the
	/// device.
	/// </summary>
	public interface IGraphicsDeviceService
	{
		GraphicsDevice GraphicsDevice { get; }

		event EventHandler DeviceCreated;
		event EventHandler DeviceDisposing;
		event EventHandler DeviceReset;
		event EventHandler DeviceResetting;
	}
}
