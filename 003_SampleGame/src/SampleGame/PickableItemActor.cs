/*
 * A collectible that bobs and spins each frame, outside the editor, until player 0's pawn comes
 * close enough. On pickup it marks itself taken, credits its score through the player controller,
 * plays a positioned sound and adds two green effects to the in-game HUD. PostBeginPlay asks
 * SampleGameInfo whether this item was already picked in the current map and, if so, starts it
 * invalid with its light off. Taken items are hidden and their light fades out. m_bIsValid is the
 * shared flag that the pickup check, the restore and the fade all depend on.
 */
namespace SampleGame
{
    using System;
    using VallaDor;
    using VallaDor.Math;
    using VallaDor.Objects;
    using VallaDor.Objects.Components;
    using VallaDor.Objects.Controllers;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Class PickableItemActor.
    /// Items that can be picked up by the game character.
    /// </summary>
    public class PickableItemActor : StaticMeshActor
    {
        /// <summary>
        /// Score given when pickup the item.
        /// </summary>
        protected int m_iScore = 150;

        /// <summary>
        /// Indicates if the items can be pickup.
        /// </summary>
        protected bool m_bIsValid = true;

        /// <summary>
        /// Sound for taking the item.
        /// </summary>
        protected string m_SoundPick = "Checkpoint";

        /// <summary>
        /// Phase for the movement.
        /// </summary>
        protected float m_fSinOffset = 0.0f;

        /// <summary>
        /// Previous vertical offset.
        /// </summary>
        protected float m_fVerticalOffset = 0.0f;

        /// <summary>
        /// LightComponent attached to the item.
        /// </summary>
        protected PointLightComponent m_LightComponent;

        /// <summary>
        /// Gets or sets score of the item.
        /// </summary>
        public int Score
        {
            get
            {
                return m_iScore;
            }

            set
            {
                m_iScore = value;
            }
        }

        /// <summary>
        /// Gets or sets sound effect for pickup.
        /// </summary>
        public string SoundPick
        {
            get
            {
                return m_SoundPick;
            }

            set
            {
                m_SoundPick = value;
            }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public PickableItemActor()
        {
        }

        /// <summary>
        /// Constructor with id.
        /// </summary>
        /// <param name="id">Actor's Id.</param>
        public PickableItemActor(int id)
            : base(id)
        {
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Non-static because Tick moves and rotates the item.
            m_bStatic = false;

            m_LightComponent = new PointLightComponent();
            m_LightComponent.Radius = 250.0f;
            m_LightComponent.Brightness = 1.0f;
            // Green point light of radius 250, the same color as the pickup effects.
            m_LightComponent.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);

            AddComponent(m_LightComponent);
        }

        /// <summary>
        /// Called after the class is instantiated.
        /// </summary>
        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            // Retrieve pickup state
            SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            // Picked state is kept in SampleGameInfo per map and item, so an item already reported
            // as picked starts invalid.
            m_bIsValid = !gameInfo.CheckItemPicked(Level.World.CurrentMap, this);
            if (!m_bIsValid)
            {
                // Disable light
                m_LightComponent.Brightness = 0.0f;
            }
        }

        /// <summary>
        /// Updates actor.
        /// </summary>
        /// <param name="DeltaTime">Elapsed time.</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            float fDeltaSeconds = (float)DeltaTime.TotalSeconds;

            // Motion and pickup checks are skipped in the editor, so placed items stay where they
            // were put.
            if (!Engine.Instance.IsEditor)
            {
                if (m_bIsValid)
                {
                    // Move
                    m_fSinOffset += 8.0f * fDeltaSeconds;
                    // The phase advances 8 radians per second and the offset swings between -12
                    // and 12. Only the change since the last frame is added, so the item
                    // oscillates around its placed height without drifting.
                    float fVerticalOffset = (float)System.Math.Sin(m_fSinOffset) * 12.0f;
                    Location += Vector3.Up * (fVerticalOffset - m_fVerticalOffset);
                    m_fVerticalOffset = fVerticalOffset;

                    // Rotate
                    Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, 7.0f * fDeltaSeconds);

                    // Check if player picked up.
                    SamplePlayerController player = (SamplePlayerController)Level.World.GetPlayer(0);
                    // A null pawn passes this cast and is skipped by the check below.
                    BaseRobotPawn pawn = (BaseRobotPawn)player.Pawn;
                    if (pawn != null && !pawn.IsDead)
                    {
                        // Squared distance from the item to the player's vertical axis, running
                        // from the pawn's location up the height of its collision cylinder.
                        float fDisToSegment = RayUtils.SqDistPointSegment(
                            player.Pawn.Location, 
                            player.Pawn.Location + (Vector3.Up * player.Pawn.CylinderCollisionComponent.CylinderHeight), 
                            Location);

                        // The pickup reach is the cylinder radius plus 32, compared squared. For
                        // example, radius 40 gives 72 and a threshold of 5184.
                        float fTotalRadius = player.Pawn.CylinderCollisionComponent.CylinderRadius + 32.0f;
                        if (fDisToSegment < fTotalRadius * fTotalRadius)
                        {
                            // Item picked !!
                            m_bIsValid = false;
                            // The flag is cleared before scoring, so the pickup fires once and the
                            // next Tick takes the fade branch.
                            player.AddItemScore(this);
                            Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundPick, Location, Vector3.Forward, Vector3.Up);

                            // Effect of disappearing
                            VallaDor.UI.UIPickupItemEffect storageEffect = new VallaDor.UI.UIPickupItemEffect();
                            // Both effects start hidden at the item's world location and are
                            // handed to the in-game HUD.
                            storageEffect.TextureName1 = new VallaDor.Core.ResourceName("SampleGame.Dot");
                            storageEffect.TextureName2 = new VallaDor.Core.ResourceName("SampleGame.Dot");
                            storageEffect.WorldLocation = Location;
                            storageEffect.Visible = false;
                            storageEffect.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);

                            VallaDor.UI.UISmokeEffect SmokeEffect = new VallaDor.UI.UISmokeEffect(4);
                            SmokeEffect.TextureName = new VallaDor.Core.ResourceName("SampleGame.smoke_2x2");
                            SmokeEffect.WorldLocation = Location;
                            SmokeEffect.Visible = false;
                            SmokeEffect.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
                            SmokeEffect.LifeTime = 1.5f;

                            SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
                            UISceneInGameHUD gameHUD = gameInfo.GameHUD;

                            gameHUD.AddUIObject(SmokeEffect);
                            gameHUD.AddUIObject(storageEffect);
                        }
                    }
                }
                else
                {
                    // Taken items hide each frame while the light loses one brightness unit per
                    // second. From 1 it goes dark in about a second, and the else clamps any
                    // negative overshoot to 0.
                    Hidden = true;

                    // Fade down
                    if (m_LightComponent.Brightness > 0.0f)
                    {
                        m_LightComponent.Brightness -= fDeltaSeconds;
                    }
                    else
                    {
                        m_LightComponent.Brightness = 0.0f;
                    }
                }
            }
        }
    }
}
