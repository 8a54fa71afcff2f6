/*
 * Controls a robot pawn, or a vagon while driving, for the local player. Each Tick advances an
 * optional level timer and eases the camera offset. In the driving state it only reads jump input.
 * Otherwise it animates any held actor, resolves stomps and deadly contacts with robots and saws,
 * and rescans the world for the nearest transfer, grab, contextual and camera-shake candidates.
 * The input handlers act on those candidate fields, so they always see the latest scan. Grabbing
 * and releasing each run as a 0.25 s blend that m_fGrabTime and m_bReleaseGrabbed drive across
 * frames, and UpdateCamera follows a lagged, optionally clamped target point.
 */
#region References
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;
using VallaDor.Math;
using VallaDor.CameraModifiers;
using VallaDor.UI;
#endregion

namespace SampleGame
{
/// <summary>
/// Relies on the possessed pawn being a BaseRobotPawn outside the driving state, and a VagonPawn
/// while driving; several casts below assume this.
/// </summary>
public class SamplePlayerController : PlayerController
{
    #region Member Variables
    // Camera
    protected Vector3 m_CurrentTargetLocation = Vector3.Zero;
    /// <summary>
    /// Last non-zero horizontal movement direction. The walking input reuses it while the stick is
    /// idle, so the pawn keeps its facing; Posses and Teleport seed it from a rotation.
    /// </summary>
    protected Vector3 m_LastDirection = Vector3.Zero;
    /// <summary>
    /// Pawn velocity saved at the end of the previous Tick. Comparing it with the current velocity
    /// detects the first frame on which horizontal motion stops.
    /// </summary>
    protected Vector3 m_LastVelocity = Vector3.Zero;
    /// <summary>
    /// Offset applied right now. Each Tick eases it toward m_TargetCameraOffset, so a new
    /// CameraOffset value takes effect gradually.
    /// </summary>
    private Vector3 m_CameraOffset = Vector3.Zero;
    /// <summary>
    /// Offset requested through the CameraOffset property. The getter returns this target, not the
    /// offset currently applied.
    /// </summary>
    private Vector3 m_TargetCameraOffset = Vector3.Zero;
    /// <summary>
    /// Clamp range for the camera target's X, with X as the minimum and Y as the maximum. It only
    /// applies while m_bLimitCameraXRange is true.
    /// </summary>
    private Vector2 m_CameraXRange = Vector2.Zero;
    /// <summary>
    /// Clamp range for the camera target's Y, laid out as (min, max) like the X range.
    /// </summary>
    private Vector2 m_CameraYRange = Vector2.Zero;
    /// <summary>
    /// One-shot request to snap the camera instead of easing it. PostBeginPlay and Teleport set it,
    /// and UpdateCamera clears it after one snap.
    /// </summary>
    private bool m_bResetCamera = false;
    private bool m_bLimitCameraXRange = false;
    private bool m_bLimitCameraYRange = false;
    /// <summary>
    /// Camera position from the last UpdateCamera call, stored for readers of CameraLocation.
    /// </summary>
    private Vector3 m_CameraLocation = Vector3.Zero;
    private Quaternion m_CameraRotation = Quaternion.Identity;

    // Grab control
    protected Vector3 m_SocketRelativeLocation = Vector3.Zero;
    /// <summary>
    /// Socket bone rotation relative to the pawn, captured alongside the location when a release
    /// starts.
    /// </summary>
    protected Quaternion m_SocketRelativeRotation = Quaternion.Identity;
    /// <summary>
    /// Offset of the pawn's own mesh. During the release blend it is eased toward zero and written
    /// to Pawn.Mesh.Location.
    /// </summary>
    protected Vector3 m_PlayerOffset = Vector3.Zero;
    /// <summary>
    /// Rebuilt every Tick. When several grabbable actors are in range, the last one met in world
    /// enumeration order wins, not the nearest.
    /// </summary>
    protected Actor m_GrabCandidate = null;
    /// <summary>
    /// Actor being held or being let go. It stays non-null through the 0.25 s release blend, which
    /// is why IsGrabing also checks m_bReleaseGrabbed.
    /// </summary>
    protected Actor m_GrabbedActor = null;
    /// <summary>
    /// Seconds since the current grab or release began. GrabRobot, GrabItem and
    /// ReleaseGrabbedObject reset it to 0, and the blends compare it with 0.25.
    /// </summary>
    protected float m_fGrabTime = 0.0f;
    /// <summary>
    /// True while a release blend runs. It is not cleared when the blend ends, but the next grab
    /// resets it to false.
    /// </summary>
    protected bool m_bReleaseGrabbed = false;

    // TRANSFORM ROBOTS
    protected bool m_bPressedTransfer = false;
    /// <summary>
    /// Nearest alive, deactivated robot within 384 units that lies in the pawn's view cone. It is
    /// recomputed every Tick.
    /// </summary>
    protected BaseRobotPawn m_TransferCandidate = null;

    // CONTEXTUAL ACTIONS
    protected Actor m_ContextualTarget = null;
    protected bool m_bPressedContextualAction = false;
    /// <summary>
    /// World position where the interaction icon is drawn: the target location plus its
    /// InteractIconOffset.
    /// </summary>
    protected Vector3 m_ContextualTargetIconLocation = Vector3.Zero;
    /// <summary>
    /// Prompt text for the contextual target, such as "Activate" or "Open door".
    /// </summary>
    protected string m_ContextualString = "";

    // Timer
    protected bool m_bStartLevelTimer = false;
    /// <summary>
    /// Accumulated level time, also copied to SampleGameInfo.CurrentTime each frame the timer runs.
    /// </summary>
    protected TimeSpan m_CurrentLevelTime = TimeSpan.Zero;
    /// <summary>
    /// Time of the last AddScore call, even if that kill scored nothing. A kill within 1 s of it
    /// scores double.
    /// </summary>
    protected DateTime m_LastScoreTime = DateTime.Now;

    // Jump
    protected bool m_bPressedJump = false;

    // Special action
    protected bool m_bPressedSpecialAction = false;
    protected float m_fCameraShakeFadeTime = 0.0f;
    /// <summary>
    /// Continuous shake modifier. PostBeginPlay creates it with zero strength, Posses adds it to
    /// the local camera, Unposses removes it, and UpdateCameraShake drives its strength.
    /// </summary>
    protected CameraModifier_ContinousShake m_CameraShake;
    #endregion

    #region Properties
    /// <summary>
    /// Read by the walking input when X is released; valid only as of the latest Tick scan.
    /// </summary>
    public BaseRobotPawn TransferCandidate
    {
        get { return m_TransferCandidate; }
    }

    public Actor GrabCandidate
    {
        get { return m_GrabCandidate; }
    }

    public Actor GrabbedActor
    {
        get { return m_GrabbedActor; }
    }

    public Actor ContextualTarget
    {
        get { return m_ContextualTarget; }
    }

    public Vector3 ContextualTargetIconLocation
    {
        get { return m_ContextualTargetIconLocation; }
    }

    public string ContextualString
    {
        get { return m_ContextualString; }
    }

    /// <summary>
    /// The getter returns the requested target, not the eased value currently in use.
    /// </summary>
    public Vector3 CameraOffset
    {
        get { return m_TargetCameraOffset; }
        set { m_TargetCameraOffset = value; }
    }

    /// <summary>
    /// Enables clamping of the camera target's X to CameraXRange.
    /// </summary>
    public bool CameraXRangeEnabled
    {
        get { return m_bLimitCameraXRange; }
        set { m_bLimitCameraXRange = value; }
    }

    /// <summary>
    /// Enables clamping of the camera target's Y to CameraYRange.
    /// </summary>
    public bool CameraYRangeEnabled
    {
        get { return m_bLimitCameraYRange; }
        set { m_bLimitCameraYRange = value; }
    }

    public Vector2 CameraXRange
    {
        get { return m_CameraXRange; }
        set { m_CameraXRange = value; }
    }

    public Vector2 CameraYRange
    {
        get { return m_CameraYRange; }
        set { m_CameraYRange = value; }
    }

    /// <summary>
    /// Last value UpdateCamera produced; it stays unchanged until UpdateCamera next runs.
    /// </summary>
    public Vector3 CameraLocation
    {
        get { return m_CameraLocation; }
    }

    public Quaternion CameraRotation
    {
        get { return m_CameraRotation; }
    }

    /// <summary>
    /// Level time scaled by InvTimeDilatation. It stays at its start value until StartLevelTimer is
    /// called.
    /// </summary>
    public TimeSpan CurrentLevelTime
    {
        get { return m_CurrentLevelTime; }
    }

    public bool IsLevelTimerStarted
    {
        get { return m_bStartLevelTimer; }
    }
    #endregion

    #region Playerctor
    /// <summary>
    /// Overrides the base camera defaults: the view aims 150 units above the target, is pitched by
    /// −6 degrees and sits 1000 units back. UpdateCamera reads all three values.
    /// </summary>
    public override void InitDefaultValues()
    {
        base.InitDefaultValues();

        m_fUpOffset = 150.0f;
        m_fCameraPitch = -6.0f;
        m_fDistanceToTarget = 1000.0f;
    }

