/*
 * Robot pawn driven by a BomberAIController that, during play, eases its Y position toward 304
 * units above player 0's pawn and bobs along Y on a sine wave. Whenever it is in any state other
 * than idle, a 1.5 second timer runs out and sends it back to idle, playing the "Salto01" cue.
 */
using System;
using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;
using VallaDor.Math;
using Microsoft.Xna.Framework;

namespace SampleGame
{
    public class BomberRobotPawn : BaseRobotPawn
    {
        protected bool m_bCanThrowBombs = true;
        public bool CanThrowBombs
        {
            get { return m_bCanThrowBombs; }
            set { m_bCanThrowBombs = value; }
        }
        protected float m_fHoverSinOffset = 0.0f;
        protected float m_fHoverOffset = 0.0f;

        protected float m_fTimeToIdle = 0.0f;

        public BomberRobotPawn()
        { }

        public BomberRobotPawn(int id)
            : base(id)
        { }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            Physics = EPhysics.PHYS_Moving;
            m_fAirDampingFactor = 0.0f;
            m_fAccelRate = 600;

            m_bSpawnDefaultController = true;            
            m_DefaultControllerClass = typeof(BomberAIController);

            GotoState(EName.NAME_IDLE);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();
            m_fUpdatePhysicsDistanceSq = 0.0f;
            TurnOn();
        }

        public override void Tick(System.TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            if (!Engine.Instance.IsEditor)
            {
                SamplePlayerController PlayerC = (SamplePlayerController)m_Level.World.GetPlayer(0);

                // The lerp amount is 2 times the frame time, so at 60 frames per second about 3.3%
                // of the remaining gap is closed each frame; the cast expects player 0 to be a
                // SamplePlayerController with a pawn.
                float lerpY = MathHelper.Lerp(Location.Y, PlayerC.Pawn.Location.Y + 304.0f, 2.0f * (float)DeltaTime.TotalSeconds);
                Location = new Vector3(Location.X, lerpY, Location.Z);

                // The phase grows by 2.5 radians per second, giving one bob roughly every 2.5
                // seconds.
                m_fHoverSinOffset += (float)DeltaTime.TotalSeconds * 2.5f;
                float newHoverOffset = 16.0f * (float)System.Math.Sin(m_fHoverSinOffset);
                // Only the change from last frame's offset is applied, so the 16 unit bob stays
                // centered and does not drift away from the lerped height.
                Location += Vector3.Up * (newHoverOffset - m_fHoverOffset);

                m_fHoverOffset = newHoverOffset;

                if (!IsInState(EName.NAME_IDLE))
                {
                    // While idle the else branch keeps resetting the timer to 1.5, so any other
                    // state lasts 1.5 seconds from its start.
                    m_fTimeToIdle -= (float)DeltaTime.TotalSeconds;
                    if (m_fTimeToIdle <= 0.0f)
                    {
                        m_fTimeToIdle = 0.0f;
                        GotoState(EName.NAME_IDLE);
                        Engine.Instance.AudioMgr.PlayActorCue("Salto01", this);
                    }
                }
                else
                    m_fTimeToIdle = 1.5f;
            }
        }
    }
}
