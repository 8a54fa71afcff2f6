/*
 * Keeps a camera's position, rotation, field of view and projection settings, and builds its view
 * and projection matrices lazily. Each matrix is rebuilt only when a dirty flag set by a setter
 * says it is stale. Public setters record their values as the camera's base pose. Update rebuilds
 * the live pose each frame by starting from that base and passing it by reference through every
 * registered modifier in list order. Modifier-driven changes leave the base untouched, so
 * RestoreOriginalValues can drop any modifier effect and return to the base pose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.CameraModifiers;
using VallaDor.Math;

namespace VallaDor.Core
{
	public class Camera
		:IDisposable
	{
		public enum EProjection
		{
			Perspective,
			Orthographic
		}
		public EProjection Projection { get { return m_eProjection; } set { m_eProjection = value; m_bProjMatrixDirty = true; } }

		/// <summary>
		/// Reading this rebuilds the matrix only if location or rotation changed since the last
		/// read; ProjectionMatrix does the same with its own flag.
		/// </summary>
		public Matrix ViewMatrix { get { if(m_bViewMatrixDirty) { UpdateViewMatrix(); } return m_ViewMatrix; } }
		public Matrix ProjectionMatrix { get { if(m_bProjMatrixDirty) { UpdateProjectionMatrix(); } return m_ProjectionMatrix; } }		
		public Vector3 Location { get { return m_Location; } set { ChangeLocation(value, false); } }
		public Quaternion Rotation { get { return m_Rotation; } set { ChangeRotation(value, false); } }
		/// <summary>
		/// Height is derived again from the cached width, e.g. width 20 with aspect 2 gives height
		/// 10.
		/// </summary>
		public float AspectRatio { get { return m_fAspectRatio; } set { m_fAspectRatio = value; m_fHeight = m_fWidth / m_fAspectRatio; m_bProjMatrixDirty = true; } }

		public float FOV { get { return m_fFOV; } set { ChangeFOV(value, false); } }
		/// <summary>
		/// Width is the visible extent at the target distance, used by the orthographic projection:
		/// distance 10 with a FOV of pi/2 radians gives tan(pi/4) = 1 and width 20.
		/// </summary>
		public float DistanceToTarget { get { return m_fDistToTarget; } set { m_fDistToTarget = value; m_fWidth = 2.0f * m_fDistToTarget * (float)System.Math.Tan(m_fFOV * 0.5); m_fHeight = m_fWidth / m_fAspectRatio;  m_bProjMatrixDirty = true; } }
		public float NearClipPlane { get { return m_fNearClipPlane; } set { m_fNearClipPlane = value; m_bProjMatrixDirty = true; } }
		public float FarClipPlane { get { return m_fFarClipPlane; } set { m_fFarClipPlane = value; m_bProjMatrixDirty = true; } }

		/// <summary>
		/// Applied in insertion order by Update, so each modifier sees the values the previous one
		/// produced.
		/// </summary>
		private List<CameraModifier> m_CameraModifiers = new List<CameraModifier>();

		public Camera( EProjection projection, float fAspect, float fFOV, float fDistToTarget, float fNearClip, float fFarClip )
		{
			m_eProjection = projection;
			m_fAspectRatio = fAspect;
			m_fFOV = fFOV;
			m_fNearClipPlane = fNearClip;
			m_fFarClipPlane = fFarClip;
			m_fDistToTarget = fDistToTarget;
			m_fWidth = 2.0f * m_fDistToTarget * (float)System.Math.Tan( m_fFOV * 0.5 );
			m_fHeight = m_fWidth / m_fAspectRatio;					
			m_Location = Vector3.Zero;
			m_Rotation = Quaternion.Identity;			
			m_bViewMatrixDirty = true;
			m_bProjMatrixDirty = true;
			// The starting FOV, location and rotation also become the base pose that Update begins
			// from.
			m_fOriginalFOV = fFOV;
			m_OriginalLocation = m_Location;
			m_OriginalRotation = m_Rotation;
		}

		/// <summary>
		/// Only empties the modifier list.
		/// </summary>
		public void Dispose()
		{
			m_CameraModifiers.Clear();
		}

		public void AddCameraModifier(CameraModifier modifier)
		{
			m_CameraModifiers.Add(modifier);
		}

		public void RemoveCameraModifier(CameraModifier modifier)
		{
			m_CameraModifiers.Remove(modifier);
		}

		internal void RestoreOriginalValues()
		{
			ChangeLocation(m_OriginalLocation, true);
			ChangeRotation(m_OriginalRotation, true);
			ChangeFOV(m_fOriginalFOV, true);
		}

		internal void Update(float fDeltaSeconds)
		{
			// With no modifiers the live values stay as the setters left them.
			if(m_CameraModifiers.Count > 0)
			{
				// Start from original values.
				float fCurrentFOV = m_fOriginalFOV;
				Vector3 CurrentLocation = m_OriginalLocation;
				Quaternion CurrentRotation = m_OriginalRotation;

				// Loop all modifiers.
				for(int i = 0; i < m_CameraModifiers.Count; )
				{
					CameraModifier modifier = m_CameraModifiers[i];

					// A modifier returning true has finished: its changes for this call still
					// count, it is removed, and i stays put so the element shifted into slot i is
					// not skipped.
					if(modifier.Update(ref CurrentLocation, ref CurrentRotation, ref fCurrentFOV, fDeltaSeconds) == true)
					{
						m_CameraModifiers.RemoveAt(i);
						continue;
					}
					i++;
				}

				// Change camera view.
				ChangeLocation(CurrentLocation, true);
				// Passing true keeps the base pose, so next frame the modifiers start again from
				// it rather than compounding on this frame's result.
				ChangeRotation(CurrentRotation, true);
				ChangeFOV(fCurrentFOV, true);
			}
		}

		/// <summary>
		/// The orthographic branch recomputes the cached width and height from the target distance
		/// and FOV, using the same factor 2 as elsewhere.
		/// </summary>
		void UpdateProjectionMatrix()
		{
			if(m_eProjection == EProjection.Perspective)
			{
				// FOV is in radians, as Matrix.CreatePerspectiveFieldOfView expects.
				m_ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView( m_fFOV, m_fAspectRatio, m_fNearClipPlane, m_fFarClipPlane );
			}
			else
			{
				m_fWidth = 2.0f * m_fDistToTarget * (float)System.Math.Tan( m_fFOV * 0.5 );
				m_fHeight = m_fWidth / m_fAspectRatio;
				m_ProjectionMatrix = Matrix.CreateOrthographic( m_fWidth, m_fHeight, m_fNearClipPlane, m_fFarClipPlane );
			}

			m_bProjMatrixDirty = false;
		}

		void UpdateViewMatrix()
		{
			Vector3 front, right, up;
			// The camera looks along the rotation's front axis with its up axis, so CreateLookAt
			// gets a target one unit ahead.
			QuatUtils.GetAxes(m_Rotation, out front, out right, out up);
			m_ViewMatrix = Matrix.CreateLookAt(m_Location, m_Location + front, up);
			m_bViewMatrixDirty = false;
		}

		void ChangeLocation(Vector3 location, bool bIsModifier)
		{
			m_Location = location;
			m_bViewMatrixDirty = true;

			if(!bIsModifier)
			{
				m_OriginalLocation = location;
			}
		}

		void ChangeRotation(Quaternion rotation, bool bIsModifier)
		{
			m_Rotation = rotation;
			m_bViewMatrixDirty = true;

			if(!bIsModifier)
			{
				m_OriginalRotation = rotation;
			}
		}

		void ChangeFOV(float fov, bool bIsModifier)
		{
			// An unchanged FOV skips the width and height rebuild and leaves the projection clean,
			// but the base FOV below is still recorded.
			if(fov != m_fFOV)
			{
				m_fFOV = fov;
				m_fWidth = 2.0f * m_fDistToTarget * (float)System.Math.Tan( m_fFOV * 0.5 );
				m_fHeight = m_fWidth / m_fAspectRatio;
				m_bProjMatrixDirty = true;
			}

			// Save FOV if change is not a modifier.
			if(!bIsModifier)
			{
				m_fOriginalFOV = fov;
			}
		}

		EProjection m_eProjection;		
		float m_fFOV;
		float m_fWidth;
		float m_fHeight;
		float m_fAspectRatio;
		float m_fNearClipPlane;
		float m_fFarClipPlane;
		float m_fDistToTarget;
		Vector3 m_Location;
		Quaternion m_Rotation;

		Matrix m_ProjectionMatrix;
		Matrix m_ViewMatrix;
		bool m_bViewMatrixDirty;
		bool m_bProjMatrixDirty;

		// Modifier members.
		
		float m_fOriginalFOV;
		/// <summary>
		/// Base pose, written only by the constructor and the public setters and read by Update and
		/// RestoreOriginalValues.
		/// </summary>
		Vector3 m_OriginalLocation;
		Quaternion m_OriginalRotation;
	}
}
