/*
 * Base class for sequence actions. It holds input, output and variable links plus a list of
 * incoming connections, and lets the level sequence activate, wire, unwire and persist them. An
 * action fires its downstream actions through ActivateOutput, which passes each connection on an
 * output to the level sequence. Outgoing connections are stored inside each output link as an
 * object plus an input index, and incoming ones are stored in m_ConnectedObjects as an object with
 * input and output indices. The stream methods write objects as indices into the level sequence's
 * object list and resolve them back on read, so that list must hold the same objects in the same
 * order when reading.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Components;
using System.IO;

namespace VallaDor.Sequences
{
    /// <summary>
    /// An action object is an object that represents an action a designer can add to a sequence.
    /// </summary>
    public class SequenceAction : SequenceObject
    {
        #region Properties
        public string ObjectComment { get { return m_ObjectComment; } set { m_ObjectComment = value; } }
        public bool ShowCommentInScreen { get { return m_bShowCommentInScreen; } set { m_bShowCommentInScreen = value; } }
        public bool LatentAction { get { return m_bLatentAction; } }
        public List<TInputLink> InputLinks { get { return m_InputLinks; } }
        public List<TOutputLink> OutputLinks { get { return m_OutputLinks; } }
        /// <summary>
        /// Subclasses fill these lists in their constructors, and each link's position in its list
        /// is the index used for activation and serialization.
        /// </summary>
        public List<TVariableLink> VariableLinks { get { return m_VariableLinks; } }
        #endregion
        #region Methods
        public override void Dispose()
        {
            // Clears the link lists before base disposal so this action no longer refers to other
            // sequence objects.
            m_InputLinks.Clear();
            m_OutputLinks.Clear();
            m_VariableLinks.Clear();
            m_ConnectedObjects.Clear();
            base.Dispose();
        }
        /// <summary>
        /// Activates an action.
        /// </summary>
        public virtual void Activate()
        {
            // Logs only when the flag is set and the comment is non-empty; overrides such as
            // SeqAct_Teleport call this first and then do their own work.
            if (m_bShowCommentInScreen == true && m_ObjectComment.Length > 0)
            {
                m_LevelSequence.Level.World.Log(m_ObjectComment);
            }
        }
        public virtual bool UpdateOp(float fDeltaSeconds)
        {
            // The base action does no per-frame work and returns true.
            return true;
        }

        public override void RemoveReferencesToObject(SequenceObject obj)
        {
            int i = 0;
            int j = 0;
            // Removes every outgoing connection to obj; j only advances when nothing was removed,
            // so the element that shifts into slot j is checked as well.
            for (i = 0; i < m_OutputLinks.Count; i++)
            {
                j = 0;
                while (j < m_OutputLinks[i].Connections.Count)
                {
                    if (m_OutputLinks[i].Connections[j].Object == obj)
                    {
                        m_OutputLinks[i].Connections.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
            }
            i = 0;
            while (i < m_VariableLinks.Count)
            {
                // Variable links are kept and only emptied, so the positional indices used
                // elsewhere stay valid.
                if (m_VariableLinks[i].VarObject == obj)
                {
                    TVariableLink Link = m_VariableLinks[i];
                    Link.VarObject = null;
                    // The link is read out, changed and stored back; if TVariableLink is a struct,
                    // changing only the copy would leave the list unchanged.
                    m_VariableLinks[i] = Link;
                }
                else
                {
                    i++;
                }
            }
            i = 0;
            while (i < m_ConnectedObjects.Count)
            {
                if (m_ConnectedObjects[i].Object == obj)
                {
                    m_ConnectedObjects.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            base.RemoveReferencesToObject(obj);
        }

        public List<TConnectionInputOutput> GetObjectsConnectedToInput(int inputIndex)
        {
            // Builds a new list, so callers can change it without affecting m_ConnectedObjects; an
            // input with no connections gives an empty list.
            List<TConnectionInputOutput> temp = new List<TConnectionInputOutput>();
            foreach (TConnectionInputOutput connection in m_ConnectedObjects)
            {
                if (connection.inputIndex == inputIndex)
                {
                    temp.Add(connection);
                }
            }

            return temp;
        }
        #endregion
        #region Members
        #region Method
        protected void ActivateOutput(int index)
        {
            // index must be a valid output, and an output with no connections does nothing.
            TOutputLink link = m_OutputLinks[index];
            foreach (TConnection Connection in link.Connections)
            {
                // Each connection target is cast to SequenceAction and passed along with the input
                // index it connects to.
                SequenceAction act = (SequenceAction)Connection.Object;
                m_LevelSequence.ActivateAction(act, Connection.linkIndex);
            }
        }
        protected override bool WriteInputsToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // Layout: a connection count, then, for each connection, the object's sequence index,
            // the input index and the output index as three 32-bit integers.
            writer.Write(m_ConnectedObjects.Count);

            foreach (TConnectionInputOutput connection in m_ConnectedObjects)
            {
                writer.Write(m_LevelSequence.FindIndexOfSequenceObject(connection.Object));
                writer.Write(connection.inputIndex);
                writer.Write(connection.outputIndex);
            }

            return base.WriteInputsToStream(stream);
        }

        protected override bool WriteOutputsToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // Layout: the output count, then for each output its connection count, followed by an
            // object index and a link index for each connection.
            writer.Write(m_OutputLinks.Count);

            foreach (TOutputLink link in m_OutputLinks)
            {
                writer.Write(link.Connections.Count);
                foreach (TConnection connection in link.Connections)
                {
                    writer.Write(m_LevelSequence.FindIndexOfSequenceObject(connection.Object));
                    writer.Write(connection.linkIndex);
                }
            }

            return true;
        }

        protected override bool WriteVariableLinksToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(m_VariableLinks.Count);

            foreach (TVariableLink link in m_VariableLinks)
            {
                // Writes one object index per variable link, in link order;
                // ReadVariableLinksToStream matches them back by position.
                writer.Write(m_LevelSequence.FindIndexOfSequenceObject(link.VarObject));
            }

            return true;
        }

        protected override bool ReadInputsToStream(Stream stream)
        {
            // Drops the existing incoming connections, then rebuilds them through the level
            // sequence from each triple read.
            m_ConnectedObjects.Clear();
            BinaryReader reader = new BinaryReader(stream);
            int connections = reader.ReadInt32();
            for (int i = 0; i < connections; i++)
            {
                int objIndex = reader.ReadInt32();
                int inputIndex = reader.ReadInt32();
                int outputIndex = reader.ReadInt32();
                SequenceObject obj = m_LevelSequence.SequenceObjects[objIndex];
                m_LevelSequence.ConnectInputOutput(this, inputIndex, obj, outputIndex);
            }

            return base.ReadVariableLinksToStream(stream);
        }

        protected override bool ReadOutputsToStream(Stream stream)
        {
            // clear all current connections
            foreach (TOutputLink link in m_OutputLinks)
            {
                // Clears the existing outgoing connections so that reading replaces the wiring
                // instead of adding to it.
                link.Connections.Clear();
            }
            BinaryReader reader = new BinaryReader(stream);
            int links = reader.ReadInt32();
            // The output count in the stream must not exceed m_OutputLinks.Count, because outputs
            // are matched by position and are not created here.
            for (int i = 0; i < links; i++)
            {
                int connections = reader.ReadInt32();
                for (int j = 0; j < connections; j++)
                {
                    int objIndex = reader.ReadInt32();
                    int objLinkIndex = reader.ReadInt32();
                    TConnection cxn = new TConnection();
                    // -1 marks a connection with no object; it is kept as an entry with a null
                    // object and link index -1.
                    if (objIndex == -1)
                    {
                        cxn.Object = null;
                        cxn.linkIndex = -1;
                    }
                    else
                    {
                        cxn.Object = m_LevelSequence.SequenceObjects[objIndex];
                        cxn.linkIndex = objLinkIndex;
                    }
                    m_OutputLinks[i].Connections.Add(cxn);
                }
            }

            return true;
        }

        protected override bool ReadVariableLinksToStream(Stream stream)
        {
            // Empties every variable link first, so any links beyond the count in the stream end
            // up with no variable.
            for (int i = 0; i < m_VariableLinks.Count; i++)
            {
                TVariableLink link = m_VariableLinks[i];
                link.VarObject = null;
                m_VariableLinks[i] = link;
            }
            BinaryReader reader = new BinaryReader(stream);
            int count = reader.ReadInt32();
            // count must not exceed m_VariableLinks.Count, and each index is either -1 for no
            // variable or the index of a SequenceVariable in the sequence's object list.
            for (int i = 0; i < count; i++)
            {
                TVariableLink link = m_VariableLinks[i];
                int varIndex = reader.ReadInt32();
                if (varIndex == -1)
                {
                    link.VarObject = null;
                    m_VariableLinks[i] = link;
                }
                else
                {
                    link.VarObject = (SequenceVariable)m_LevelSequence.SequenceObjects[varIndex];
                    m_VariableLinks[i] = link;
                }
            }
            return true;
        }

        internal void AddConnection(SequenceObject obj, int inputIndex, int outputIndex)
        {
            // A connection with the same object, input and output that is already present is
            // ignored, so the list never gains duplicates through this method.
            foreach (TConnectionInputOutput connection in m_ConnectedObjects)
            {
                if (connection.Object == obj && inputIndex == connection.inputIndex && outputIndex == connection.outputIndex)
                {
                    return;
                }
            }

            TConnectionInputOutput newCon = new TConnectionInputOutput();
            newCon.Object = obj;
            newCon.inputIndex = inputIndex;
            newCon.outputIndex = outputIndex;
            m_ConnectedObjects.Add(newCon);
        }

        internal void RemoveConnection(SequenceObject obj, int inputIndex, int outputIndex)
        {
            int i = 0;
            // Removes every entry that matches all three values; i only advances past entries that
            // are kept.
            while (i < m_ConnectedObjects.Count)
            {
                if (m_ConnectedObjects[i].Object == obj && m_ConnectedObjects[i].inputIndex == inputIndex && m_ConnectedObjects[i].outputIndex == outputIndex)
                {
                    m_ConnectedObjects.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
        internal void RemoveOutputConnection(int outputIndex, SequenceAction act, int inputIndex)
        {
            int i = 0;
            // Drops every connection on this output that leads to act's given input; outputIndex
            // must be in range.
            while (i < m_OutputLinks[outputIndex].Connections.Count)
            {
                TConnection cxn = m_OutputLinks[outputIndex].Connections[i];
                if (cxn.Object == act && cxn.linkIndex == inputIndex)
                {
                    m_OutputLinks[outputIndex].Connections.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
        internal void ResetInputs()
        {
            // Clears the pending impulse flag on every input link, copying each link out and
            // storing it back.
            for (int i = 0; i < m_InputLinks.Count; i++)
            {
                TInputLink link = m_InputLinks[i];
                link.bHasImpulse = false;
                m_InputLinks[i] = link;
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Comment associated to this action object.
        /// </summary>
        protected string m_ObjectComment = "";
        /// <summary>
        /// Whether the comment is written to the log when the action is activated.
        /// </summary>
        protected bool m_bShowCommentInScreen;
        /// <summary>
        /// True if the action object has a long calculation time or may spread over many seconds or frames.
        /// </summary>
        protected bool m_bLatentAction;

        /// <summary>
        /// One entry per connector, in the order the subclass constructor added them.
        /// </summary>
        protected List<TInputLink> m_InputLinks = new List<TInputLink>();
        protected List<TOutputLink> m_OutputLinks = new List<TOutputLink>();
        protected List<TVariableLink> m_VariableLinks = new List<TVariableLink>();
        /// <summary>
        /// Contains all the objects connected to this action.
        /// </summary>
        protected List<TConnectionInputOutput> m_ConnectedObjects = new List<TConnectionInputOutput>();
        #endregion
        #endregion
    }
}
