/*
 * Heavy robot variant built on the base robot. It changes the defaults to a taller, wider, slower,
 * heavier body that cannot jump and has its own cues. It also replaces the landing handler so that
 * a landing shakes player 0's camera, scaled by how near the player is and how fast the robot
 * fell, before playing the landing cue.
 */
using VallaDor;
using VallaDor.CameraModifiers;
using VallaDor.Materials;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;
using Microsoft.Xna.Framework;

namespace SampleGame
{
    public class R2RobotPawn : BaseRobotPawn
    {
        public R2RobotPawn()
            : base()
        {
        }

        public R2RobotPawn(int id)
            : base(id)
        {
        }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // An extra collision cylinder offset 144 units up; the main cylinder is widened to
            // radius 56 and height 164.
            CylinderCollisionComponent sphere = new CylinderCollisionComponent();
            sphere.CylinderHeight = 60.0f;
            sphere.CylinderRadius = 56.0f;
            sphere.Location = new Vector3(0, 144, 0);
            AddComponent(sphere);

            m_CylinderComponent.CylinderRadius = 56.0f;
            m_CylinderComponent.CylinderHeight = 144.0f + 20;

            m_bJumpCapable = false;
            m_bShakesCamera = true; // When this pawn lands, the camera will shake.
            // Stronger gravity than the base value of -1300.
            m_fGravityAccel = -1900.0f;

            m_FootStepASound = "Paso_Grande_A";
            m_FootStepBSound = "Paso_Grande_B";
            m_LandSound = "Caida_Grande";


            m_fRobotWalkSpeed = 80.0f;
            m_fRobotTurnSpeed = 2.5f;
            m_fMaxGroundSpeed = 100.0f;
            m_fMaxAirSpeed = 100.0f;
            m_fAccelRate = 1000.0f;
        }

        public override void OnLanded()
        {
            // Let's calculate some cool camera shaking
            LocalPlayer localPlayer = new LocalPlayer();
            PlayerController player = Level.World.GetPlayer(0);
            // The shake applies only when player 0 is a local player with a pawn; the landing cue
            // below plays either way.
            if (Level.World.LocalPlayers.TryGetValue(player, out localPlayer) && player.Pawn != null)
            {
                float fDistance = (player.Pawn.Location - Location).Length();
                // Strength is a distance falloff times a fall-speed factor. Example: 250 units
                // away gives 0.5, and a vertical velocity of -362.5 gives 0.5, so the strength is
                // 0.25. At 500 units or more, or with a non-negative vertical velocity, the
                // strength is 0 and there is no shake.
                float fShakeStrength = 1.0f - MathHelper.Clamp(fDistance / 500.0f, 0, 1);
                fShakeStrength *= MathHelper.Clamp(LinearVelocity.Y, -725.0f,0) / (-725.0f);

                if (fShakeStrength > 0)
                {
                    CameraModifier_Shake Shake = new CameraModifier_Shake();
                    Shake.LocAmplitude = new Vector3(0, 14, 18) * fShakeStrength;
                    Shake.LocFrequency = new Vector3(2, 20, 40) * fShakeStrength;
                    Shake.RotAmplitude = new Vector3(MathHelper.ToRadians(4.0f), MathHelper.ToRadians(4.0f), MathHelper.ToRadians(6.0f)) * fShakeStrength;
                    Shake.RotFrequency = new Vector3(MathHelper.ToRadians(200.0f), MathHelper.ToRadians(200.0f), MathHelper.ToRadians(400)) * fShakeStrength;
                    Shake.FOVAmplitude = MathHelper.ToRadians(5.0f) * fShakeStrength;
                    Shake.FOVFrequency = MathHelper.ToRadians(10.0f) * fShakeStrength;

                    localPlayer.View.Camera.AddCameraModifier(Shake);
                }
            }
            Matrix mat = WorldMatrix;
            Engine.Instance.AudioMgr.PlayPositionedCue(m_LandSound, Location, mat.Forward, mat.Up);
        }
    }
}
