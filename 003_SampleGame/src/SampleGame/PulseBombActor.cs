/*
 * A grabbable bomb that, once activated, counts down SecsToExplode seconds. During the countdown
 * it beeps faster and faster, flashes an emissive red on its mesh, and can show an on-screen
 * number above itself. It moves from DEACTIVATED through ActivateBomb to ON, and Explode puts it
 * in DEAD. Explode hides the bomb and turns off its collision. It shakes player 0's camera, adds a
 * screen shock wave and spawns smoke, ring and explosion UI effects. Every non-bomber robot within
 * PulseRadius is then killed or deactivated, and idle or ticking bombs nearby are triggered with a
 * delay that grows with distance. Die is overridden to explode, so the base class's crushing and
 * kill-on-push paths also detonate it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Core;
using VallaDor.CameraModifiers;
using VallaDor.Materials;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using VallaDor.Objects.Components;
using VallaDor.UI;
using VallaDor.Sequences;

namespace SampleGame
{
    /// <summary>
    /// Granada detonante por pulso electromagnético
    /// </summary>
    public class PulseBombActor : GrabableItemActor
    {
        /// <summary>
        /// 4 * 64 = 256 units. It is compared squared against squared distances from the pulse
        /// origin.
        /// </summary>
        protected float m_fPulseRadius = 4 * 64;         //Radio del pulso electromagnético

        /// <summary>
        /// Seconds since activation, scaled by InvTimeDilatation and compared with
        /// m_fTimeToExplode.
        /// </summary>
        protected float m_fElapsedSecs;                 //Segundos transcurridos
        protected float m_fTimeToExplode = 4;             //Segundos que espera hasta detonar              
        protected Vector3 m_InteractIconOffset = Vector3.Zero;        //Posición relativa del icono de interactuar

        /// <summary>
        /// A single parameter instance is added to every mesh part in PostBeginPlay, so setting its
        /// Color recolours all parts at once.
        /// </summary>
        protected MaterialParameterColor m_LightColorParameter = new MaterialParameterColor();

        /// <summary>
        /// Created lazily by ActivateBomb and added to the game HUD. Dispose removes and disposes
        /// it; Explode disposes it.
        /// </summary>
        protected UITextureFontLabel m_LblCountdown;
        protected bool m_bShowLabel = true;

        protected string m_SoundBeep = "Granada_Beep";          //Sonido del pitido cuando se activa
        protected string m_SoundExplode = "Granada_Explo";      //Sonido de la explosión

        /// <summary>
        /// Phase fed into |cos|, advanced faster as the countdown nears zero.
        /// </summary>
        protected float m_fLightSinOffset;                      //Desfase del parpadeo del ciclo sinusoidal
        /// <summary>
        /// Despite the name, this holds the seconds accumulated since the last beep, compared
        /// against the current beep interval.
        /// </summary>
        protected float m_fBeepFreq;                            //Frecuencia del pitido cuando se ha activado

        /// <summary>
        /// Physics mode from the previous tick, used to detect landing.
        /// </summary>
        protected EPhysics m_eOldPhysics;

        /// <summary>
        /// Radio del pulso electromagnético
        /// </summary>
        public float PulseRadius
        {
            get { return m_fPulseRadius; }
            set { m_fPulseRadius = value; }
        }

        /// <summary>
        /// Segundos que espera hasta detonar
        /// </summary>
        public float SecsToExplode
        {
            get { return m_fTimeToExplode; }
            set { m_fTimeToExplode = value; }
        }

        /// <summary>
        /// Posición relativa del icono de interactuar
        /// </summary>
        public Vector3 InteractIconOffset
        {
            get { return m_InteractIconOffset; }
            set { m_InteractIconOffset = value; }
        }

        /// <summary>
        /// Nombre del sonido pitido cuando se activa.
        /// </summary>
        public string SoundBeep
        {
            get { return m_SoundBeep; }
            set { m_SoundBeep = value; }
        }

        /// <summary>
        /// Nombre del sonido de la explosión.
        /// </summary>
        public string SoundExplode
        {
            get { return m_SoundExplode; }
            set { m_SoundExplode = value; }
        }

        /// <summary>
        /// Indica si se debe mostrar cuenta atrás en pantalla.
        /// </summary>
        public bool ShowLabel
        {
            get { return m_bShowLabel; }
            set { m_bShowLabel = value; }
        }

        public PulseBombActor()
            : base()
        { }


        public PulseBombActor(int id)
            : base(id)
        { }


        public override void Dispose()
        {
            if (m_LblCountdown != null)
            {
                ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD.RemoveUIObject(m_LblCountdown);
                m_LblCountdown.Dispose();
                m_LblCountdown = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Inicializa los valores por defecto del objeto.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Replaces the base cylinder height of 128 with a shorter 90 to fit the bomb.
            m_CylinderComponent.CylinderHeight = 90;
            m_CylinderComponent.CylinderRadius = 32;

            m_InteractIconOffset = new Vector3(0, 128, 0);  //El icono de interacción se pintará 128 unidades por encima del objeto
            // Starts DEACTIVATED, the only state from which ActivateBomb arms it and CanInteract
            // returns true.
            GotoState(EName.NAME_DEACTIVATED);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            m_LightColorParameter.Enabled = true;
            m_LightColorParameter.Color = Color.Black;
            m_LightColorParameter.PropertyName = "EmissiveColor";
            // One entry per mesh part, so the mesh must already be loaded when play begins.
            for (int i = 0; i < Mesh.Mesh.Parts.Count; ++i)
                Mesh.AddMaterialParameter(m_LightColorParameter, i);
        }

        /// <summary>
        /// Función Tick.
        /// </summary>
        public override void Tick(TimeSpan DeltaTime)
        {
            //Llamada a la implementación de la clase base  (para la gestión de estados)
            base.Tick(DeltaTime);

            if (IsInState(EName.NAME_ON))
            {
                float fElapsedSecs = (float)DeltaTime.TotalSeconds;
                m_fElapsedSecs += fElapsedSecs * Engine.Instance.InvTimeDilatation;
                // Truncates toward zero. Example: 4 - 1.3 = 2.7 gives 2, so the label reads 3
                // while 3.x seconds remain and 0 during the final second.
                int iSecs = (int)(m_fTimeToExplode - m_fElapsedSecs);

                // The label is drawn only when it has been attached to a scene that has a view.
                bool bDrawUI = m_bShowLabel && m_LblCountdown != null && m_LblCountdown.OwnerScene != null;
                if (bDrawUI && m_LblCountdown.OwnerScene.OwnerView != null)
                {
                    // Projects a point 32 units above the top of the cylinder into screen space to
                    // place the label.
                    Vector3 screenPos = m_LblCountdown.OwnerScene.OwnerView.ProjectWorldLocation(Mesh.WorldMatrix.Translation + Vector3.Up * (m_CylinderComponent.CylinderHeight + 32));
                    m_LblCountdown.Visible = true;
                    m_LblCountdown.Location = new Vector2(screenPos.X, screenPos.Y);
                    m_LblCountdown.Caption = iSecs.ToString();
                }

                //Parpadeo
                if (iSecs >= 3)
                {
                    m_fLightSinOffset += 5.0f * fElapsedSecs;
                    if (bDrawUI)
                        m_LblCountdown.Color = Color.Yellow;
                }
                else
                {
                    m_fLightSinOffset += 15.0f * fElapsedSecs;
                    if (bDrawUI)
                        m_LblCountdown.Color = Color.Red;
                }

                //Aumentar frecuencia del pitido (max. 10x)
                float fBeepFreq = MathHelper.Clamp((m_fTimeToExplode - m_fElapsedSecs) * 0.25f, 0.1f, 1.0f);
                // The beep timer uses raw DeltaTime, while the countdown itself is scaled by time
                // dilation.
                m_fBeepFreq += fElapsedSecs;
                if (m_fBeepFreq >= fBeepFreq)
                {
                    m_fBeepFreq = 0.0f;
                    Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundBeep, Location, Vector3.Forward, Vector3.Up);
                }

                // |cos| goes from full red to black and back every π radians of phase, which is
                // about 0.63 s at 5 rad/s and 0.21 s at 15 rad/s.
                Vector3 lightColor = Color.Red.ToVector3() * (float)Math.Abs(Math.Cos(m_fLightSinOffset));
                m_LightColorParameter.Color = new Color(lightColor.X, lightColor.Y, lightColor.Z);

                //Detonar
                if (m_fElapsedSecs >= m_fTimeToExplode)
                    Explode();
            }
            else
            {
                // Any state other than ON resets the flash phase and keeps the light black.
                m_fLightSinOffset = 0;
                m_LightColorParameter.Color = Color.Black;
            }

            //Sonido al caer, cuando se ha menester
            if (m_eOldPhysics == EPhysics.PHYS_Falling && Physics == EPhysics.PHYS_Walking)
                Engine.Instance.AudioMgr.PlayPositionedCue("Caida", Location, Vector3.Forward, Vector3.Up);
            m_eOldPhysics = Physics;
        }

        public override void Die()
        {
            // Replaces the fling-away death of the base class with an immediate explosion.
            Explode();
        }

        public void ActivateBomb()
        {
            // Only a DEACTIVATED bomb resets its timers and arms. Calling this while ON leaves the
            // countdown running, and only the label step below can still act.
            if (IsInState(EName.NAME_DEACTIVATED))
            {
                m_fElapsedSecs = 0;
                m_fLightSinOffset = 0;
                GotoState(EName.NAME_ON);

                Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundBeep, Location, Vector3.Forward, Vector3.Up);
            }

            // Chain activation sets ShowLabel to false first, so bombs triggered by another pulse
            // never create a label.
            if (m_LblCountdown == null && m_bShowLabel)
            {
                m_LblCountdown = new UITextureFontLabel();
                m_LblCountdown.Scale = 0.7f;
                m_LblCountdown.CenterText = true;
                m_LblCountdown.Visible = false;
                ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD.AddUIObject(m_LblCountdown);
            }
        }

        private void Explode()
        {
            if (m_LblCountdown != null)
            {
                m_LblCountdown.Dispose();
                m_LblCountdown = null;
            }

            Mesh.HiddenGame = true;
            Physics = EPhysics.PHYS_None;
            CollisionComponent.CollisionType = CollisionComponent.ECollisionType.NoCollision;

            // The pulse starts at mid-height of the cylinder; the effect range and the chained
            // bomb delays are measured from here.
            Vector3 pulseOrigin = Location + Vector3.Up * (m_CylinderComponent.CylinderHeight * 0.5f);

            //Camera Shake
            LocalPlayer lp = new LocalPlayer();
            PlayerController playerController = Level.World.GetPlayer(0);
            if (Level.World.LocalPlayers.TryGetValue(playerController, out lp))
            {
                //IMPORTANT: Scale all shake values by world distance from impact location
                float fDistance = (playerController.Pawn.Location - Location).Length();
                // Camera shake falls off linearly to zero at 2250 units; at 1125 units every value
                // is halved.
                float fDistanceMultiplier = 1.0f - MathHelper.Clamp(fDistance / 2250f, 0f, 1.0f);

                CameraModifier_Shake camShake = new CameraModifier_Shake();
                camShake.LocAmplitude = new Vector3(0f, 14f, 18f) * fDistanceMultiplier;
                camShake.LocFrequency = new Vector3(2f, 20f, 40f) * fDistanceMultiplier;
                camShake.RotAmplitude = new Vector3(MathHelper.ToRadians(4.0f), MathHelper.ToRadians(4.0f), MathHelper.ToRadians(6.0f)) * fDistanceMultiplier;
                camShake.RotFrequency = new Vector3(MathHelper.ToRadians(200.0f), MathHelper.ToRadians(200.0f), MathHelper.ToRadians(400.0f)) * fDistanceMultiplier;
                camShake.FOVAmplitude = MathHelper.ToRadians(5f) * fDistanceMultiplier;
                camShake.FOVFrequency = MathHelper.ToRadians(10f) * fDistanceMultiplier;

                lp.View.Camera.AddCameraModifier(camShake);

                Vector3 projPos = lp.View.ProjectWorldLocation(pulseOrigin);
                // The shock wave takes normalized screen coordinates, so the projected pixel
                // position is divided by the view size.
                lp.View.AddShockWaveEffect(projPos.X / (float)lp.View.Width, projPos.Y / (float)lp.View.Height, 0.6f);
            }

            Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundExplode, Location, Vector3.Forward, Vector3.Up);

            UISceneInGameHUD gameScene = ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD;

            //Efecto de humo
            if (gameScene != null)
            {
                UISmokeEffect smokeEffect = new UISmokeEffect(4);
                smokeEffect.TextureName = new ResourceName("SampleGame.smoke_2x2");
                smokeEffect.WorldLocation = Location + Vector3.Up * 64;
                smokeEffect.Visible = false;   //Visible cuando se cambie estado a activo
                smokeEffect.Color = Color.Gray;
                smokeEffect.LifeTime = 2f;
                smokeEffect.ScaleRate = 0.8f;
                smokeEffect.RotationSpeed = 5f;
                gameScene.AddUIObject(smokeEffect);

                UIRingEffect ringEffect = new UIRingEffect();
                ringEffect.TextureName = new ResourceName("SampleGame.ring");
                ringEffect.WorldLocation = Location + Vector3.Up * 64;
                ringEffect.Visible = false;   //Visible cuando se cambie estado a activo
                ringEffect.StartColor = new Color(116, 107, 242, 255);
                ringEffect.EndColor = new Color(0, 0, 255, 0);
                ringEffect.InitialScale = 0.1f;
                ringEffect.EndScale = 8f;
                ringEffect.LifeTime = 1.5f;
                gameScene.AddUIObject(ringEffect);

                UIExplo01Effect exploEffect = new UIExplo01Effect();
                exploEffect.TextureName = new ResourceName("SampleGame.exp02");
                exploEffect.WorldLocation = Location + Vector3.Up * 64;
                exploEffect.Visible = false;   //Visible cuando se cambie estado a activo
                exploEffect.Color = Color.White;
                exploEffect.Scale = 3f;
                exploEffect.FrameCount = 12;
                exploEffect.FrameTime = 0.6f;
                gameScene.AddUIObject(exploEffect);
            }

            // Entering DEAD before scanning the actors means this bomb no longer counts as
            // DEACTIVATED or ON, so it never re-triggers itself in the loop.
            GotoState(EName.NAME_DEAD);

            SamplePlayerController playerCtlr = (SamplePlayerController)Level.World.GetPlayer(0);
            foreach (Actor actor in Level.World.Actors.Values)
            {
                //Matar a los robots y desactivar a los robots
                if (actor is BaseRobotPawn)
                {
                    BaseRobotPawn pawn = (BaseRobotPawn)actor;
                    // Bomber robots and robots that are already deactivated are skipped. A robot's
                    // centre is taken as 64 units above its location.
                    if (!pawn.IsDeactivated() && !(pawn is BomberRobotPawn))
                    {
                        Vector3 robotCenter = pawn.Location + Vector3.Up * 64.0f;
                        if (Vector3.DistanceSquared(pulseOrigin, robotCenter) <= m_fPulseRadius * m_fPulseRadius)
                        {
                            // A human-controlled robot dies; an AI robot adds to player 0's score
                            // and has its controller deactivated.
                            if (pawn.IsHumanControlled())
                                pawn.Die();
                            else
                            {
                                playerCtlr.AddScore(pawn);
                                pawn.Controller.GotoState(EName.NAME_DEACTIVATED);
                            }
                        }
                    }
                }
                else if (actor is PulseBombActor)
                {
                    PulseBombActor bomb = (PulseBombActor)actor;
                    // Only bombs that are idle or counting down are affected; dead bombs are
                    // skipped.
                    if (actor.IsInState(EName.NAME_DEACTIVATED) || actor.IsInState(EName.NAME_ON))
                    {
                        Vector3 bombCenter = bomb.Location + Vector3.Up * (bomb.m_CylinderComponent.CylinderHeight * 0.5f);
                        if (Vector3.DistanceSquared(pulseOrigin, bombCenter) <= m_fPulseRadius * m_fPulseRadius)
                        {
                            // Set before ActivateBomb so no countdown label is created for the
                            // chained bomb.
                            bomb.ShowLabel = false;
                            // Delay = distance / 250. A bomb 200 units away goes off 0.8 s later,
                            // and the 256 radius caps the delay at about 1 s. For a bomb already
                            // ON this moves its deadline, and if its elapsed time already exceeds
                            // the new value it explodes on its next tick.
                            bomb.SecsToExplode = Vector3.Distance(pulseOrigin, bombCenter) / 250.0f;
                            bomb.ActivateBomb();
                        }
                    }
                }
            }

            // Deletion is requested last, after the effects and the actor scan have used this
            // bomb's location.
            MarkForDelete();
        }

        public bool CanInteract()
        {
            // Interaction is possible only before the bomb has been armed.
            return IsInState(EName.NAME_DEACTIVATED);
        }

        public override bool CanPushActor(Actor actorToPush)
        {
            bool bCanPush = base.CanPushActor(actorToPush);
            // A bomb never pushes any grabbable item, including other bombs.
            if (bCanPush && actorToPush is GrabableItemActor)
                bCanPush = false;
            return bCanPush;
        }
    }
}