    /// <summary>
    /// Builds the shake modifier with location amplitudes in world units and rotation amplitudes
    /// converted from degrees to radians. ShakePct starts at 0, so nothing shakes until
    /// UpdateCameraShake raises it. The camera reset makes the first UpdateCamera call snap into
    /// place.
    /// </summary>
    public override void PostBeginPlay()
    {
        base.PostBeginPlay();

        m_CameraShake = new CameraModifier_ContinousShake();
        m_CameraShake.LocAmplitude = new Vector3( 0.0f, 3.5f, 4.5f );
        m_CameraShake.RotAmplitude = new Vector3( MathHelper.ToRadians( 0.5f ), MathHelper.ToRadians( 0.5f ), MathHelper.ToRadians( 0.75f ) );
        m_CameraShake.FOVAmplitude = 0.0f;
        m_CameraShake.ShakePct = 0.0f;

        m_bResetCamera = true;
    }

    /// <summary>
    /// Tears down the jetpack effect and its loop sound, then drops actor references before the
    /// base class disposes.
    /// </summary>
    public override void Dispose()
    {
        if ( m_JetpackEffect != null )
        {
            m_JetpackEffect.Dispose();
            m_JetpackEffect = null;
        }

        Engine.Instance.AudioMgr.StopSound( m_iJetpackLoopSoundId );
        // −1 marks "no loop playing", the same sentinel the jetpack code tests.
        m_iJetpackLoopSoundId = -1;

        m_GrabbedActor = null;
        m_TransferCandidate = null;

        base.Dispose();
    }
    #endregion

