/*
 * Implements a stationary cannon that fires a laser on a fixed period and ramps an emissive light
 * up to orange as the next shot approaches. Tick accumulates time scaled by the engine's time
 * dilation factor and calls Shoot once the period is reached. Shoot toggles between two shooting
 * states, spawns a laser at the cannon bone, and, when player 0 has a pawn, adds a camera shake
 * scaled by distance, plays a positioned sound and adds a muzzle flash to the game HUD.
 * OverrideLaserSpeed stores a speed that is applied to each laser spawned afterwards.
 */
using System;
using VallaDor.Core;
using VallaDor.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor.Game;
using VallaDor;
using VallaDor.Objects.Controllers;
using VallaDor.UI;
using VallaDor.Materials;
using VallaDor.CameraModifiers;
namespace SampleGame
{
    public class LaserCanonActor : SkeletalMeshActor
    {
        #region Properties

        public bool CanonEnabled
        {
            get { return m_bIsEnabled; }
            set { m_bIsEnabled = value; }
        }

        public float CanonShootFrequency
        {
            get { return m_fShootFrequency; }
            set { m_fShootFrequency = value; }
        }

        #endregion

        #region Fields

        protected bool m_bOverrideLaserSpeed;

        /// <summary>
        /// Only read when m_bOverrideLaserSpeed is set, at the moment a laser is spawned.
        /// </summary>
        protected float m_fOverrideSpeed;

        protected float m_fShootFrequency = 2f;
        /// <summary>
        /// Seconds since the last shot, counted in dilated time; reset to zero on each shot.
        /// </summary>
        protected float m_fElapsecSecs;
        protected bool m_bIsEnabled = true;

        protected MaterialParameterColor m_LightColorParameter = new MaterialParameterColor();

        #endregion

        #region Constructors

        public LaserCanonActor()
            : base()
        {
        }

        public LaserCanonActor(int id)
            : base(id)
        {
        }

        #endregion //CONSTRUCTORS

        #region Methods
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            Physics = EPhysics.PHYS_None;
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            // Starting the timer at the full period makes the first enabled Tick fire right away.
            m_fElapsecSecs = m_fShootFrequency;
            m_LightColorParameter.Enabled = true;
            m_LightColorParameter.PropertyName = "EmissiveColor";
            for (int i = 0; i < Mesh.Mesh.Parts.Count; ++i)
            {
                Mesh.AddMaterialParameter(m_LightColorParameter, i);
            }
        }

        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            // Light is reset to black every tick, so a disabled cannon shows no glow and keeps its
            // timer frozen.
            if (m_LightColorParameter != null)
            {
                m_LightColorParameter.Color = Color.Black;
            }
            if (m_bIsEnabled)
            {

                m_fElapsecSecs += (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;

                if (m_LightColorParameter != null)
                {
                    // Brightness is the fraction of the period elapsed: with a 2 second period and
                    // 1 second elapsed, the light is half orange.
                    Vector3 vColor = Color.Orange.ToVector3() * MathHelper.Clamp(m_fElapsecSecs / m_fShootFrequency, 0, 1);
                    m_LightColorParameter.Color = new Color(vColor);
                }

                if (m_fElapsecSecs >= m_fShootFrequency)
                {
                    m_fElapsecSecs = 0f;
                    Shoot();
                }
            }


        }

        public void OverrideLaserSpeed(bool bOverride, float fSpeed)
        {
            m_bOverrideLaserSpeed = bOverride;
            m_fOverrideSpeed = fSpeed;
        }

        private void Shoot()
        {
            // Alternates between two states on every shot, so consecutive shots always change
            // state.
            if (IsInState(EName.NAME_SHOOTA))
            {
                GotoState(EName.NAME_SHOOTB);
            }
            else
            {
                GotoState(EName.NAME_SHOOTA);
            }

			int boneIdx = Mesh.FindBone("Bone_Canon");
			if (boneIdx != -1)
			{
					LocalPlayer player;
					PlayerController playerController = m_Level.World.GetPlayer(0);

					// Nothing is spawned unless player 0 has a local player entry and a pawn,
					// because the shake and the HUD flash need them.
					if (m_Level.World.LocalPlayers.TryGetValue(playerController, out player)
						&& playerController.Pawn != null)
					{
						Matrix transform = Mesh.WorldMatrix;
						Matrix bone = Mesh.GetBoneWorldMatrix(boneIdx);

						// The laser starts at the bone position but takes the rotation of the
						// whole mesh.
						LaserActor la = (LaserActor)m_Level.SpawnActor(typeof(LaserActor), bone.Translation, Quaternion.CreateFromRotationMatrix(transform));

						la.Mesh.StaticMesh = new ResourceName("GlobalEffects.Laser");

						if (m_bOverrideLaserSpeed)
						{
							la.LaserSpeed = m_fOverrideSpeed;
						}

						float distanceToActor = (playerController.Pawn.Location - Location).Length();

						// Shake strength falls linearly with distance: a pawn 0 units away gets
						// full strength, 375 units half, and 750 or more none.
						float distancePercent = 1f - MathHelper.Clamp(distanceToActor / 750, 0, 1);

						CameraModifier_Shake cameraEffect = new CameraModifier_Shake();
						cameraEffect.LocAmplitude = new Vector3(0, 7, 9) * distancePercent;
						cameraEffect.LocFrequency = new Vector3(1, 10, 20) * distancePercent;
						cameraEffect.RotAmplitude = new Vector3(MathHelper.ToRadians(2), MathHelper.ToRadians(2), MathHelper.ToRadians(3)) * distancePercent;
						cameraEffect.RotFrequency = new Vector3(MathHelper.ToRadians(150), MathHelper.ToRadians(150), MathHelper.ToRadians(300)) * distancePercent;
						cameraEffect.FOVAmplitude = MathHelper.ToRadians(5) * distancePercent;
						cameraEffect.FOVFrequency = MathHelper.ToRadians(10) * distancePercent;
						player.View.Camera.AddCameraModifier(cameraEffect);

						Engine.Instance.AudioMgr.PlayPositionedCue("Laser_Shoot", bone.Translation, Vector3.Forward, Vector3.Up);

						UISceneInGameHUD scene = ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD;
						// The flash is added only while the HUD scene is attached to a view.
						if (scene.OwnerView != null)
						{
							UILaserEffect laserFlashEffect = new UILaserEffect();
							laserFlashEffect.TextureName = new ResourceName("SampleGame.Dot");
							// Places the flash 32 units ahead of the bone, along the actor's
							// forward direction.
							laserFlashEffect.WorldLocation = bone.Translation + WorldMatrix.Forward * 32;
							laserFlashEffect.Color = new Color(1, 0.75f, 0, 1);
                            laserFlashEffect.Visible = false;
							laserFlashEffect.SparkCount = 0;
							laserFlashEffect.InitialScale = 2.5f;
							scene.AddUIObject(laserFlashEffect);
						}
					}
				}
        }
        #endregion //METHODS
    }
}
