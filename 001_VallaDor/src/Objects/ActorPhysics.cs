/*
 * Moves an actor each frame. UpdatePhysics applies angular velocity and pending pushes, caps the
 * step, then runs the routine for the current EPhysics mode. Walking, falling and jumping each
 * split their displacement into a horizontal and then a vertical MoveActor call. They then rebuild
 * velocity from the distance actually moved, so blocked motion loses speed. MoveActor sweeps the
 * collision cylinder through the world, sliding along surfaces and stepping up small ledges. Jump
 * switches to jumping, jumping turns into falling at the apex, falling lands into walking on a
 * walkable floor, and walking falls when it loses the floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using VallaDor.Objects.Components;
using VallaDor.Core;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Objects
{
    public partial class Actor
    {
        public void SetLinearVelocity(Vector3 velocity)
        {
            this.m_LinearVelocity = velocity;
        }

        /// <summary>
        /// Components are radians per second about Forward (X), Right (Y) and Up (Z), as
        /// UpdatePhysics composes them.
        /// </summary>
        public void SetAngularVelocity(Vector3 radians)
        {
            this.m_AngularVelocity = radians;
        }

        public virtual void UpdatePhysics(float DeltaSeconds)
        {
            //Clear collision data
            m_CollidingActors.Clear();

            //Update rotation from angular velocity
            if(m_AngularVelocity.LengthSquared() > 0f)
            {
                // Uses DeltaSeconds before the 0.07 s cap below, so rotation follows real frame
                // time while movement is capped.
                m_Rotation = Quaternion.CreateFromAxisAngle(Vector3.Forward, m_AngularVelocity.X * DeltaSeconds) * Quaternion.CreateFromAxisAngle(Vector3.Right, m_AngularVelocity.Y * DeltaSeconds) * Quaternion.CreateFromAxisAngle(Vector3.Up, m_AngularVelocity.Z * DeltaSeconds) * m_Rotation;
            }

            // Pushes land before the mode update and pass through geometry with no sweep.
            m_Location += m_PushDisplacement;
            m_PushDisplacement = Vector3.Zero;

            // Caps the step at 0.07 s, about 14 fps. Below that frame rate, movement runs slower
            // than real time instead of taking larger steps.
            if(DeltaSeconds > 0.07f)
            {
                DeltaSeconds = 0.07f;
            }

            //Update based on physics mode
            if (this.Physics == EPhysics.PHYS_Walking)
            {
                UpdatePhysWalking(DeltaSeconds);
            }
            else if (this.Physics == EPhysics.PHYS_Falling)
            {
                UpdatePhysFalling(DeltaSeconds);
            }
            else if (this.Physics == EPhysics.PHYS_Jumping)
            {
                UpdatePhysJumping(DeltaSeconds);
            }
            else if(this.Physics == EPhysics.PHYS_Moving)
            {
                UpdatePhysMoving(DeltaSeconds);
            }

            //Update base actor
            if (m_Base != null)
            {
                // Carries the actor by re-running walking with the base's current velocity. Its
                // own velocity is then restored, overwriting whatever the carry pass set.
                Vector3 backup = this.m_LinearVelocity;
                this.m_LinearVelocity = m_Base.LinearVelocity;

                if(this.Physics == EPhysics.PHYS_Walking)
                {
                    UpdatePhysWalking(DeltaSeconds);
                }

                this.m_LinearVelocity = backup;
                // The carry pass may trace the floor and set a base again, so clearing it here
                // leaves the next update to find the base anew.
                SetBase(null);
            }
        }

        /// <summary>
        /// Works only from walking. It replaces vertical velocity and keeps horizontal velocity.
        /// </summary>
        public virtual void Jump()
        {
            if(m_ePhysics == EPhysics.PHYS_Walking)
            {
                this.m_LinearVelocity.Y = m_fJumpImpulse;
                Physics = EPhysics.PHYS_Jumping;
            }
        }

        /// <summary>
        /// Every condition must hold: the target is dynamic, has an active non-PHYS_Moving mode,
        /// and blocks with a collision component.
        /// </summary>
        public virtual bool CanPushActor(Actor actorToPush)
        {
            return(actorToPush.IsStatic == false && actorToPush.Physics != EPhysics.PHYS_None && actorToPush.Physics != EPhysics.PHYS_Moving
                && actorToPush.CollisionComponent != null && actorToPush.CollisionComponent.CollisionType == CollisionComponent.ECollisionType.BlockAll);
        }

        /// <summary>
        /// Pushes from several actors in one frame add up.
        /// </summary>
        public virtual void PushedBy(Actor pusher, Vector3 displacement)
        {
            m_PushDisplacement += displacement;
        }

        /// <summary>
        /// Returns in velocityDisp the resolved distance moved, which callers turn back into
        /// velocity. It stays zero when the collision component is not a cylinder, since that case
        /// returns before moving.
        /// </summary>
        public void MoveActor(Vector3 displacement, out Vector3 velocityDisp)
        {
            velocityDisp = Vector3.Zero;

            Vector3 tempLocation = m_Location;
            Vector3 returnLocation = tempLocation;

            //If we don't have collision OR we don't block all with collision, move straight to destination
            if (m_ePhysics == EPhysics.PHYS_Moving || 
                m_CollisionComponent == null || m_CollisionComponent.CollisionType != CollisionComponent.ECollisionType.BlockAll)
            {
                Location += displacement;
                returnLocation = m_Location;
            }
            else
            {
                // A vertical move skips step-up and keeps downward normals. Because callers split
                // moves, only horizontal moves can step up.
                bool ignoreYCheck = displacement.Y != 0f;
                
                if (m_CollisionComponent is CylinderCollisionComponent == false)
                {
                    Log.LogWarning("MoveActor - Invalid collision component " + m_CollisionComponent.Name + " for actor " + this.Name);
                    return;
                }

                //Moving by collision algorithm
                int numIter = 8;

                CollisionComponent GoToHit = null;

                CylinderCollisionComponent myCylinderCollision = (CylinderCollisionComponent)(m_CollisionComponent);

                // Up to 8 hit-and-slide passes. The loop stops early once the remaining move is
                // under 0.01 units long (squared length 0.0001).
                while(numIter > 0 && displacement.LengthSquared() > 0.0001f)
                {
                    numIter--;

                    float hitTime = 0f;
                    Vector3 hitNormal = Vector3.Zero;
                    
                    Matrix worldMatrix = myCylinderCollision.WorldMatrix;
                    List<Actor> collidingActors = new List<Actor>();
                    GoToHit = Level.World.TraceCylinder(this, worldMatrix.Translation, myCylinderCollision.CylinderHeight, myCylinderCollision.CylinderRadius, 
                                        displacement, true, out hitTime, out hitNormal, ref collidingActors);

                    // Merges this pass's touched actors into the per-update list without
                    // duplicates.
                    foreach(Actor a in collidingActors)
                    {
                        if(m_CollidingActors.IndexOf(a) == -1)
                        {
                            m_CollidingActors.Add(a);
                        }
                    }

                    if (GoToHit != null)
                    {
                        if (m_CollidingActors.IndexOf(GoToHit.Owner) == -1)
                        {
                            m_CollidingActors.Add(GoToHit.Owner);
                        }


                        // For a horizontal move, a normal that points down is flattened. Otherwise
                        // removing the normal part would give the slide a downward Y component.
                        if (ignoreYCheck == false && hitNormal.Y < 0f)
                        {
                            hitNormal.Y = 0f;
                            if (hitNormal.LengthSquared() > 0f)
                            {
                                hitNormal.Normalize();
                            }
                        }

                        //Check for step up if not walking and normal is not float
                        bool hasSteppedUp = false;
                        // Steep hits (normal Y ≤ 0.4) try a step-up. A slice min(height, 5) tall
                        // at the top of the cylinder is swept forward; if it is clear, it is
                        // dropped from the destination by height minus slice. For height 80, the
                        // slice of 5 starts 75 up, and a floor found after 55 units gives a rise
                        // of 75 − 55 = 20.
                        if (ignoreYCheck == false && hitNormal.Y <= 0.4f)
                        {
                            float stepUpHeight = System.Math.Min(myCylinderCollision.CylinderHeight, 5f);
                            Vector3 from = worldMatrix.Translation + new Vector3(0f, myCylinderCollision.CylinderHeight - stepUpHeight, 0f);
                            float subHitTime = 0f;
                            Vector3 subHitNormal = Vector3.Zero;
                            if (Level.World.TraceCylinder(this, from, stepUpHeight, myCylinderCollision.CylinderRadius, displacement, false, out subHitTime, out subHitNormal, ref collidingActors) == null)
                            {
                                from += displacement;
                                Vector3 ground = new Vector3(0f, stepUpHeight - myCylinderCollision.CylinderHeight, 0f);
                                subHitTime = -ground.Y;
                                Level.World.TraceCylinder(this, from, stepUpHeight, myCylinderCollision.CylinderRadius, ground, false, out subHitTime, out subHitNormal, ref collidingActors);

                                float time = -ground.Y - subHitTime;
                                // The rise is accepted only if it is at most m_fMaxStepHeight and
                                // lands on a walkable normal. Only Y moves, so the next pass
                                // retries the unchanged displacement from the raised position.
                                if (time <= m_fMaxStepHeight && subHitNormal.Y >= m_fMinWalkableY)
                                {
                                    hasSteppedUp = true;
                                    m_Location += new Vector3(0f, time, 0f);
                                }
                            }
                        }
                        
                        //If we got a hit before the moving the whole dist, add delta up to that
                        if (hitTime > 0.01f)
                        {
                            if (displacement.LengthSquared() > 0f && hasSteppedUp == false)//Don't reduce the displacement if we have just stepped up
                            {
                                Vector3 displacementDirection = displacement;
                                displacementDirection.Normalize();
                                displacementDirection *= hitTime * 0.99f;
                                Location += displacementDirection;
                                returnLocation += displacementDirection;
                                displacement -= displacementDirection;
                                displacement -= hitNormal * Vector3.Dot(displacement, hitNormal);
                            }
                        }
                        else
                        {
                            // Already touching: the move is turned along the surface and nudged
                            // out by hitTime + 0.01 along the normal. Location is unchanged this
                            // pass; the next pass uses the adjusted move.
                            if (hasSteppedUp == false)
                            {
                                displacement -= hitNormal * Vector3.Dot(displacement, hitNormal);//we bounce on the collision surface
                                displacement += hitNormal * (hitTime + 0.01f);//Don't get too close to the collision surface
                            }
                        }
                    }
                    else
                    {
                        // Nothing in the way, so the whole remaining move is applied and the loop
                        // ends.
                        Location += displacement;
                        returnLocation += displacement;
                        displacement = Vector3.Zero;//Done moving
                    }
                }

            }

            // returnLocation does not include step-up rises, which went straight to m_Location, so
            // climbing does not feed into the rebuilt velocity.
            velocityDisp = returnLocation - tempLocation;
        }

        /// <summary>
        /// Finds the floor first, possibly switching to falling, then still moves with walking
        /// rules for this frame.
        /// </summary>
        private void UpdatePhysWalking(float fDeltaSeconds)
        {
            float floorTime = 0f;

            //First get floor normal
            if (m_CollisionComponent != null && m_CollisionComponent is CylinderCollisionComponent)
            {
                Vector3 floorNormal = Vector3.Zero;
                CollisionComponent hit = null;

                CylinderCollisionComponent myCylinderCollision = (CylinderCollisionComponent)(m_CollisionComponent);
                Matrix worldMatrix = myCylinderCollision.WorldMatrix;

                //Use cache if any
                bool hadValidCache = false;
                if (m_FloorCollisionCache != null)
                {
                    float hit2time = 0f;
                    // The cached floor is probed 64 units down, further than the 16-unit world
                    // trace. A miss drops the cache.
                    if (m_FloorCollisionCache.TraceCylinder(worldMatrix.Translation, myCylinderCollision.CylinderHeight, myCylinderCollision.CylinderRadius, -Vector3.Up * 64f,
                                            out hit2time, out floorNormal))
                    {
                        hadValidCache = true;
                        hit = m_FloorCollisionCache;
                    }
                    else
                    {
                        m_FloorCollisionCache = null;
                    }
                }

                if (hadValidCache == false)
                {
                    List<Actor> collidingactors = new List<Actor>();
                    // Only this path sets floorTime, the gap to the floor. A valid cache leaves it
                    // at 0, so no snap-down happens that frame.
                    hit = Level.World.TraceCylinder(this, worldMatrix.Translation, myCylinderCollision.CylinderHeight, myCylinderCollision.CylinderRadius, -Vector3.Up * 16f, 
                                        false, out floorTime, out floorNormal, ref collidingactors);
                }
                if (hit != null)
                {
                    {
                        if (hit != m_FloorCollisionCache)
                        {
                            // Lifetime resets only when the floor component changes. A floor kept
                            // through the cache therefore expires 0.25 s after it was adopted,
                            // which forces a fresh world trace.
                            m_fFloorCollisionCacheLifeTime = 0.25f;
                            m_FloorCollisionCache = hit;
                        }
                    }


                    // Re-set on every walking frame over a CanBase floor, because UpdatePhysics
                    // clears it each update.
                    if (hit.Owner.CanBase)
                    {
                        SetBase(hit.Owner);
                    }

                    if (m_CollidingActors.IndexOf(hit.Owner) == -1)
                    {
                        m_CollidingActors.Add(hit.Owner);
                    }

                    // A floor too steep to stand on counts like no floor and starts falling.
                    if (floorNormal.Y >= m_fMinWalkableY)
                    {
                        this.m_vFloorNormal = floorNormal;
                    }
                    else
                    {
                        this.Physics = EPhysics.PHYS_Falling;
                    }
                }
                else{
                    this.Physics = EPhysics.PHYS_Falling;
                }
            }

            //Then move
            Vector3 dispSpeed = m_LinearVelocity * fDeltaSeconds;
            // Subtracting the floor gap pulls the actor down onto the floor. With no vertical
            // velocity and the floor 3 units below, the vertical move is -3.
            dispSpeed.Y -= floorTime;
            Vector3 verticalDisplacement = new Vector3(0f, dispSpeed.Y, 0f);
            Vector3 horizontalDisplacement = new Vector3(dispSpeed.X, 0f, dispSpeed.Z);

            Vector3 hDispSpeed = Vector3.Zero, vDispSpeed = Vector3.Zero;
            // Horizontal goes first because only horizontal moves can step up.
            MoveActor(horizontalDisplacement, out hDispSpeed);
            MoveActor(verticalDisplacement, out vDispSpeed);

            // Rebuilds velocity from the resolved movement, then damps and caps it. Moving 5 units
            // in 1/60 s gives 300, and damping 300 × 10/60 = 50 leaves 250, under the 350 cap.
            if (fDeltaSeconds != 0f)
            {
                Vector3 trueDisp = hDispSpeed + vDispSpeed;
                Vector3 speed = trueDisp / fDeltaSeconds;
                speed -= speed * m_fGroundDampingFactor * fDeltaSeconds;
                if(speed.LengthSquared() > m_fMaxGroundSpeed * m_fMaxGroundSpeed)
                {
                    speed.Normalize();
                    speed *= m_fMaxGroundSpeed;
                }

                SetLinearVelocity(speed);
            }
        }

        /// <summary>
        /// Applies gravity and moves. A 1-unit downward probe then switches to walking on a
        /// walkable floor.
        /// </summary>
        private void UpdatePhysFalling(float fDeltaSeconds)
        {
            m_LinearVelocity += Vector3.Up * m_fGravityAccel * Engine.Instance.GravityFactor * fDeltaSeconds;

            Vector3 disp = m_LinearVelocity * fDeltaSeconds;
            Vector3 vDisp = new Vector3(0f, disp.Y, 0f);
            Vector3 hDisp = new Vector3(disp.X, 0f, disp.Z);
            Vector3 hDispSpeed = Vector3.Zero, vDispSpeed = Vector3.Zero;

            MoveActor(hDisp, out hDispSpeed);
            MoveActor(vDisp, out vDispSpeed);

            //Check if collide floor
            if (m_CollisionComponent != null && m_CollisionComponent is CylinderCollisionComponent)
            {
                CylinderCollisionComponent myCylinderCollision = (CylinderCollisionComponent)(m_CollisionComponent);

                Matrix worldMatrix = myCylinderCollision.WorldMatrix;

                float hitTime = 0f;
                Vector3 hitNormal = Vector3.Zero;

                List<Actor> collidingactors = new List<Actor>();
                CollisionComponent hit = null;
                hit = Level.World.TraceCylinder(this, worldMatrix.Translation, myCylinderCollision.CylinderHeight, myCylinderCollision.CylinderRadius, 
                                                        -Vector3.Up, false, out hitTime, out hitNormal, ref collidingactors);

                if (hit != null)
                {
                    if (m_CollidingActors.IndexOf(hit.Owner) == -1)
                    {
                        m_CollidingActors.Add(hit.Owner);
                    }

                    if (hitNormal.Y >= m_fMinWalkableY)
                    {
                        this.m_vFloorNormal = hitNormal;
                        this.Physics = EPhysics.PHYS_Walking;
                    }
                }
            }

            // Only horizontal speed is damped and capped. Vertical speed is whatever was actually
            // moved, so a blocked vertical move ends with Y velocity 0.
            if (fDeltaSeconds != 0f)
            {
                Vector3 trueDisp = hDispSpeed + vDispSpeed;
                Vector3 speed = trueDisp / fDeltaSeconds;
                float off = speed.Y;
                speed.Y = 0f;
                speed -= speed * m_fAirDampingFactor * fDeltaSeconds;
                if (speed.LengthSquared() > m_fMaxAirSpeed * m_fMaxAirSpeed)
                {
                    speed.Normalize();
                    speed *= m_fMaxAirSpeed;
                }
                speed.Y = off;

                SetLinearVelocity(speed);
            }
        }

        /// <summary>
        /// Like falling, but it turns into falling once vertical velocity reaches zero and does no
        /// floor probe, so landing happens only after that switch. From 550 with gravity -1000 at
        /// 1/60 s, that is about 33 frames.
        /// </summary>
        private void UpdatePhysJumping(float fDeltaSeconds)
        {
            m_LinearVelocity += Vector3.Up * m_fGravityAccel * Engine.Instance.GravityFactor * fDeltaSeconds;

            // The switch happens before this frame's move, which still uses the new velocity.
            if (m_LinearVelocity.Y <= 0f)
                Physics = EPhysics.PHYS_Falling;


            Vector3 disp = m_LinearVelocity * fDeltaSeconds;
            Vector3 vDisp = new Vector3(0f, disp.Y, 0f);
            Vector3 hDisp = new Vector3(disp.X, 0f, disp.Z);
            Vector3 hDispSpeed = Vector3.Zero, vDispSpeed = Vector3.Zero;

            MoveActor(hDisp, out hDispSpeed);
            MoveActor(vDisp, out vDispSpeed);


            if (fDeltaSeconds != 0f)
            {
                Vector3 trueDisp = hDispSpeed + vDispSpeed;
                Vector3 speed = trueDisp / fDeltaSeconds;
                float off = speed.Y;
                speed.Y = 0f;
                speed -= speed * m_fAirDampingFactor * fDeltaSeconds;
                if (speed.LengthSquared() > m_fMaxAirSpeed * m_fMaxAirSpeed)
                {
                    speed.Normalize();
                    speed *= m_fMaxAirSpeed;
                }
                speed.Y = off;

                SetLinearVelocity(speed);
            }
        }

        /// <summary>
        /// In PHYS_Moving, MoveActor applies the full displacement with no collision, and the
        /// velocity is left unchanged.
        /// </summary>
        private void UpdatePhysMoving(float fDeltaSeconds)
        {
            float hitTime = 0f;
            
            Vector3 displacement = m_LinearVelocity * fDeltaSeconds;
            Vector3 dispNormalize = displacement;
            dispNormalize.Normalize();
            Level.World.TraceComponent(m_CollisionComponent, displacement, true, true, out hitTime);

            Vector3 disp = Vector3.Zero;
            MoveActor(displacement, out disp);
        }
    }
}
