// Stand-in for XNA Framework 3.1: Guide. A plain stand-in for the system screens: selectors and
// message boxes complete at once, and the marketplace sells nothing, so a trial stays a trial.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		private static bool m_bIsTrialMode = true;
		private static int? m_MessageBoxResult = null;

		/// <summary>
		/// True (trial, unpaid) unless a test says otherwise.
		/// </summary>
		public static bool IsTrialMode { get { return m_bIsTrialMode; } }

		/// <summary>
		/// No system screen ever stays open.
		/// </summary>
		public static bool IsVisible { get { return false; } }

		/// <summary>
		/// Test-only: sets what IsTrialMode answers.
		/// </summary>
		public static void SetTrialModeForTest(bool isTrialMode)
		{
			m_bIsTrialMode = isTrialMode;
		}

		/// <summary>
		/// Test-only: sets the button index that message boxes answer with (null: no choice).
		/// </summary>
		public static void SetMessageBoxResultForTest(int? result)
		{
			m_MessageBoxResult = result;
		}

		/// <summary>
		/// Completes at once with a connected device.
		/// </summary>
		public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			return new GuideAsyncResult(new StorageDevice(), callback, state);
		}

		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			return (StorageDevice)((GuideAsyncResult)result).Result;
		}

		/// <summary>
		/// Completes at once, with no button chosen unless a test set a choice.
		/// </summary>
		public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			Console.WriteLine("[guide] message box \"" + title + "\": closed with " + (m_MessageBoxResult == null ? "no choice" : "choice " + m_MessageBoxResult));
			return new GuideAsyncResult(m_MessageBoxResult, callback, state);
		}

		/// <summary>
		/// The chosen button's index, or null (no choice).
		/// </summary>
		public static int? EndShowMessageBox(IAsyncResult result)
		{
			return (int?)((GuideAsyncResult)result).Result;
		}

		public static void ShowMarketplace(PlayerIndex player)
		{
			Console.WriteLine("[guide] marketplace for player " + player + ": nothing bought");
		}
	}
}
