/*
 * LevelSequence owns the sequence objects of a level and drives impulses through them.
 * ActivateAction, which SequenceEvent.ActivateOutput calls for each connection, queues an action
 * and marks an input impulse. Tick then drains that queue by calling Activate. Latent actions move
 * to a second list that is updated each tick until UpdateOp reports completion. Connect and
 * disconnect methods keep both ends of a link in step: the source's output connection list and the
 * target action's own record. Clearing the level drops all pending work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaDor.Core;
using VallaDor.Level;
using Microsoft.Xna.Framework;

namespace VallaDor.Sequences
{
    public class LevelSequence
    {
        public List<SequenceObject> SequenceObjects
        {
            get { return m_SequenceObjects; }
        }

        public Level.Level Level
        {
            get { return m_Level; }
        }
        
        /// <summary>
        /// The queues are emptied before the objects are disposed, so no queued action outlives its
        /// Dispose call.
        /// </summary>
        public void Dispose()
        {
            this.m_ActiveActions.Clear();
            this.m_LatentActions.Clear();
            foreach( SequenceObject seqObj in this.m_SequenceObjects )
            {
                seqObj.Dispose();
            }
            this.m_SequenceObjects.Clear();
            this.m_Level = null;
        }

        public void Tick( float fDeltaSeconds )
        {
            {
                // Activate may queue further actions, so a cycle could otherwise loop forever.
                // After the 1001st activation nLoopCount is 1001 and the loop breaks, leaving the
                // rest queued for the next Tick.
                int nLoopCount = 0;
                while( this.m_ActiveActions.Count > 0 )
                {
                    SequenceAction act  = this.m_ActiveActions[0];
                    act.Activate();
                    this.m_ActiveActions.RemoveAt( 0 );

                    // A latent action is added to the latent list only once and keeps its input
                    // impulses until it finishes. Other actions have their inputs reset as soon as
                    // Activate returns.
                    if ( act.LatentAction )
                    {
                        if ( this.m_LatentActions.IndexOf( act ) == -1 )
                        {
                            this.m_LatentActions.Add( act );
                        }
                    }
                    else
                    {
                        act.ResetInputs();
                    }

                    ++nLoopCount;
                    if( nLoopCount > 1000 )
                    {
                        Log.LogWarning( "LevelSequence: Loop count exceeded. Aborting." );
                        break;
                    }
                }
            }

            {
                // The index only advances when nothing was removed, because RemoveAt shifts the
                // later actions down one slot. UpdateOp returning true marks a finished action,
                // whose inputs are reset then.
                int nActionIndex = 0;
                while( nActionIndex < m_LatentActions.Count)
                {
                    if ( m_LatentActions[nActionIndex].UpdateOp( fDeltaSeconds ) )
                    {
                        m_LatentActions[nActionIndex].ResetInputs();
                        m_LatentActions.RemoveAt( nActionIndex );
                    }
                    else
                    {
                        ++nActionIndex;
                    }
                }
            }
        }

        /// <summary>
        /// An object already in the list is ignored, so it is never added twice or rebound.
        /// </summary>
        public void AddSequenceObject( SequenceObject obj )
        {
            if ( this.m_SequenceObjects.IndexOf( obj ) == -1 )
            {
                this.m_SequenceObjects.Add( obj );
                obj.SetLevelSequence( this );
            }
        }

        /// <summary>
        /// The index goes straight to List.Insert, which throws if it is below zero or past the end
        /// of the list.
        /// </summary>
        public void InsertSequenceObject( SequenceObject obj, int index )
        {
            if ( this.m_SequenceObjects.IndexOf( obj ) == -1 )
            {
                this.m_SequenceObjects.Insert( index, obj );
                obj.SetLevelSequence( this );
            }
        }

        /// <summary>
        /// The object is removed first so the scrub loop below skips it. SetLevelSequence(null) and
        /// the scrub still run when the object was not in the list.
        /// </summary>
        public void RemoveSequenceObject( SequenceObject obj )
        {
            this.m_SequenceObjects.Remove( obj );
            obj.SetLevelSequence( null );

            // remove references to this object in the other links
            foreach( SequenceObject seqObj in this.m_SequenceObjects )
            {
                seqObj.RemoveReferencesToObject( obj );
            }
        }

        /// <summary>
        /// The result is -1 when the object is absent. SequenceEvent writes this index as a
        /// connection target, and on reading it treats -1 as a null connection.
        /// </summary>
        public int FindIndexOfSequenceObject( SequenceObject obj )
        {
            return this.m_SequenceObjects.IndexOf( obj );
        }



        /// <summary>
        /// The connection is recorded on both sides: in the source's output list, and through
        /// AddConnection on the target action. If the same action and input already sit on that
        /// output, the method returns without changing either side.
        /// </summary>
        public void ConnectInputOutput( SequenceAction action, int inputIndex, SequenceObject obj, int outputIndex )
        {
            SequenceObject.TConnection newConn;
            newConn.Object      = action;
            newConn.linkIndex   = inputIndex;

            if( obj is SequenceEvent)
            {
                SequenceEvent evt = (SequenceEvent)obj;

                // check that there is not an already existing connection here
                foreach( SequenceObject.TConnection conn in evt.OutputLinks[outputIndex].Connections )
                {
                    if( conn.Object == action && conn.linkIndex == inputIndex )
                    {
                        // no connection made
                        return;
                    }
                }

                evt.OutputLinks[outputIndex].Connections.Add( newConn );
                action.AddConnection( evt, inputIndex, outputIndex );
            }
            else if ( obj is SequenceAction )
            {
                SequenceAction objAction = (SequenceAction)obj;
                // check that there is not an already existing connection here
                foreach( SequenceObject.TConnection conn in objAction.OutputLinks[outputIndex].Connections )
                {
                    if( conn.Object == action && conn.linkIndex == inputIndex )
                    {
                        // no connection made
                        return;
                    }
                }

                objAction.OutputLinks[outputIndex].Connections.Add( newConn );
                action.AddConnection( objAction, inputIndex, outputIndex );
            }
            else
            {
                Log.LogError( "ConnectInputOutput - Unexpected object class " + obj.GetType().ToString() );
            }
        }

        /// <summary>
        /// Both sides are undone in the same way that ConnectInputOutput recorded them. Objects
        /// that are neither events nor actions are only logged.
        /// </summary>
        public void DisconnectInputOutput( SequenceAction action, int inputIndex, SequenceObject obj, int outputIndex )
        {
            if( obj is SequenceEvent )
            {
                SequenceEvent evt = (SequenceEvent)obj;
                evt.RemoveOutputConnection( outputIndex, action, inputIndex );
                action.RemoveConnection( obj, inputIndex, outputIndex );
            }
            else if ( obj is SequenceAction )
            {
                SequenceAction objAction = (SequenceAction)obj;
                objAction.RemoveOutputConnection( outputIndex, action, inputIndex );
                action.RemoveConnection( obj, inputIndex, outputIndex );
            }
            else
            {
                Log.LogError( "DisconnectInputOutput - Unexpected object class " + obj.GetType().ToString() );
            }
        }

        /// <summary>
        /// Only actions take variables; any other object type is ignored without a log. The link is
        /// read out, changed and stored back into VariableLinks.
        /// </summary>
        public void ConnectVariable( SequenceObject obj, int variableIndex, SequenceVariable variable )
        {
            if ( obj is SequenceAction )
            {
                SequenceAction objAction    = (SequenceAction)obj;

                // set the variable
                SequenceAction.TVariableLink varLink    = objAction.VariableLinks[variableIndex];
                varLink.VarObject                       = variable;
                objAction.VariableLinks[variableIndex]  = varLink;

                variable.AddConnection( objAction, variableIndex );
            }
        }

        /// <summary>
        /// This mirrors ConnectVariable. The slot is cleared to null and the variable forgets this
        /// action.
        /// </summary>
        public void DisconnectVariable( SequenceAction act, int variableIndex, SequenceVariable variable )
        {
            // clear the variable
            SequenceObject.TVariableLink varLink = act.VariableLinks[variableIndex];
            varLink.VarObject = null;
            act.VariableLinks[variableIndex] = varLink;

            variable.RemoveConnection( act, variableIndex );
        }

        /// <summary>
        /// A null level drops queued and running actions, so nothing ticks without a level.
        /// </summary>
        internal void SetLevel( Level.Level level )
        {
            m_Level = level;
            if ( m_Level == null )
            {
                m_ActiveActions.Clear();
                m_LatentActions.Clear();
            }
        }

        /// <summary>
        /// The action is queued only once, but every call marks the given input. For example,
        /// inputs 0 and 1 activated in the same tick are both set before the single Activate call.
        /// </summary>
        internal void ActivateAction( SequenceAction action, int inputIndex )
        {
            if ( this.m_ActiveActions.IndexOf( action ) == -1 )
            {
                this.m_ActiveActions.Add( action );
            }

            SequenceObject.TInputLink inputLink = action.InputLinks[inputIndex];
            inputLink.bHasImpulse               = true;
            action.InputLinks[inputIndex]       = inputLink;
        }

        /// <summary>
        /// Objects keep insertion order, and their positions serve as the indices saved with
        /// connections.
        /// </summary>
        protected List<SequenceObject> m_SequenceObjects = new List<SequenceObject>();
        protected List<SequenceAction> m_ActiveActions   = new List<SequenceAction>();
        protected List<SequenceAction> m_LatentActions   = new List<SequenceAction>();
        protected Level.Level m_Level;
    }
}
