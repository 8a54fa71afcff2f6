/*
 * A piston mesh driven by a four-state cycle in Tick. RAISED waits PistonFrequency seconds,
 * FALLING moves down until PistonMaxLength or a collision, FALLED waits again, and RAISING climbs
 * back by the distance fallen. m_fDistanceFalled tracks the depth, so raising returns exactly to
 * the starting height. BeginState runs on each state entry: it resets the idle timer, plays a
 * looping sound while the piston moves, and stops the sound at rest. On FALLED it also plays an
 * impact sound and shakes player 0's camera, scaled by distance. Disabling the piston only keeps
 * it from leaving RAISED; a cycle already under way completes.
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
using VallaDor.Sequences;

namespace SampleGame
{
    /// <summary>
    /// Elemento Pistón con un impacto cíclico.
    /// </summary>
    public class PistonActor : StaticMeshActor
    {
        /// <summary>
        /// Seconds of idle time at each end of the stroke, used as a wait and not as a rate.
        /// </summary>
        protected float m_fPistonFrequency = 1;    //Tiempo de espera entre ciclos
        protected float m_fPistonMaxLength = 256;     //Profundidad máxima de pistón
        protected float m_fPistonFallSpeed = 700;     //Velocidad de bajada
        /// <summary>
        /// Counted down before any state logic runs, so the piston stays frozen in its current
        /// state until it reaches zero.
        /// </summary>
        protected float m_fPistonInitialDelay;      //Retraso antes de empezar
        /// <summary>
        /// A value of -1 means no loop is playing; Dispose and every state entry stop this id
        /// before it is replaced.
        /// </summary>
        protected int m_iLoopSoundId = -1;
        /// <summary>
        /// Current depth below the raised position, kept between 0 and m_fPistonMaxLength by the
        /// clamps in the fall and raise updates.
        /// </summary>
        protected float m_fDistanceFalled;
        protected float m_fIdleTime;
        protected bool m_bIsEnabled = true;

        public bool PistonEnabled
        {
            get { return m_bIsEnabled; }
            set { m_bIsEnabled = value; }
        }
        public float PistonFrequency
        {
            get { return m_fPistonFrequency; }
            set { m_fPistonFrequency = value; }
        }
        public float PistonMaxLength
        {
            get { return m_fPistonMaxLength; }
            set { m_fPistonMaxLength = value; }
        }
        public float PistonFallSpeed
        {
            get { return m_fPistonFallSpeed; }
            set { m_fPistonFallSpeed = value; }
        }
        public float PistonInitialDelay
        {
            get { return m_fPistonInitialDelay; }
            set { m_fPistonInitialDelay = value; }
        }

        public PistonActor()
            : base()
        { }


        public PistonActor(int id)
            : base(id)
        { }


        public override void Dispose()
        {
            Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
            m_iLoopSoundId = -1;
            base.Dispose();
        }

        /// <summary>
        /// Inicializa los valores por defecto del objeto.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            m_bStatic = false;
            // Starts raised, so the first cycle begins with an idle wait and then a fall.
            GotoState(EName.NAME_RAISED);
        }

        public override void Tick(TimeSpan DeltaTime)
        {
            // The delay and idle timers are scaled by InvTimeDilatation, while fall and raise
            // movement use the raw DeltaTime.
            if (m_fPistonInitialDelay > 0.0f)
                m_fPistonInitialDelay -= (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;
            else if (m_CurrentStateName == EName.NAME_FALLING)
                UpdatePistonFall((float)DeltaTime.TotalSeconds);
            else if (m_CurrentStateName == EName.NAME_FALLED)
            {
                m_fIdleTime += (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;
                // The idle timer counts on from FALLED entry; BeginState zeroes it only on
                // entering FALLED or RAISED.
                if (m_fIdleTime >= m_fPistonFrequency)
                    GotoState(EName.NAME_RAISING);
            }
            else if (m_CurrentStateName == EName.NAME_RAISING)
                UpdatePistonRaise((float)DeltaTime.TotalSeconds);
            else if (m_CurrentStateName == EName.NAME_RAISED && m_bIsEnabled)
            {
                m_fIdleTime += (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;
                if (m_fIdleTime >= m_fPistonFrequency)
                    GotoState(EName.NAME_FALLING);
            }

            // The base Tick runs after the piston logic, so a GotoState made above is already in
            // effect when it runs.
            base.Tick(DeltaTime);
        }

        protected override void BeginState(EName prevState)
        {
            base.BeginState(prevState);

            if (m_CurrentStateName == EName.NAME_FALLED)
            {
                // Stops the movement loop before the impact sound and shake in DoHit.
                Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
                m_iLoopSoundId = -1;

                m_fIdleTime = 0;   //Resetear el tiempo ocioso
                DoHit();
            }
            else if (m_CurrentStateName == EName.NAME_RAISED)
            {
                m_fIdleTime = 0;   //Resetear el tiempo ocioso
                Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
                m_iLoopSoundId = -1;
            }
            else if (m_CurrentStateName == EName.NAME_FALLING || m_CurrentStateName == EName.NAME_RAISING)
            {
                Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
                m_iLoopSoundId = Engine.Instance.AudioMgr.PlayActorCue("Piston_LOOP", this);
            }
        }
        
        private void UpdatePistonFall(float fDeltaSeconds)
        {
            float fMinTime = 0;
            CollisionComponent hitComp = null;

            float fSpeed = m_fPistonFallSpeed * fDeltaSeconds;

            // Clamps the last step so the depth never passes the maximum. Example: max 256, fallen
            // 250, speed 700 at 1/60 s gives a step of 11.67, which is cut to 6 and ends the fall.
            if (fSpeed + m_fDistanceFalled >= m_fPistonMaxLength)
            {
                fSpeed = m_fPistonMaxLength - m_fDistanceFalled;
                GotoState(EName.NAME_FALLED);
            }

            if (fSpeed > 0)
            {
                Vector3 delta = -Vector3.Up * fSpeed;
                // Sweeps the collision component along the step. fMinTime is used as the distance
                // that can be covered before contact, and the piston stops flush against whatever
                // it hits.
                hitComp = Level.World.TraceComponent(CollisionComponent, delta, true, false, out fMinTime);
                if (hitComp != null)
                {
                    m_fDistanceFalled += fMinTime;
                    Location += -Vector3.Up * fMinTime;
                    GotoState(EName.NAME_FALLED);
                }
                else
                {
                    Location += delta;
                    m_fDistanceFalled += fSpeed;
                }
            }
        }

        private void UpdatePistonRaise(float fDeltaSeconds)
        {
            float fSpeed = m_fPistonFallSpeed * fDeltaSeconds;

            // Example: fallen 10, step 11.67; the step is cut to 10, so the depth ends at exactly
            // 0 and the piston returns to RAISED.
            if (m_fDistanceFalled - fSpeed <= 0.0f)
            {
                fSpeed = m_fDistanceFalled;
                GotoState(EName.NAME_RAISED);
            }

            Location += Vector3.Up * fSpeed;
            m_fDistanceFalled -= fSpeed;
        }

        private void DoHit()
        {
            SamplePlayerController player = (SamplePlayerController)Level.World.GetPlayer(0);

            Engine.Instance.AudioMgr.PlayPositionedCue("Piston_Impacto", Location, Vector3.Forward, Vector3.Up);
            if (player != null && player.Pawn != null)
            {
                // This placeholder is overwritten by the out argument of TryGetValue below.
                LocalPlayer lp = new LocalPlayer();
                // Pawn is read before the local-player check; a player with no pawn gets no
                // shake.
                float fDistance = (Location - player.Pawn.Location).Length();
                if (Level.World.LocalPlayers.TryGetValue(player, out lp))
                {
                    CameraModifier_Shake preset = new CameraModifier_Shake();
                    // Linear falloff: at distance 0 the shake is full, at 750 it is half, and at
                    // 1500 or more it is scaled to nothing.
                    float fMultiplier = 1.0f - MathHelper.Clamp(fDistance / 1500f, 0f, 1f);
                    preset.FOVAmplitude *= fMultiplier;
                    preset.FOVFrequency *= fMultiplier;
                    preset.LocAmplitude *= fMultiplier;
                    preset.LocFrequency *= fMultiplier;
                    preset.RotAmplitude *= fMultiplier;
                    preset.RotFrequency *= fMultiplier;

                    lp.View.Camera.AddCameraModifier(preset);
                }
            }
        }
    }
}
