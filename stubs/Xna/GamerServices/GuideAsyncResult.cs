// Stand-in for XNA Framework 3.1: the IAsyncResult of a Guide screen, which the stand-in completes at
// once.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
	internal sealed class GuideAsyncResult : IAsyncResult
	{
		private object m_AsyncState;
		private object m_Result;
		private ManualResetEvent m_WaitHandle = new ManualResetEvent(true);

		internal GuideAsyncResult(object result, AsyncCallback callback, object asyncState)
		{
			m_Result = result;
			m_AsyncState = asyncState;
			if (callback != null)
				callback(this);
		}

		internal object Result { get { return m_Result; } }

		public object AsyncState { get { return m_AsyncState; } }
		public WaitHandle AsyncWaitHandle { get { return m_WaitHandle; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
	}
}