    #region Tick
    /// <summary>
    /// Order matters here. The base Tick runs first, then timer and camera easing, then either
    /// driving input or grab animation, optional walking input, collisions, the world scan and
    /// camera shake, in that order.
    /// </summary>
    public override void Tick( TimeSpan DeltaTime )
    {
        base.Tick( DeltaTime );

        // Update timer if needed
        if ( m_bStartLevelTimer )
        {
            // Delta time is multiplied by the engine's inverse time dilatation. For example, a
            // 0.008 s frame with a factor of 2 adds 0.016 s.
            m_CurrentLevelTime += TimeSpan.FromSeconds( DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation );
            ( ( SampleGameInfo )Engine.Instance.GameInfo ).CurrentTime = m_CurrentLevelTime;
        }

        // Eases by 1.5 × delta seconds per frame. At 60 fps that closes about 2.5 % of the
        // remaining gap each frame.
        m_CameraOffset = Vector3.Lerp( m_CameraOffset, m_TargetCameraOffset, ( float )DeltaTime.TotalSeconds * 1.5f );

        // While driving, only jump input runs. Grab updates, collision checks, candidate scans,
        // camera shake and the fall-death check are all skipped.
        if ( m_CurrentStateName == EName.NAME_PLAYERDRIVING )
        {
            // Update driving vagon
            if ( m_bInputEnabled )
            {
                PlayerDriving_ProcessInput( ( float )DeltaTime.TotalSeconds );

            }

        } else
        {
            // The held actor is updated before collisions and scans, so they see its position for
            // this frame.
            UpdateGrabbedActor( ( float )DeltaTime.TotalSeconds );

            // In the jumping state this Tick calls the walking input itself, so movement, jetpack,
            // grab and action buttons keep working in the air.
            if ( m_CurrentStateName == EName.NAME_JUMPING && m_bInputEnabled )
            {
                PlayerWalking_ProcessInput( ( float )DeltaTime.TotalSeconds );
            }

            if ( Pawn != null )
            {
                // Despite the name, this is the squared horizontal speed on the X/Z plane. The
                // voice cue plays only on the frame it drops to zero after having been non-zero.
                float fAccelLenSq = new Vector2( Pawn.LinearVelocity.X, Pawn.LinearVelocity.Z ).LengthSquared();
                float fLastAccelLenSq = new Vector2( m_LastVelocity.X, m_LastVelocity.Z ).LengthSquared();
                if ( fAccelLenSq <= 0.0f && fLastAccelLenSq > 0.0f )
                {
                    Engine.Instance.AudioMgr.PlayActorCue( "Robot_Voice", Pawn );
                }

                // Robot centers are taken 64 units above the actor origin, here and for other
                // robots below, so distance checks compare torso heights.
                Vector3 PlayerCenter = Pawn.Location + Vector3.Up * 64.0f;
                // Physics contacts. Only robots that still have a controller and are not
                // deactivated can stomp or kill here.
                foreach ( Actor OtherActor in Pawn.CollidingActors )
                {
                    if ( OtherActor is BaseRobotPawn )
                    {
                        BaseRobotPawn OtherRobot = ( BaseRobotPawn )OtherActor;
                        if ( OtherRobot.Controller != null && OtherRobot.IsDeactivated() == false )
                        {
                            // 1. Collide with the head: kill other robot
                            if ( ( Pawn.Location.Y > OtherRobot.Location.Y + 48.0f ) && ( OtherRobot is R2RobotPawn == false ) )
                            {
                                OtherRobot.Die();

                                // After a stomp the pawn bounces: vertical speed is forced to 650
                                // and physics switches to Jumping so the bounce is not cut short by
                                // walking physics on the same frame.
                                Vector3 NewVelocity = Pawn.LinearVelocity;
                                NewVelocity.Y = 650.0f;
                                Pawn.SetLinearVelocity( NewVelocity );
                                Pawn.Physics = Actor.EPhysics.PHYS_Jumping;

                                // Scoring happens after the robot is killed. AddScore may still
                                // award nothing if the game info rejects the kill.
                                AddScore( OtherRobot );
                            }

                            // 2. Collide with the body:
                            else
                            {
                                // 2.A. If we are grabbing a robot: kill us only when colliding against the face
                                if ( m_GrabbedActor != null )
                                {
                                    // If robot from the front, kill! otherwise, allow it to pass by!
                                    Vector3 VectorToRobot = OtherRobot.Location - Pawn.Location;
                                    VectorToRobot.Normalize();
                                    Matrix PawnWorldMatrix = Pawn.WorldMatrix;
                                    // The dot product is below 0.5 when the other robot lies more
                                    // than 60 degrees off the pawn's forward axis. In that case
                                    // the pawn dies; a robot inside that forward cone lets it
                                    // survive.
                                    if ( Vector3.Dot( PawnWorldMatrix.Forward, VectorToRobot ) < 0.5f )
                                    {
                                        Pawn.Die();
                                    }
                                }

                                // 2.B. If we are not grabbing anything, kill us
                                else
                                {
                                    // Touching an active robot's body with empty hands is always
                                    // fatal.
                                    Pawn.Die();
                                }
                            }
                        }
                    }
                }

                // Check for other robots nearby
                float fClosestDistanceSq = 462400.0f;
                // Running minimum for the transfer search. It is only read once a candidate
                // exists, so the initial 0 is never compared.
                float fClosestPickDistanceSq = 0.0f;
                float fClosestTargetDistanceSq = 0.0f;
                float fClosestShakeFactor = 0.0f;
                // All candidates are cleared before the scan, so anything that left range or
                // became invalid this frame is dropped.
                m_TransferCandidate = null;
                BaseRobotPawn ShakeCandidate = null;
                m_ContextualTarget = null;
                m_GrabCandidate    = null;

                if ( m_CurrentStateName != EName.NAME_PLAYERDRIVING )
                {
                    // The cast assumes a robot pawn in every non-driving state.
                    BaseRobotPawn CurrentRobot = ( BaseRobotPawn )Pawn;
                    Vector3 RobotForward = QuatUtils.GetVectorBaseForward( Pawn.Rotation );
                    // Visits every actor in the world each frame, so the cost grows linearly with
                    // actor count.
                    foreach ( Actor CurrentActor in m_Level.World.Actors.Values )
                    {
                        if ( CurrentActor != Pawn && CurrentActor != this )
                        {
                            // Check for sawactor collisions
                            if ( CurrentActor is SawActor )
                            {
                                SawActor PlayerSaw = ( SawActor )CurrentActor;
                                // Squared distance from the saw's center to the pawn's vertical
                                // axis segment, from its feet to the top of its collision
                                // cylinder.
                                float fDist = RayUtils.SqDistPointSegment(
                                        CurrentRobot.Location,
                                        CurrentRobot.Location + Vector3.Up * CurrentRobot.CylinderCollisionComponent.CylinderHeight,
                                        CurrentActor.Location );
                                // Kill distance is the robot radius plus the saw radius minus 24.
                                // For example, radius 32 and saw radius 64 give 72, so the saw
                                // kills within 72 units of the axis.
                                float fMaxDist = CurrentRobot.CylinderCollisionComponent.CylinderRadius + ( PlayerSaw.SawRadius - 24.0f );
                                if ( fDist <= ( fMaxDist * fMaxDist ) )
                                {
                                    CurrentRobot.Die();
                                }
                            }

                            // Check for robots not being grabbed
                            if ( CurrentActor != m_GrabbedActor && CurrentRobot.CanGrabActor( CurrentActor ) )
                            {
                                if ( CurrentActor is BaseRobotPawn )
                                {
                                    BaseRobotPawn CandidateRobot = ( BaseRobotPawn )CurrentActor;
                                    float fMaxDist = Pawn.CylinderCollisionComponent.CylinderRadius * 2.25f;
                                    float fDist = Vector3.DistanceSquared( Pawn.Location, CandidateRobot.Location );
                                    if ( fDist <= fMaxDist * fMaxDist )
                                    {
                                        m_GrabCandidate = CandidateRobot;
                                    }
                                }
                                else if ( CurrentActor is GrabableItemActor )
                                {
                                    GrabableItemActor CandidateActor = ( GrabableItemActor )CurrentActor;
                                    float fMaxDist = Pawn.CylinderCollisionComponent.CylinderRadius * 2.25f;
                                    float fDist = Vector3.DistanceSquared( Pawn.Location, CandidateActor.Location );
                                    if ( fDist <= fMaxDist * fMaxDist )
                                    {
                                        m_GrabCandidate = CandidateActor;
                                    }
                                }
                            }

                            // Robots go through transfer, proximity-kill and shake checks.
                            // Non-robot actors only reach the contextual checks in the else branch
                            // below.
                            if ( CurrentActor is BaseRobotPawn )
                            {
                                // Check against robots
                                BaseRobotPawn CollisionCandidate = ( BaseRobotPawn )CurrentActor;
                                if ( CollisionCandidate != Pawn )
                                {
                                    Vector3 CollisionCenter = CollisionCandidate.Location + Vector3.Up * 64.0f;

                                    // Select Candidate in transfer mode only
                                    if ( CollisionCandidate.IsDeactivated() )
                                    {
                                        // No vagon or other player robot
                                        if ( !CollisionCandidate.IsDead && m_GrabbedActor == null )
                                        {
                                            // Check if looking at the robot
                                            Vector3 ViewDirection = CollisionCenter - PlayerCenter;
                                            ViewDirection.Normalize();

                                            // A dot product above 0.75 means the robot lies within
                                            // about 41 degrees of the pawn's forward direction.
                                            if ( Vector3.Dot( RobotForward, ViewDirection ) > 0.75f )
                                            {
                                                // Check distancia
                                                float fDist = Vector3.DistanceSquared( PlayerCenter, CollisionCenter );
                                                // Only robots within 384 units qualify, and a closer
                                                // one replaces the current candidate.
                                                if ( fDist <= ( 384.0f * 384.0f ) && ( ( m_TransferCandidate == null ) || fDist < fClosestPickDistanceSq ) )
                                                {
                                                    m_TransferCandidate = CollisionCandidate;
                                                    fClosestPickDistanceSq = fDist;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Check collisions
                                        if ( !CurrentRobot.IsDead )
                                        {
                                            Vector2 vPos2D = new Vector2( PlayerCenter.X, PlayerCenter.Y );
                                            Vector2 vCollPos2D = new Vector2( CollisionCenter.X, CollisionCenter.Y );
                                            float f2DDist = ( vPos2D - vCollPos2D ).LengthSquared();
                                            if ( f2DDist < ( 64.0f * 64.0f ) )
                                            {
                                                // 1. Collide with the head: kill other robot
                                                if ( ( Pawn.Location.Y > CollisionCandidate.Location.Y + 48.0f ) && ( CollisionCandidate is R2RobotPawn == false ) )
                                                {
                                                    CollisionCandidate.Die();
                                                }

                                                    // 2. Collide with the body:
                                                else
                                                {
                                                    // 2.A. If we are grabbing a robot: kill us only when colliding against the face
                                                    if ( m_GrabbedActor != null )
                                                    {
                                                        // If robot from the front, kill! otherwise, allow it to pass by!
                                                        Vector3 VectorToRobot = CollisionCandidate.Location - Pawn.Location;
                                                        VectorToRobot.Normalize();
                                                        // Same 60-degree test as the contact loop: the pawn
                                                        // dies when the robot lies outside its forward cone.
                                                        if ( Vector3.Dot( Pawn.WorldMatrix.Forward, VectorToRobot ) < 0.5f )
                                                        {
                                                            Pawn.Die();
                                                        }
                                                    }

                                                    // 2.B. If we are not grabbing anything, kill us
                                                    else
                                                    {
                                                        Pawn.Die();
                                                    }
                                                }
                                            }
                                        }

                                        // Shake the camera too
                                        if ( CollisionCandidate.ShakesCamera )
                                        {
                                            float fDist = Vector3.DistanceSquared( PlayerCenter, CollisionCenter );
                                            if ( fDist < fClosestDistanceSq )
                                            {
                                                Vector3 vVelocity = CollisionCandidate.LinearVelocity;
                                                // Vertical speed is ignored, so falling or jumping
                                                // alone does not trigger shake.
                                                vVelocity.Y = 0.0f;
                                                if ( vVelocity.LengthSquared() > ( 30.0f * 30.0f ) && ( ( ShakeCandidate == null ) || fDist < fClosestShakeFactor ) )
                                                {
                                                    ShakeCandidate = CollisionCandidate;
                                                    fClosestShakeFactor = fDist;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Not grabbing, check other stuff
                            else if ( !IsGrabing() )
                            {
                                if ( CurrentActor is SwitchActor )
                                {
                                    SwitchActor TargetCandidate = ( SwitchActor )CurrentActor;
                                    if ( TargetCandidate.CanInteract() )
                                    {
                                        float fDist = Vector3.DistanceSquared( PlayerCenter, CurrentActor.Location );
                                        // Switches and doors qualify within 256 units and bombs
                                        // within 164 units. All three share
                                        // fClosestTargetDistanceSq, so the nearest interactable of
                                        // any of these types wins.
                                        if ( fDist < ( 256.0f * 256.0f ) && ( ( m_ContextualTarget == null ) || fDist < fClosestTargetDistanceSq ) )
                                        {
                                            m_ContextualTarget = CurrentActor;
                                            m_ContextualTargetIconLocation = CurrentActor.Location + TargetCandidate.InteractIconOffset;
                                            // The prompt describes the toggle that
                                            // PerformContextualAction will apply to the switch's
                                            // current IsOn state.
                                            m_ContextualString = TargetCandidate.IsOn ? "Deactivate" : "Activate";
                                            fClosestTargetDistanceSq = fDist;
                                        }
                                    }
                                }
                                else if ( CurrentActor is DoorActor )
                                {
                                    DoorActor TargetCandidate = ( DoorActor )CurrentActor;
                                    if ( TargetCandidate.CanInteract() )
                                    {
                                        float fDist = Vector3.DistanceSquared( PlayerCenter, CurrentActor.Location );
                                        if ( fDist < ( 256.0f * 256.0f ) && ( ( m_ContextualTarget == null ) || fDist < fClosestTargetDistanceSq ) )
                                        {
                                            m_ContextualTarget = CurrentActor;
                                            m_ContextualTargetIconLocation = CurrentActor.Location + TargetCandidate.InteractIconOffset;
                                            m_ContextualString = "Open door";
                                            fClosestTargetDistanceSq = fDist;
                                        }
                                    }
                                }
                                else if ( CurrentActor is PulseBombActor )
                                {
                                    PulseBombActor TargetCandidate = ( PulseBombActor )CurrentActor;
                                    if ( TargetCandidate.CanInteract() )
                                    {
                                        float fDist = Vector3.DistanceSquared( PlayerCenter, CurrentActor.Location );
                                        if ( fDist < ( 164.0f * 164.0f ) )
                                        {
                                            if ( m_ContextualTarget == null || fDist < fClosestTargetDistanceSq )
                                            {
                                                m_ContextualTarget = CurrentActor;
                                                m_ContextualTargetIconLocation = CurrentActor.Location + TargetCandidate.InteractIconOffset;
                                                m_ContextualString = "Activate";
                                                fClosestTargetDistanceSq = fDist;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Update camera shake
                float fClosestShakePercentage = ( ShakeCandidate != null ) ? 1.0f - ( fClosestShakeFactor / fClosestDistanceSq ) : 0.0f;
                UpdateCameraShake( ( float )DeltaTime.TotalSeconds, fClosestShakePercentage );

                // Store current velocity
                m_LastVelocity = Pawn.LinearVelocity;

                // Check for deathbound
                if ( Pawn.Location.Y < -8000.0f )
                {
                    Pawn.Die();
                }
            }
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// Runs both blends. While grabbing, the held actor's world pose moves toward the socket bone
    /// for 0.25 s and is then attached to it. While releasing, the mesh moves from the captured
    /// socket pose toward the actor's real pose for 0.25 s, and then the actor is detached and
    /// forgotten.
    /// </summary>
    private void UpdateGrabbedActor( float fDeltaSeconds )
    {
        if ( m_GrabbedActor != null )
        {
            m_fGrabTime += fDeltaSeconds;

            if ( m_bReleaseGrabbed )
            {
                // Once 0.25 s have passed, the release is complete and m_GrabbedActor is cleared.
                // After that IsGrabing is false and a new grab can start.
                if ( m_fGrabTime > 0.25f )
                {
                    // Join in world coordinates again
                    if ( m_GrabbedActor is BaseRobotPawn )
                    {
                        BaseRobotPawn GrabbedRobot = ( BaseRobotPawn )m_GrabbedActor;
                        GrabbedRobot.Mesh.DettachFromComponent();
                    }

                    else if ( m_GrabbedActor is GrabableItemActor )
                    {
                        GrabableItemActor GrabbedActor = ( GrabableItemActor )m_GrabbedActor;
                        GrabbedActor.Mesh.DettachFromComponent();
                    }

                    m_GrabbedActor = null;
                } else
                {
                    // Calculate lerped offsets
                    m_PlayerOffset = Vector3.Lerp( m_PlayerOffset, Vector3.Zero, m_fGrabTime / 0.25f );
                    Pawn.Mesh.Location = m_PlayerOffset;
                    Quaternion JointRotation = Pawn.Rotation;
                    // Conjugating a unit quaternion inverts it, which turns world-space offsets
                    // into the pawn's local frame.
                    JointRotation.Conjugate();

                    Vector3 NewGrabbedRelLocation = m_GrabbedActor.Location - Pawn.Location;
                    NewGrabbedRelLocation = Vector3.Transform( NewGrabbedRelLocation, JointRotation );

                    Quaternion NewGrabbedRelRotation = m_GrabbedActor.Rotation * JointRotation;

                    // Blends from the socket pose captured at release toward where the actor
                    // really is, both expressed relative to the pawn.
                    Vector3 CurrentLerpedLocation = Vector3.Lerp( m_SocketRelativeLocation, NewGrabbedRelLocation, m_fGrabTime / 0.25f );
                    Quaternion CurrentLerpedRotation = Quaternion.Slerp( m_SocketRelativeRotation, NewGrabbedRelRotation, m_fGrabTime / 0.25f );

                    if ( m_GrabbedActor is BaseRobotPawn )
                    {
                        BaseRobotPawn GrabbedRobot = ( BaseRobotPawn )m_GrabbedActor;
                        // The grabbed mesh is attached to the pawn mesh, which now sits at
                        // m_PlayerOffset, so that offset is subtracted to keep the pose relative
                        // to the pawn.
                        GrabbedRobot.Mesh.RelativeLocation = CurrentLerpedLocation - m_PlayerOffset;
                        GrabbedRobot.Mesh.RelativeRotation = CurrentLerpedRotation;
                    }

                    else if ( m_GrabbedActor is GrabableItemActor )
                    {
                        GrabableItemActor GrabbedActor = ( GrabableItemActor )m_GrabbedActor;
                        GrabbedActor.Mesh.RelativeLocation = CurrentLerpedLocation - m_PlayerOffset;
                        GrabbedActor.Mesh.RelativeRotation = CurrentLerpedRotation;
                    }
                }
            } else
            {
                if ( m_GrabbedActor is BaseRobotPawn )
                {
                    BaseRobotPawn GrabbedRobot = ( BaseRobotPawn )m_GrabbedActor;
                    // Past 0.25 s the robot mesh is attached to the socket bone once, while
                    // BaseComponent is still null. After that the robot's Location is pinned to
                    // the pawn each frame.
                    if ( m_fGrabTime > 0.25f )
                    {
                        // Attach to socket to update model
                        if ( GrabbedRobot.Mesh.BaseComponent == null )
                        {
                            GrabbedRobot.Mesh.AttachToComponent( Pawn.Mesh, "Bone_SocketA", Vector3.Zero, Quaternion.Identity );
                        }

                        // Update robot so the pawn falls into the correct position
                        GrabbedRobot.Location = Pawn.Location;

                    } else
                    {
                        // Update actor position and rotation with lerp
                        Vector3 vAbsScale = Vector3.Zero;
                        Vector3 vAbsWorldPosition = Vector3.Zero;
                        Quaternion qAbsWorldRotation = Quaternion.Identity;
                        // The socket bone's world matrix is split into parts; only the rotation
                        // and translation are used, and the scale is discarded.
                        int AttachmentBone = Pawn.Mesh.FindBone( "Bone_SocketA" );
                        Matrix AttachmentBoneTransform = Pawn.Mesh.GetBoneWorldMatrix( AttachmentBone );
                        AttachmentBoneTransform.Decompose( out vAbsScale, out qAbsWorldRotation, out vAbsWorldPosition );
                        // When the factor reaches 1 at 0.25 s, the robot sits exactly on the bone,
                        // and the next frame switches to the attach branch.
                        GrabbedRobot.Location = Vector3.Lerp( GrabbedRobot.Location, vAbsWorldPosition, m_fGrabTime / 0.25f );
                        GrabbedRobot.Rotation = Quaternion.Slerp( GrabbedRobot.Rotation, qAbsWorldRotation, m_fGrabTime / 0.25f );
                    }
                }

                else if ( m_GrabbedActor is GrabableItemActor )
                {
                    GrabableItemActor GrabbedActor = ( GrabableItemActor )m_GrabbedActor;
                    // Unlike the robot branch, this attach call is made on every frame past 0.25
                    // s, with no BaseComponent check.
                    if ( m_fGrabTime > 0.25f )
                    {
                        // Attach to socket to update model
                        GrabbedActor.Mesh.AttachToComponent( Pawn.Mesh, "Bone_SocketA", Vector3.Zero, Quaternion.Identity );

                        // Update actor so the pawn falls into the correct position
                        GrabbedActor.Location = Pawn.Location;

                    } else
                    {
                        // Update actor position and rotation with lerp
                        Vector3 vAbsScale = Vector3.Zero;
                        Vector3 vAbsWorldPosition = Vector3.Zero;
                        Quaternion qAbsWorldRotation = Quaternion.Identity;
                        int AttachmentBone = Pawn.Mesh.FindBone( "Bone_SocketA" );
                        Matrix AttachmentBoneTransform = Pawn.Mesh.GetBoneWorldMatrix( AttachmentBone );
                        AttachmentBoneTransform.Decompose( out vAbsScale, out qAbsWorldRotation, out vAbsWorldPosition );
                        GrabbedActor.Location = Vector3.Lerp( GrabbedActor.Location, vAbsWorldPosition, m_fGrabTime / 0.25f );
                        GrabbedActor.Rotation = Quaternion.Slerp( GrabbedActor.Rotation, qAbsWorldRotation, m_fGrabTime / 0.25f );
                    }
                }
            }
        }
    }
    #endregion

    #region Possession
    /// <summary>
    /// Resets facing and the applied camera offset for the new pawn. It registers the shake
    /// modifier only if this controller has a LocalPlayer entry, and moves the jetpack effect to
    /// the new pawn.
    /// </summary>
    public override void Posses( Pawn P )
    {
        base.Posses( P );

        m_LastDirection = QuatUtils.GetVectorBaseForward( P.Rotation );
        m_CameraOffset = Vector3.Zero;

        // Add the camera shake to the local player camera
        LocalPlayer MyLocalPlayer = default( LocalPlayer );
        if ( m_Level.World.LocalPlayers.TryGetValue( this, out MyLocalPlayer ) )
        {
            MyLocalPlayer.View.Camera.AddCameraModifier( m_CameraShake );
        }

        if ( m_JetpackEffect != null )
        {
            m_JetpackEffect.ActorAttached = P;
        }
    }

    /// <summary>
    /// Undoes Posses in reverse and then tries to drop any held actor. If the release traces are
    /// blocked on both sides, the actor stays held.
    /// </summary>
    public override void Unposses()
    {
        if ( m_JetpackEffect != null )
        {
            m_JetpackEffect.ActorAttached = null;
        }

        // Remove the camera shake from the local player camera
        LocalPlayer MyLocalPlayer = default( LocalPlayer );
        if ( m_Level.World.LocalPlayers.TryGetValue( this, out MyLocalPlayer ) )
        {
            MyLocalPlayer.View.Camera.RemoveCameraModifier( m_CameraShake );
        }

        if ( m_GrabbedActor != null )
        {
            ReleaseGrabbedObject();
        }

        // Clears the transfer target so it cannot be applied after control of this pawn ends.
        m_TransferCandidate = null;

        base.Unposses();
    }
    #endregion

    #region Physics
    /// <summary>
    /// Reads the gamepad for GameInfo.ControllingPlayer and the keyboard, turns them into velocity,
    /// jetpack, grab, jump, facing and action-button events, and acts on candidates from the latest
    /// Tick scan.
    /// </summary>
    protected override void PlayerWalking_ProcessInput( float fDeltaTime )
    {
        // Get the input state
        BaseRobotPawn CurrentPawn = null;
        if ( Pawn is BaseRobotPawn ) CurrentPawn = ( BaseRobotPawn )Pawn;

        SampleGameInfo GameInfo = ( SampleGameInfo )Engine.Instance.GameInfo;

        GamePadState GamepadState = GamePad.GetState( GameInfo.ControllingPlayer );
        KeyboardState KeyboardState = Keyboard.GetState();

        // Get movement from gamepad then keyboard
        float fLeftX = 0.0f;
        float fLeftY = 0.0f;
        float fRightX = 0.0f;
        float fRightY = 0.0f;
        fLeftY = GamepadState.ThumbSticks.Left.Y;
        fLeftX = GamepadState.ThumbSticks.Left.X;
        fRightX = GamepadState.ThumbSticks.Right.X;
        fRightY = GamepadState.ThumbSticks.Right.Y;

        // Thumbsticks normalization
        if ( fLeftY > 0.0f )
        {
            fLeftY = MathHelper.Clamp( fLeftY - 0.8f, 0.0f, 1.0f ) * 5.0f;
        } else
        {
            fLeftY = MathHelper.Clamp( fLeftY + 0.8f, -1.0f, 0.0f ) * 5.0f;
        }

        // Left stick X has a 0.2 dead zone scaled by 1.25. For example, 0.6 gives 0.5, and a full
        // deflection still reaches 1.0.
        if ( fLeftX > 0.0f )
        {
            fLeftX = MathHelper.Clamp( fLeftX - 0.2f, 0.0f, 1.0f ) * 1.25f;
        } else
        {
            fLeftX = MathHelper.Clamp( fLeftX + 0.2f, -1.0f, 0.0f ) * 1.25f;
        }

        // Each key adds or subtracts 0.7, clamped to [−1, 1]. Holding W and S together cancels
        // out, and W on top of a full stick stays at 1.
        fLeftY = ( KeyboardState.IsKeyDown( Keys.W ) ) ? MathHelper.Clamp( fLeftY + 0.7f, -1.0f, 1.0f ) : fLeftY;
        fLeftY = ( KeyboardState.IsKeyDown( Keys.S ) ) ? MathHelper.Clamp( fLeftY - 0.7f, -1.0f, 1.0f ) : fLeftY;
        fLeftX = ( KeyboardState.IsKeyDown( Keys.D ) ) ? MathHelper.Clamp( fLeftX + 0.7f, -1.0f, 1.0f ) : fLeftX;
        fLeftX = ( KeyboardState.IsKeyDown( Keys.A ) ) ? MathHelper.Clamp( fLeftX - 0.7f, -1.0f, 1.0f ) : fLeftX;

        fRightX = ( KeyboardState.IsKeyDown( Keys.Left ) ) ? MathHelper.Clamp( fRightX - 0.7f, -1.0f, 1.0f ) : fRightX;
        fRightX = ( KeyboardState.IsKeyDown( Keys.Right ) ) ? MathHelper.Clamp( fRightX + 0.7f, -1.0f, 1.0f ) : fRightX;
        fRightY = ( KeyboardState.IsKeyDown( Keys.Up ) ) ? MathHelper.Clamp( fRightY - 0.7f, -1.0f, 1.0f ) : fRightY;
        fRightY = ( KeyboardState.IsKeyDown( Keys.Down ) ) ? MathHelper.Clamp( fRightY + 0.7f, -1.0f, 1.0f ) : fRightY;

        // Try to grab/release.
        if ( m_GrabbedActor == null )
        {
            if ( KeyboardState.IsKeyDown( Keys.G ) || GamepadState.IsButtonDown( Buttons.RightTrigger ) )
            {
                TryToGrabObject();
            }
        } else
        {
            if ( ( KeyboardState.IsKeyDown( Keys.G ) || GamepadState.IsButtonDown( Buttons.RightTrigger ) ) == false )
            {
                ReleaseGrabbedObject();
            }
        }

        if ( CurrentPawn != null )
        {
            // Apply movement
            Matrix ReferenceTransform = ( ( SampleGameInfo )Engine.Instance.GameInfo ).ReferenceTransform;
            Matrix NewTransform = m_Pawn.WorldMatrix;

            Vector3 NewVelocity = m_Pawn.LinearVelocity;
            // Stick X pushes along the reference Forward axis and stick Y pushes against the
            // reference Right axis, both scaled by AccelRate × delta seconds. The result is added
            // to the existing velocity.
            Vector3 Direction = ( fLeftX * ReferenceTransform.Forward *
                                  Pawn.AccelRate * fDeltaTime );
            Direction += ( -fLeftY * ReferenceTransform.Right *
                                          Pawn.AccelRate * fDeltaTime );
            if ( Direction.LengthSquared() > 0.0f )
            {
                NewVelocity += Direction;
                // Direction is normalized only when non-zero, since normalizing a zero vector is
                // undefined. It is later used for facing.
                Direction.Normalize();
            }

            // Apply jetpack to all characters as it wont affect them
            if ( CurrentPawn.FlyCapable && GamepadState.IsButtonDown( Buttons.A ) && !IsGrabing() )
            {
                Pawn.Physics = Actor.EPhysics.PHYS_Jumping;

                NewVelocity += Vector3.Up * 150.0f;
                if ( NewVelocity.Y > 350.0f ) NewVelocity.Y = 350.0f;

                // The effect is created lazily and only when a game HUD exists. Afterwards it is
                // reused and toggled with IsStopped.
                if ( m_JetpackEffect == null )
                {
                    if ( GameInfo.GameHUD != null )
                    {
                        if ( m_JetpackEffect == null )
                        {
                            m_JetpackEffect = new UIJetpackEffect();
                            m_JetpackEffect.TextureName = new ResourceName( "SampleGame.Dot" );
                            m_JetpackEffect.ActorAttached = Pawn;
                            GameInfo.GameHUD.AddUIObject( m_JetpackEffect );
                        }

                        m_JetpackEffect.IsStopped = false;
                    }
                } else
                {
                    m_JetpackEffect.IsStopped = false;
                }

                // Play jetpack sound
                if ( m_iJetpackLoopSoundId == -1 )
                {
                    Engine.Instance.AudioMgr.PlayPositionedCue( "Jetpack_INI", Pawn.Location, Vector3.Forward, Vector3.Up );
                    m_iJetpackLoopSoundId = Engine.Instance.AudioMgr.PlayActorCue( "Jetpack_LOOP", Pawn );
                }
            } else
            {
                if ( m_JetpackEffect != null )
                {
                    m_JetpackEffect.IsStopped = true;
                }

                // Stops the loop and plays the end cue only if a loop is actually running.
                if ( m_iJetpackLoopSoundId != -1 )
                {
                    Engine.Instance.AudioMgr.PlayPositionedCue( "Jetpack_FIN", Pawn.Location, Vector3.Forward, Vector3.Up );
                    Engine.Instance.AudioMgr.StopSound( m_iJetpackLoopSoundId );
                    m_iJetpackLoopSoundId = -1;
                }
            }

            // Apply velocity change
            m_Pawn.SetLinearVelocity( NewVelocity );

            // Jump requested
            if ( CurrentPawn.JumpCapable && !CurrentPawn.FlyCapable )
            {
                if ( m_bPressedJump )
                {
                    m_bPressedJump = KeyboardState.IsKeyDown( Keys.Space ) || GamepadState.IsButtonDown( Buttons.A );
                } else
                {
                    m_bPressedJump = KeyboardState.IsKeyDown( Keys.Space ) || GamepadState.IsButtonDown( Buttons.A );
                    if ( m_bPressedJump && IsInState( EName.NAME_PLAYERWALKING ) && ( m_GrabbedActor == null ) && ( m_Pawn.Physics == Actor.EPhysics.PHYS_Walking ) )
                    {
                        GotoState( EName.NAME_JUMPING );
                    }
                }
            }

            // Clear Y axis and transform to 3D
            Direction.Y = 0.0f;
            // With no input this frame, the last direction is reused, so the facing target stays
            // the same instead of snapping.
            if ( Direction.LengthSquared() <= 0.0f ) Direction = m_LastDirection;

            {
                Quaternion Current = m_Pawn.Rotation;
                // Yaw is Atan2(−X, −Z), which maps the model's −Z forward onto Direction. For
                // example, Direction (1, 0, 0) gives −90 degrees, which rotates −Z onto +X.
                Quaternion Wanted = Quaternion.CreateFromAxisAngle( Vector3.Up, ( float )System.Math.Atan2( -Direction.X, -Direction.Z ) );
                // Eases toward the wanted yaw by 5 × delta seconds per frame instead of turning
                // instantly.
                m_Pawn.Rotation = Quaternion.Lerp( Current, Wanted, 5.0f * fDeltaTime );

                // Store last direction
                m_LastDirection = Direction;

                // Special action performed?
                if ( m_bPressedSpecialAction )
                {
                    m_bPressedSpecialAction = KeyboardState.IsKeyDown( Keys.B ) || GamepadState.IsButtonDown( Buttons.B );
                    if ( !m_bPressedSpecialAction )
                    {
                        StopSpecialAction();
                    }
                } else
                {
                    m_bPressedSpecialAction = KeyboardState.IsKeyDown( Keys.B ) || GamepadState.IsButtonDown( Buttons.B );
                    if ( m_bPressedSpecialAction )
                    {
                        StartSpecialAction();
                    }
                }

                // Contextual action performed?
                if ( m_bPressedContextualAction )
                {
                    // Not pressed on this frame, check release
                    m_bPressedContextualAction = KeyboardState.IsKeyDown( Keys.Y ) || GamepadState.IsButtonDown( Buttons.Y );
                } else
                {
                    // Pressed? check press only
                    m_bPressedContextualAction = KeyboardState.IsKeyDown( Keys.Y ) || GamepadState.IsButtonDown( Buttons.Y );
                    if ( m_bPressedContextualAction )
                    {
                        PerformContextualAction();
                    }
                }

                // Check transfer
                if ( m_bPressedTransfer )
                {
                    // Already pressed, check release
                    if ( ( KeyboardState.IsKeyDown( Keys.X ) || GamepadState.IsButtonDown( Buttons.X ) ) == false )
                    {
                        m_bPressedTransfer = false;
                        if ( TransferCandidate != null )
                        {
                            TransferToRobot( TransferCandidate );
                        }
                    }
                } else
                {
                    // Not pressed, check press
                    m_bPressedTransfer = KeyboardState.IsKeyDown( Keys.X ) || GamepadState.IsButtonDown( Buttons.X );
                }
            }
        }
    }

    /// <summary>
    /// While driving, only the jump button is read, and Pawn.Jump is called on its press edge.
    /// </summary>
    protected void PlayerDriving_ProcessInput( float fDeltaTime )
    {
        // Get the input state
        VagonPawn CurrentPawn = null;
        if ( Pawn is VagonPawn ) CurrentPawn = ( VagonPawn )Pawn;

        SampleGameInfo GameInfo = ( SampleGameInfo )Engine.Instance.GameInfo;

        GamePadState GamepadState = GamePad.GetState( GameInfo.ControllingPlayer );
        KeyboardState KeyboardState = Keyboard.GetState();

        if ( CurrentPawn != null )
        {
            if ( m_bPressedJump )
            {
                m_bPressedJump = KeyboardState.IsKeyDown( Keys.Space ) || GamepadState.IsButtonDown( Buttons.A );
            } else
            {
                m_bPressedJump = KeyboardState.IsKeyDown( Keys.Space ) || GamepadState.IsButtonDown( Buttons.A );
                if ( m_bPressedJump )
                {
                    Pawn.Jump();
                }
            }
        }
    }

    /// <summary>
    /// False during the release blend even though m_GrabbedActor is still set. Contextual targets
    /// and the jetpack use this to treat a releasing player as empty-handed.
    /// </summary>
    public bool IsGrabing()
    {
        return ( m_GrabbedActor != null && !m_bReleaseGrabbed );
    }

    private void StartSpecialAction()
    {
    }

    private void StopSpecialAction()
    {
    }

    /// <summary>
    /// Does nothing while holding an actor. It toggles a switch, opens or closes a door, or
    /// activates a bomb; with no target, or any other type, it plays a denial cue at the pawn.
    /// </summary>
    private void PerformContextualAction()
    {
        if ( !IsGrabing() )
        {
            if ( m_ContextualTarget is SwitchActor )
            {
                SwitchActor TargetSwitch = ( SwitchActor )m_ContextualTarget;
                TargetSwitch.IsOn = !TargetSwitch.IsOn;
            }

            else if ( m_ContextualTarget is DoorActor )
            {
                DoorActor TargetDoor = ( DoorActor )m_ContextualTarget;
                if ( TargetDoor.IsOpen() )
                {
                    TargetDoor.CloseDoor();
                } else
                {
                    TargetDoor.OpenDoor();
                }
            }

            else if ( m_ContextualTarget is PulseBombActor )
            {
                PulseBombActor TargetBomb = ( PulseBombActor )m_ContextualTarget;
                TargetBomb.ActivateBomb();
            } else
            {
                Engine.Instance.AudioMgr.PlayPositionedCue( "Puerta_Negacion", Pawn.Location, Vector3.Forward, Vector3.Up );
            }
        }
    }

    /// <summary>
    /// Stops the jetpack loop first. The dying-state guard keeps a repeated death report from
    /// running the base handling, input disabling and release a second time.
    /// </summary>
    public override void PawnDied()
    {
        if ( m_iJetpackLoopSoundId != -1 )
        {
            Engine.Instance.AudioMgr.PlayPositionedCue( "Jetpack_FIN", Pawn.Location, Vector3.Forward, Vector3.Up );
            Engine.Instance.AudioMgr.StopSound( m_iJetpackLoopSoundId );
            m_iJetpackLoopSoundId = -1;
        }

        if ( !IsInState( EName.NAME_DYING ) )
        {
            base.PawnDied();

            DisableInput();
            ReleaseGrabbedObject();
            GotoState( EName.NAME_DYING );
        }
    }

    /// <summary>
    /// Grabbing is only possible with walking physics, so nothing can be grabbed in mid-air or
    /// while jumping.
    /// </summary>
    public void TryToGrabObject()
    {
        BaseRobotPawn CurrentRobot = ( BaseRobotPawn )Pawn;
        if ( m_GrabCandidate != null && ( CurrentRobot.Physics == Actor.EPhysics.PHYS_Walking ) )
        {
            if ( m_GrabCandidate is BaseRobotPawn )
            {
                BaseRobotPawn RobotCandidate = ( BaseRobotPawn )m_GrabCandidate;
                GrabRobot( RobotCandidate );
            } else if ( m_GrabCandidate is GrabableItemActor )
            {
                GrabableItemActor GrabbableActor = ( GrabableItemActor )m_GrabCandidate;
                GrabItem( GrabbableActor );
            }
        }
    }

    /// <summary>
    /// Marks the robot as held by this pawn and turns off its physics and collision, so
    /// UpdateGrabbedActor can move it freely. If something is already held, it only logs a warning.
    /// </summary>
    public void GrabRobot( BaseRobotPawn robot )
    {
        if ( m_GrabbedActor == null )
        {
            m_fGrabTime = 0.0f;
            m_GrabbedActor = robot;
            m_bReleaseGrabbed = false;
            robot.SetGrabingActor( Pawn );
            robot.Physics = Actor.EPhysics.PHYS_None;
            robot.CollisionComponent.CollisionType = CollisionComponent.ECollisionType.NoCollision;

            Engine.Instance.AudioMgr.PlayActorCue( robot.SoundGrab, Pawn );
        } else
        {
            Log.LogWarning( "Trying to grab an actor when already grabbing one." );
        }
    }

    /// <summary>
    /// Same as GrabRobot for an item, except no grabber is set on the item.
    /// </summary>
    public void GrabItem( GrabableItemActor item )
    {
        if ( m_GrabbedActor == null )
        {
            m_fGrabTime = 0.0f;
            m_GrabbedActor = item;
            m_bReleaseGrabbed = false;
            item.Physics = Actor.EPhysics.PHYS_None;
            item.CollisionComponent.CollisionType = CollisionComponent.ECollisionType.NoCollision;

            Engine.Instance.AudioMgr.PlayActorCue( item.SoundGrab, Pawn );
        } else
        {
            Log.LogWarning( "Trying to grab an actor when already grabbing one." );
        }
    }

    /// <summary>
    /// Starts a release only if something is held and no release is already running. It first
    /// sweeps for room to put the actor down; if there is none in front or behind, nothing changes
    /// and the actor stays held.
    /// </summary>
    public void ReleaseGrabbedObject()
    {
        if ( m_GrabbedActor != null && !m_bReleaseGrabbed )
        {
            m_fGrabTime = 0.0f;

            if ( m_GrabbedActor is BaseRobotPawn )
            {
                BaseRobotPawn GrabbedRobot = ( BaseRobotPawn )m_GrabbedActor;

                float fOutHitTime = 0.0f;
                Vector3 vOutHitPosition = Vector3.Zero;
                Vector3 vPlayerFwd = QuatUtils.GetVectorBaseForward( Pawn.Rotation );
                CylinderCollisionComponent PlayerCollider = ( CylinderCollisionComponent )Pawn.CollisionComponent;
                CylinderCollisionComponent RobotCollider = ( CylinderCollisionComponent )GrabbedRobot.CollisionComponent;
                // Default drop point is just beyond the player's radius plus 2 units, in front of
                // the pawn.
                Vector3 vOffset = vPlayerFwd * ( PlayerCollider.CylinderRadius + 2.0f );
                List<Actor> LastHitActors = new List<Actor>();
                CollisionComponent HitCollider = null;
                Matrix ColliderMatrix = PlayerCollider.WorldMatrix;

                // Sweeps a robot-sized cylinder forward by 50 units plus both radii, ignoring zone
                // and pickable actors. A hit means there is no room ahead.
                HitCollider = m_Level.World.TraceCylinder( Pawn, ColliderMatrix.Translation, RobotCollider.CylinderHeight, RobotCollider.CylinderRadius, vPlayerFwd * ( 50.0f + PlayerCollider.CylinderRadius + RobotCollider.CylinderRadius ), false, out fOutHitTime, out vOutHitPosition, ref LastHitActors, new Type[] { typeof( ZoneActor ), typeof( PickableItemActor ) } );
                if ( HitCollider != null )
                {
                    HitCollider = m_Level.World.TraceCylinder( Pawn, ColliderMatrix.Translation, RobotCollider.CylinderHeight, RobotCollider.CylinderRadius, -vPlayerFwd * ( PlayerCollider.CylinderRadius + RobotCollider.CylinderRadius ), false, out fOutHitTime, out vOutHitPosition, ref LastHitActors, new Type[] { typeof( ZoneActor ), typeof( PickableItemActor ) } );
                    // If there is room behind, the pawn steps back by both radii and the robot is
                    // placed at the pawn's new location. With radii of 30 and 40, that is a
                    // 70-unit step.
                    if ( HitCollider == null )
                    {
                        // Start up position from the robot is inside the wall, move it
                        Pawn.Location -= vPlayerFwd * ( PlayerCollider.CylinderRadius + RobotCollider.CylinderRadius );
                        vOffset = Vector3.Zero;
                    }
                }

                if ( HitCollider == null )
                {
                    // From here on the release blend runs in UpdateGrabbedActor.
                    m_bReleaseGrabbed = true;

                    // Detach grabbed robot from mesh if necessary
                    GrabbedRobot.Mesh.DettachFromComponent();

                    // Restore physics and collision
                    GrabbedRobot.Physics = Actor.EPhysics.PHYS_Walking;
                    GrabbedRobot.CollisionComponent.CollisionType = CollisionComponent.ECollisionType.BlockAll;

                    // Update location and rotation to the pawn ones
                    GrabbedRobot.Location = Pawn.Location + vOffset;
                    GrabbedRobot.Rotation = Pawn.Rotation;

                    // Calculate offset relative to the mesh
                    Vector3 vAbsScale = Vector3.Zero;
                    int AttachmentBone = Pawn.Mesh.FindBone( "Bone_SocketA" );
                    Matrix AttachmentBoneTransform = Pawn.Mesh.GetBoneWorldMatrix( AttachmentBone );
                    // Captures the socket pose and converts it to pawn-local space: subtract the
                    // pawn location, then apply the inverse rotation to both position and
                    // rotation.
                    AttachmentBoneTransform.Decompose( out vAbsScale, out m_SocketRelativeRotation, out m_SocketRelativeLocation );
                    Quaternion JointRotation = Pawn.Rotation;
                    JointRotation.Conjugate();
                    m_SocketRelativeLocation -= Pawn.Location;
                    m_SocketRelativeLocation = Vector3.Transform( m_SocketRelativeLocation, JointRotation );
                    m_SocketRelativeRotation *= JointRotation;

                    // Attach robot mesh to the gfx socket, using joint instead of real bone
                    GrabbedRobot.Mesh.AttachToComponent( Pawn.Mesh, null, m_SocketRelativeLocation, m_SocketRelativeRotation );

                    // Play release sound
                    Engine.Instance.AudioMgr.PlayActorCue( GrabbedRobot.SoundRelease, Pawn );

                    // Release grabber of robot
                    GrabbedRobot.SetGrabingActor( null );
                }

            }
            else if ( m_GrabbedActor is GrabableItemActor )
            {
                GrabableItemActor GrabbedActor = ( GrabableItemActor )m_GrabbedActor;

                float fOutHitTime = 0.0f;
                Vector3 vOutHitPosition = Vector3.Zero;
                Vector3 vPlayerFwd = QuatUtils.GetVectorBaseForward( Pawn.Rotation );
                CylinderCollisionComponent PlayerCollider = ( CylinderCollisionComponent )Pawn.CollisionComponent;
                CylinderCollisionComponent ItemCollider = ( CylinderCollisionComponent )GrabbedActor.CollisionComponent;
                // For items the drop offset already includes the item's radius, and the same
                // vector is used as the sweep. There is no extra 50 units and no ignore list here.
                Vector3 vOffset = vPlayerFwd * ( PlayerCollider.CylinderRadius + ItemCollider.CylinderRadius + 2.0f );
                List<Actor> LastHitActors = new List<Actor>();
                CollisionComponent HitCollider = null;
                Matrix ColliderMatrix = PlayerCollider.WorldMatrix;

                HitCollider = m_Level.World.TraceCylinder( Pawn, ColliderMatrix.Translation, ItemCollider.CylinderHeight, ItemCollider.CylinderRadius, vOffset, false, out fOutHitTime, out vOutHitPosition, ref LastHitActors );
                if ( HitCollider != null )
                {
                    HitCollider = m_Level.World.TraceCylinder( Pawn, ColliderMatrix.Translation, ItemCollider.CylinderHeight, ItemCollider.CylinderRadius, -vOffset, false, out fOutHitTime, out vOutHitPosition, ref LastHitActors );
                    if ( HitCollider == null )
                    {
                        // Start up position from the robot is inside the wall, move it
                        Pawn.Location -= vOffset;
                        vOffset = Vector3.Zero;
                    }
                }

                if ( HitCollider == null )
                {
                    m_bReleaseGrabbed = true;

                    // Detach grabbed robot from mesh if necessary
                    GrabbedActor.Mesh.DettachFromComponent();

                    // Restore physics and collision
                    GrabbedActor.Physics = Actor.EPhysics.PHYS_Falling;
                    GrabbedActor.CollisionComponent.CollisionType = CollisionComponent.ECollisionType.BlockAll;

                    // Update location and rotation to the pawn ones
                    GrabbedActor.Location = Pawn.Location + vOffset;
                    GrabbedActor.Rotation = Pawn.Rotation;

                    // Calculate offset relative to the mesh
                    Vector3 vAbsScale = Vector3.Zero;
                    int AttachmentBone = Pawn.Mesh.FindBone( "Bone_SocketA" );
                    Matrix AttachmentBoneTransform = Pawn.Mesh.GetBoneWorldMatrix( AttachmentBone );
                    AttachmentBoneTransform.Decompose( out vAbsScale, out m_SocketRelativeRotation, out m_SocketRelativeLocation );
                    Quaternion JointRotation = Pawn.Rotation;
                    JointRotation.Conjugate();
                    m_SocketRelativeLocation -= Pawn.Location;
                    m_SocketRelativeLocation = Vector3.Transform( m_SocketRelativeLocation, JointRotation );
                    m_SocketRelativeRotation *= JointRotation;

                    // Attach robot mesh to the gfx socket, using joint instead of real bone
                    GrabbedActor.Mesh.AttachToComponent( Pawn.Mesh, null, m_SocketRelativeLocation, m_SocketRelativeRotation );

                    // Play release sound
                    Engine.Instance.AudioMgr.PlayActorCue( GrabbedActor.SoundRelease, Pawn );
                }
            }
        }
    }

    /// <summary>
    /// Moves the robot's existing controller into walking state, marks the robot as starting a
    /// transfer and the old pawn as ending one, then possesses the robot. The cast assumes the old
    /// pawn is a robot.
    /// </summary>
    public void TransferToRobot( BaseRobotPawn robot )
    {
        if ( robot.Controller != null )
        {
            robot.Controller.GotoState( EName.NAME_PLAYERWALKING );
        }

        robot.BeginPlayerTransfer();

        if ( Pawn != null )
        {
            ( ( BaseRobotPawn )Pawn ).EndPlayerTransfer();
        }

        Posses( robot );
        GotoState( EName.NAME_PLAYERWALKING );
    }

    /// <summary>
    /// Hands the old robot back through EndPlayerTransfer and switches to the driving state, which
    /// Tick uses to route input to PlayerDriving_ProcessInput.
    /// </summary>
    public void PossesVagon( VagonPawn vagon )
    {
        if ( Pawn != null )
        {
            ( ( BaseRobotPawn )Pawn ).EndPlayerTransfer();
        }

        Posses( vagon );
        GotoState( EName.NAME_PLAYERDRIVING );
    }

    /// <summary>
    /// Any animation ending while in the jumping state performs the real jump and returns to
    /// walking. The sequence name is not checked.
    /// </summary>
    public override void OnAnimationEnd( string sequenceName )
    {
        if ( m_CurrentStateName == EName.NAME_JUMPING )
        {
            Pawn.Jump();
            GotoState( EName.NAME_PLAYERWALKING );
        }
    }

    /// <summary>
    /// If the player's own robot shakes the camera and moves horizontally faster than 30 units per
    /// second (900 = 30²), the shake fades in. Otherwise the nearest shaking robot sets the
    /// strength directly, and with none the shake fades out.
    /// </summary>
    private void UpdateCameraShake( float fDeltaSeconds, float fClosestShakeFactor )
    {
        bool bFadeShake = true;
        BaseRobotPawn MyPawn = ( BaseRobotPawn )Pawn;
        if ( MyPawn.ShakesCamera )
        {
            Vector3 PawnVelocity = Pawn.LinearVelocity;
            PawnVelocity.Y = 0.0f;
            if ( PawnVelocity.LengthSquared() > 900.0f )
            {
                bFadeShake = false;
                m_CameraShake.FadeIn();
            }
        }

        if ( bFadeShake )
        {
            if ( fClosestShakeFactor > 0.0f )
            {
                m_CameraShake.ShakePct = fClosestShakeFactor;
            } else
            {
                m_CameraShake.FadeOut();
            }
        }
    }
    #endregion

    #region Controlled
    /// <summary>
    /// Free-camera state defers to the base camera. Otherwise it eases a target point toward the
    /// pawn, clamps it, places the camera m_fDistanceToTarget back along a pitched view direction,
    /// raises it by m_fUpOffset, and looks at the raised target.
    /// </summary>
    public override void UpdateCamera( ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaTime )
    {
        if ( m_CurrentStateName == EName.NAME_FREECAMERA )
        {
            base.UpdateCamera( ref CamLoc, ref CamRot, ref CamFOV, fDeltaTime );
        } else
        {
            // Position camera near player
            if ( m_Pawn != null )
            {
                // Calculate cam direction
                Matrix ReferenceTransform = ( ( SampleGameInfo )Engine.Instance.GameInfo ).ReferenceTransform;
                Matrix PawnTransform = m_Pawn.WorldMatrix;

                // Apply current offset
                PawnTransform.Translation += m_CameraOffset;

                // Offset player to make it appear not centered
                Vector3 VerticalTranslation = Vector3.Up * m_fUpOffset;

                // Camera direction
                Vector3 CamViewDirection = Vector3.TransformNormal( -ReferenceTransform.Right,
                        Matrix.CreateFromAxisAngle( ReferenceTransform.Forward, MathHelper.ToRadians( m_fCameraPitch ) ) );

                // Update target location
                if ( m_bResetCamera )
                {
                    m_CurrentTargetLocation = PawnTransform.Translation;
                } else if ( !IsInState( EName.NAME_DYING ) )
                {
                    // If we are driving, be perpendicular in X axis
                    if ( m_CurrentStateName == EName.NAME_PLAYERDRIVING )
                    {
                        // While driving, X is copied exactly before the lerp, so only Y and Z lag
                        // behind.
                        m_CurrentTargetLocation.X = PawnTransform.Translation.X;
                    }

                    m_CurrentTargetLocation = Vector3.Lerp( m_CurrentTargetLocation, PawnTransform.Translation, 2.5f * fDeltaTime );
                }

                // Apply boundaries if enabled
                if ( m_bLimitCameraXRange )
                {
                    // Clamping happens after the lerp and is stored, so the target never drifts
                    // outside the range on later frames either.
                    m_CurrentTargetLocation.X = MathHelper.Clamp( m_CurrentTargetLocation.X, m_CameraXRange.X, m_CameraXRange.Y );
                }

                if ( m_bLimitCameraYRange )
                {
                    m_CurrentTargetLocation.Y = MathHelper.Clamp( m_CurrentTargetLocation.Y, m_CameraYRange.X, m_CameraYRange.Y );
                }

                // Example: with a target at the origin, no pitch and default values, the camera
                // sits at (0, 150, 0) plus 1000 units along the reference Right axis.
                Vector3 TargetCamLoc = m_CurrentTargetLocation + VerticalTranslation - CamViewDirection * m_fDistanceToTarget;
                if ( m_bResetCamera )
                {
                    CamLoc = TargetCamLoc;
                    m_bResetCamera = false;
                } else
                {
                    // CamLoc is passed in by reference and holds the previous camera position, so
                    // this eases by 5 × delta seconds per frame.
                    CamLoc = Vector3.Lerp( CamLoc, TargetCamLoc, 5.0f * fDeltaTime );
                }

                CamRot = QuatUtils.LookAt( CamLoc, m_CurrentTargetLocation + VerticalTranslation );
            } else
            {
                // With no pawn, the camera takes the controller's own transform.
                CamLoc = Location;
                CamRot = Rotation;
            }
        }

        m_CameraLocation = CamLoc;
        m_CameraRotation = CamRot;
    }
    #endregion

    #region Debug
    /// <summary>
    /// Draws one 12-pixel line per entry and leaves a blank line before the pawn section. It
    /// advances tY for the caller.
    /// </summary>
    public override void ShowDebugInfo( View view, ref int tX, ref int tY )
    {
        view.DebugDrawer.DrawDebugText( Name, tX, tY, Color.Yellow, false );
        tY += 12;

        view.DebugDrawer.DrawDebugText( "Current state: " + m_CurrentStateName, tX, tY, Color.Yellow, false ); tY += 12;

        view.DebugDrawer.DrawDebugText( "Camera target location: " + m_CurrentTargetLocation.ToString(), tX, tY, Color.Yellow, false ); tY += 12;

        tY += 12;
        view.DebugDrawer.DrawDebugText( "--- Controlled Pawn", tX, tY, Color.Yellow, false ); tY += 12;

        // Display Pawn Debug Info
        if ( Pawn != null ) Pawn.ShowDebugInfo( view, ref tX, ref tY );
    }
    #endregion

    #region Score

    /// <summary>
    /// Only kills that NotifyEnemyKilled accepts score. A kill within 1 s of the previous AddScore
    /// call scores double; for example, Score 100 at 0.6 s gives +200 and the caption "2x 100".
    /// </summary>
    public void AddScore( BaseRobotPawn robot )
    {
        SampleGameInfo GameInfo = ( SampleGameInfo )Engine.Instance.GameInfo;
        if ( GameInfo.NotifyEnemyKilled( m_Level.World.CurrentMap, robot ) )
        {
            bool combo = ( DateTime.Now - m_LastScoreTime ).TotalSeconds < 1.0f;
            GameInfo.CurrentScore += combo ? 2 *  robot.Score : robot.Score;

            // Show caption
            UIScoreLabel CaptionLabel = new UIScoreLabel();
            CaptionLabel.Color = new Color( 0.0f, 0.75f, 0.0f );
            CaptionLabel.CenterText = true;
            CaptionLabel.Scale = 0.75f;
            CaptionLabel.Caption = combo ? "2x " + robot.Score.ToString() : robot.Score.ToString();

            LocalPlayer MyLocalPlayer = default( LocalPlayer );
            // The returned flag is ignored. The projection below uses this player's view to place
            // the caption at the robot's screen position.
            m_Level.World.LocalPlayers.TryGetValue( this, out MyLocalPlayer );
            Vector3 ProjectedLocation = MyLocalPlayer.View.ProjectWorldLocation( robot.Location );
            CaptionLabel.Location = new Vector2( ProjectedLocation.X, ProjectedLocation.Y );
            CaptionLabel.WorldLocation = robot.Location;
            CaptionLabel.Visible = false;
            GameInfo.GameHUD.AddUIObject( CaptionLabel );
        }

        // Updated even when the kill was rejected, so any reported kill restarts the combo window.
        m_LastScoreTime = DateTime.Now;
    }

    /// <summary>
    /// Only forwards the pickup; the game info decides what it is worth.
    /// </summary>
    public void AddItemScore( PickableItemActor item )
    {
        SampleGameInfo GameInfo = ( SampleGameInfo )Engine.Instance.GameInfo;
        GameInfo.NotifyItemPicked( m_Level.World.CurrentMap, item );
    }
    #endregion

    #region Displacement
    /// <summary>
    /// Snaps the camera on its next update and makes the new rotation the default facing.
    /// </summary>
    public override void Teleport( Vector3 location, Quaternion rotation )
    {
        base.Teleport( location, rotation );
        
        m_bResetCamera = true;
        m_LastDirection = QuatUtils.GetVectorBaseForward( rotation );
    }
    #endregion

    #region Timer
    /// <summary>
    /// Pushes the initial value to the game info at once, so readers see it before the next Tick
    /// advances it.
    /// </summary>
    public void StartLevelTimer( TimeSpan initialTime )
    {
        m_bStartLevelTimer = true;
        m_CurrentLevelTime = initialTime;
        ( ( SampleGameInfo )Engine.Instance.GameInfo ).CurrentTime = m_CurrentLevelTime;
    }
    #endregion

    #region UI Objects
    /// <summary>
    /// Created lazily by the walking input, attached to the possessed pawn, toggled with IsStopped,
    /// and disposed in Dispose.
    /// </summary>
    protected UIJetpackEffect m_JetpackEffect = null;
    #endregion

    #region Sound
    /// <summary>
    /// −1 means no jetpack loop is playing. Any other value is the handle passed to StopSound.
    /// </summary>
    protected int m_iJetpackLoopSoundId = -1;
    #endregion
}
}
