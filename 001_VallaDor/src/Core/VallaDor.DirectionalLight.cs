using Microsoft.Xna.Framework;
using VallaDor.Math;

namespace VallaDor.Core
{
	//!
	//! @class DirectionalLight
	//! 
	//! Lighting structure representing a flat, constant light source of infinite distance.
	//! 
	//! Example of a DirectionalLight is the sun.
	//! 
	//!
	public class DirectionalLight : Light
	{
		/// <summary>
		/// Points along the forward axis of the light's rotation; position plays no part.
		/// </summary>
		public Vector3 Direction { get { return QuatUtils.GetVectorBaseForward( m_Rotation ); } }
	}
}
