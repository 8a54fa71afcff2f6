// Stand-in for XNA Framework 3.1: AudioEmitter.
namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// Where a 3D cue's sound comes from.
	/// </summary>
	public class AudioEmitter
	{
		private Vector3 m_Position = Vector3.Zero;
		private Vector3 m_Forward = Vector3.Forward;
		private Vector3 m_Up = Vector3.Up;
		private Vector3 m_Velocity = Vector3.Zero;

		public Vector3 Position { get { return m_Position; } set { m_Position = value; } }
		public Vector3 Forward { get { return m_Forward; } set { m_Forward = value; } }
		public Vector3 Up { get { return m_Up; } set { m_Up = value; } }
		public Vector3 Velocity { get { return m_Velocity; } set { m_Velocity = value; } }
	}
}
