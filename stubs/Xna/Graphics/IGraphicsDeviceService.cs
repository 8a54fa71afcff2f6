// Stand-in for XNA Framework 3.1: IGraphicsDeviceService.
namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// The service (registered by GraphicsDeviceManager) through which content readers find the
	/// device.
	/// </summary>
	public interface IGraphicsDeviceService
	{
		GraphicsDevice GraphicsDevice { get; }
	}
}
