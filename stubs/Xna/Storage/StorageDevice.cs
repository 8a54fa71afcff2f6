// Stand-in for XNA Framework 3.1: StorageDevice, on real files (see StorageContainer.StorageRoot).
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	/// <summary>
	/// A save device, as handed out by Guide.EndShowStorageDeviceSelector: connected until a test
	/// says otherwise.
	/// </summary>
	public sealed class StorageDevice
	{
		private bool m_bIsConnected = true;

		internal StorageDevice()
		{
		}

		public bool IsConnected { get { return m_bIsConnected; } }

		/// <summary>
		/// Opens the title's container: the folder StorageRoot/titleName, made if missing.
		/// </summary>
		public StorageContainer OpenContainer(string titleName)
		{
			string path = Path.Combine(StorageContainer.StorageRoot, titleName);
			Directory.CreateDirectory(path);
			return new StorageContainer(path);
		}

		/// <summary>
		/// Test-only: unplugs (false) or plugs back (true) this device.
		/// </summary>
		public void SetConnectedForTest(bool isConnected)
		{
			m_bIsConnected = isConnected;
		}
	}
}
