/*
 * Turns gamepad and keyboard input into movement for a player's pawn or for a free-flying camera,
 * depending on the controller's current state. It also computes where a following camera should
 * sit. Tick runs one input handler per state when input is enabled, then runs the base tick. In
 * the walking state, input changes the pawn's velocities and the pitch used by UpdateCamera. In
 * the free-camera state, input moves and turns the controller's own location and rotation, which
 * UpdateCamera hands straight to the camera.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using VallaDor.Objects.Components;
using VallaDor.Math;

namespace VallaDor.Objects.Controllers
{
	public class PlayerController : Controller
	{
		public PlayerController()
		{
		}

		public PlayerController(int id)
			: base(id)
		{
		}

		public override void InitDefaultValues()
		{
			// Override states.
			GotoState(EName.NAME_PLAYERWALKING);
		}

		/// <summary>
		/// Writes the camera pose into the ref arguments and never changes the FOV.
		/// </summary>
		public virtual void UpdateCamera( ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaTime)
		{
			if(m_CurrentStateName != EName.NAME_FREECAMERA)
			{
				if(m_Pawn != null)
				{
					Matrix ObjectMatrix = m_Pawn.WorldMatrix;
					Vector3 Up = Vector3.Up * m_fUpOffset;
					// The pawn's forward axis is tilted about its right axis by the pitch in
					// degrees, and the camera sits that far back along it from a point raised
					// above the pawn. With pitch 0, offset 150 and distance 1000, it is 1000 units
					// behind, 150 up, and looks level at the raised point.
					Vector3 backward = Vector3.TransformNormal( ObjectMatrix.Forward, Matrix.CreateFromAxisAngle(ObjectMatrix.Right, MathHelper.ToRadians(m_fCameraPitch) ) );
					CamLoc = ObjectMatrix.Translation + Up - backward * m_fDistanceToTarget;
					CamRot = QuatUtils.LookAt(CamLoc, ObjectMatrix.Translation + Up);
				}
				else
				{
					// Continue camera behind pawn using original controller position and location.
					CamLoc = m_Location;
					CamRot = m_Rotation;
				}
			}
			else if(m_CurrentStateName == EName.NAME_FREECAMERA)
			{
				// Free camera uses the controller position and rotation.
				CamLoc = m_Location;
				CamRot = m_Rotation;
			}
		}

		#region Inputs
		/// <summary>
		/// States other than walking and free camera read no input here.
		/// </summary>
		public override void Tick( TimeSpan DeltaTime )
		{
			if(m_CurrentStateName == EName.NAME_PLAYERWALKING)
			{
				if(m_bInputEnabled)
				{
					PlayerWalking_ProcessInput((float)DeltaTime.TotalSeconds);
				}
			}	
			else if(m_CurrentStateName == EName.NAME_FREECAMERA)
			{
				if(m_bInputEnabled)
				{
					FreeCamera_ProcessInput((float)DeltaTime.TotalSeconds);
				}
			}	

			base.Tick(DeltaTime);
		}

		protected virtual void PlayerWalking_ProcessInput(float fDeltaTime)
		{
			// Get keyboard states for all devices.
			GamePadState playerPad = GamePad.GetState(Engine.Instance.GameInfo.ControllingPlayer);
			KeyboardState playerKeyboard = Keyboard.GetState();
	
			// Read position and rotation velocities.
			float fPositionY = 0.0f;
			float fRotationX = 0.0f;
			float fRotationY = 0.0f;
			float fCameraY = 0.0f;

			// Read analog
			fPositionY = playerPad.ThumbSticks.Left.Y;
			fRotationX = playerPad.ThumbSticks.Left.X;
			fRotationY = playerPad.ThumbSticks.Right.X;
			fCameraY = playerPad.ThumbSticks.Right.Y;

			// Read keyboard. Should reinforce/replace (clamp) thumbsticks vel.
			fPositionY = playerKeyboard.IsKeyDown(Keys.W) ? MathHelper.Clamp(fPositionY + 0.7f, -1.0f, 1.0f) : fPositionY;
			fPositionY = playerKeyboard.IsKeyDown(Keys.S) ? MathHelper.Clamp(fPositionY - 0.7f, -1.0f, 1.0f) : fPositionY;
			fRotationX = playerKeyboard.IsKeyDown(Keys.D) ? MathHelper.Clamp(fRotationX + 0.7f, -1.0f, 1.0f) : fRotationX;
			fRotationX = playerKeyboard.IsKeyDown(Keys.A) ? MathHelper.Clamp(fRotationX - 0.7f, -1.0f, 1.0f) : fRotationX;
			fRotationY = playerKeyboard.IsKeyDown(Keys.Left) ? MathHelper.Clamp(fRotationY - 0.7f, -1.0f, 1.0f) : fRotationY;
			fRotationY = playerKeyboard.IsKeyDown(Keys.Right) ? MathHelper.Clamp(fRotationY + 0.7f, -1.0f, 1.0f) : fRotationY;
			// Up lowers the pitch input and Down raises it.
			fCameraY = playerKeyboard.IsKeyDown(Keys.Up) ? MathHelper.Clamp(fCameraY - 0.7f, -1.0f, 1.0f) : fCameraY;
			fCameraY = playerKeyboard.IsKeyDown(Keys.Down) ? MathHelper.Clamp(fCameraY + 0.7f, -1.0f, 1.0f) : fCameraY;

			// Read others
			bool bJump = (playerKeyboard.IsKeyDown(Keys.Space) || playerPad.IsButtonDown(Buttons.A));

			// Update camera pitch.
			m_fCameraPitch += fCameraY * 50 * fDeltaTime;

			// Update pawn.
			if(m_Pawn != null)
			{
				// Get actor world matrix.
				Matrix ObjectMatrix = m_Pawn.WorldMatrix;

				// Calculate linear velocity based on input.
				Vector3 linearVelocity = m_Pawn.LinearVelocity;
				// The A/D axis is applied along the pawn's right axis, so in this state A and D
				// strafe rather than turn.
				Vector3 direction = fPositionY * ObjectMatrix.Forward + fRotationX * ObjectMatrix.Right;
				// Normalizing makes diagonal or partial stick input accelerate at the same rate as
				// full straight input; zero input skips this, avoiding normalizing a zero vector.
				if (direction.LengthSquared() > 0.0f)
				{
					direction.Normalize();
					// Acceleration adds to the current velocity: AccelRate 600 over a 0.5 s frame
					// adds 300 units per second.
					linearVelocity = linearVelocity + direction * m_Pawn.AccelRate * fDeltaTime;
				}
				m_Pawn.SetLinearVelocity( linearVelocity );

				// Jump?
				if(bJump == true)
				{
					// Try to jump.
					m_Pawn.Jump();
				}

				// Calculate target rotation actor.
				Vector3 AngularVelocity = Vector3.Zero;
				// Turning is a spin about the Z axis with the opposite sign to the input, scaled
				// by frame time.
				AngularVelocity -= new Vector3(0,0, m_Pawn.RotationSpeed * fRotationY * fDeltaTime);
				m_Pawn.SetAngularVelocity( AngularVelocity );
			}
		}

		/// <summary>
		/// Moves the controller itself, not the pawn, along the axes of its own world matrix; yaw
		/// turns about world up and pitch about the controller's right axis.
		/// </summary>
		void FreeCamera_ProcessInput(float fDeltaTime)
		{
			// Get keyboard states for all devices.
			GamePadState playerPad = GamePad.GetState(Engine.Instance.GameInfo.ControllingPlayer);
			KeyboardState playerKeyboard = Keyboard.GetState();

			// Read position and rotation velocities.
			float fPositionY = 0.0f;
			float fPositionX = 0.0f;
			float fRotationX = 0.0f;
			float fRotationY = 0.0f;

			// Read analog
			fPositionY = playerPad.ThumbSticks.Left.Y;
			fPositionX = playerPad.ThumbSticks.Left.X;
			fRotationX = playerPad.ThumbSticks.Right.X;
			fRotationY = playerPad.ThumbSticks.Right.Y;

			// Read keyboard. Should reinforce/replace (clamp) thumbsticks vel.
			fPositionY = playerKeyboard.IsKeyDown(Keys.W) ? MathHelper.Clamp(fPositionY + 0.7f, -1.0f, 1.0f) : fPositionY;
			fPositionY = playerKeyboard.IsKeyDown(Keys.S) ? MathHelper.Clamp(fPositionY - 0.7f, -1.0f, 1.0f) : fPositionY;
			fPositionX = playerKeyboard.IsKeyDown(Keys.D) ? MathHelper.Clamp(fPositionX + 0.7f, -1.0f, 1.0f) : fPositionX;
			fPositionX = playerKeyboard.IsKeyDown(Keys.A) ? MathHelper.Clamp(fPositionX - 0.7f, -1.0f, 1.0f) : fPositionX;
			// Left and Right raise and lower the yaw input here, the reverse of the signs the
			// walking state uses for turning.
			fRotationX = playerKeyboard.IsKeyDown(Keys.Left) ? MathHelper.Clamp(fRotationX + 0.7f, -1.0f, 1.0f) : fRotationX;
			fRotationX = playerKeyboard.IsKeyDown(Keys.Right) ? MathHelper.Clamp(fRotationX - 0.7f, -1.0f, 1.0f) : fRotationX;
			fRotationY = playerKeyboard.IsKeyDown(Keys.Up) ? MathHelper.Clamp(fRotationY + 0.7f, -1.0f, 1.0f) : fRotationY;
			fRotationY = playerKeyboard.IsKeyDown(Keys.Down) ? MathHelper.Clamp(fRotationY - 0.7f, -1.0f, 1.0f) : fRotationY;

			// Get actor world matrix.
			Matrix ObjectMatrix = WorldMatrix;

			// Calculate new Position.
			m_Location += ObjectMatrix.Forward * (fPositionY * m_fFreeCamera_ForwardSpeed * fDeltaTime);
			// At the default 350 units per second, full input over a 0.02 s frame moves 7 units
			// along each axis.
			m_Location += ObjectMatrix.Right * (fPositionX * m_fFreeCamera_StrafeSpeed * fDeltaTime);

			// Calculate new Rotation.
			m_Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(m_fFreeCamera_YawSpeed * fRotationX) * fDeltaTime) 
						* Quaternion.CreateFromAxisAngle(ObjectMatrix.Right, MathHelper.ToRadians(m_fFreeCamera_PitchSpeed * fRotationY) * fDeltaTime) 
						* m_Rotation;
		}

		public void EnableInput()
		{
			m_bInputEnabled = true;
		}

		public void DisableInput()
		{
			m_bInputEnabled = false;
		}

		public bool IsInputEnabled() { return m_bInputEnabled; }

		#endregion

		/// <summary>
		/// Checked by Tick before either input handler runs; EnableInput and DisableInput set it.
		/// </summary>
		protected bool m_bInputEnabled = true;
		protected float m_fFreeCamera_ForwardSpeed = 350.0f;
		protected float m_fFreeCamera_StrafeSpeed = 350.0f;
		/// <summary>
		/// Yaw and pitch rates in degrees per second at full input.
		/// </summary>
		protected float m_fFreeCamera_YawSpeed = 60.0f;
		protected float m_fFreeCamera_PitchSpeed = 60.0f;
		/// <summary>
		/// In degrees; changed by camera input while walking and read by UpdateCamera.
		/// </summary>
		protected float m_fCameraPitch = -15.0f;
		/// <summary>
		/// Distance from the raised look-at point, and that point's height above the pawn, both
		/// used by UpdateCamera.
		/// </summary>
		protected float m_fDistanceToTarget = 1000.0f;
		protected float m_fUpOffset = 150.0f;		
	}
}
