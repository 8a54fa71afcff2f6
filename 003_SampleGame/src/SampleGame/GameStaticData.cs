using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using VallaDor;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Game;

namespace SampleGame
{
    /// <summary>
    /// Static holder for the chosen save device, the player name and the storage sync event.
    /// </summary>
    public class GameStaticData
    {
        public static void ClearXnaUserDevice()
        {
            xnaUserDevice = null;
        }

        public static StorageDevice XnaUserDevice
        {
            get
            {
                // This disconnected case returns null without showing the selector; the next
                // access prompts again.
                if (xnaUserDevice != null && !xnaUserDevice.IsConnected)
                {
                    // We have a valid storage device, but during previous
                    // access to it, it has become disconnected.  Null it
                    // out so that we reacquire a reference to the current
                    // storage device.
                    xnaUserDevice = null;

                    return xnaUserDevice;
                }

                // Do we already have a reference?
                if (xnaUserDevice == null)
                {
                    // The selector cannot open while another Guide screen is up, so null is
                    // returned for the caller to retry.
                    if (Guide.IsVisible)
                        return null;
                    IAsyncResult ar = Guide.BeginShowStorageDeviceSelector(Engine.Instance.GameInfo.ControllingPlayer,
                        null, null);

                    //. Show empty screen
                    while (!ar.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(10);
						Engine.Instance.Device.Clear(Color.Black);
						Engine.Instance.Device.Present();

                    }

                    xnaUserDevice = Guide.EndShowStorageDeviceSelector(ar);

                    if (!Guide.IsVisible)
                    {
                        // Pumps gamer services once so Guide visibility is updated before the
                        // input check below.
                        BaseGame.GamerServicesComponent.Update(new GameTime());
                    }

                    //. prevent input
                    if (Guide.IsVisible)
                    {
                        Thread.Sleep(10);



                        //. Avoid reseting ActionManager keystate
                        BaseGame.GamerServicesComponent.Update(new GameTime());

                        //. Clear screen
						Engine.Instance.Device.Clear(Color.Black);
						Engine.Instance.Device.Present();
                    }
                }


                // Return the current cached reference (or the one we just
                // retrieved from the user through the native UI).  If the user
                // canceled the GamerServices UI, then here this will just return
                // a "null" value indicating no device is selected.  If "null" is
                // returned, it's up to the caller to prompt again when they want
                // to access the device.
                return xnaUserDevice;
            }
        }


        public static ManualResetEvent StorageContainerMRE
        {
            get { return m_StorageContainerMRE; }
        }

        public static string DataFilename
        {
            get { return "MechanoidsGameData.xml"; }
        }

        public static string PlayerName
        {
            get { return m_PlayerName; }
            set { m_PlayerName = value; }
        }

        public static bool StorageDeviceDisconnected()
        {
            // We have a valid storage device, but the user has changed devices.
            return xnaUserDevice != null && !xnaUserDevice.IsConnected;
        }

        #region Static fields

        /// <summary>
        /// Created signalled, so the first waiter on it goes straight through.
        /// </summary>
        static ManualResetEvent m_StorageContainerMRE =
                        new ManualResetEvent(true);

        static StorageDevice xnaUserDevice = null;

        static string m_PlayerName = "Player";
        #endregion
    }
}
