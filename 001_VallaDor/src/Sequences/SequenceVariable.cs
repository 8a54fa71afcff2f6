/*
 * Sequence variable that records which sequence objects use it and through which link index.
 * AddConnection skips exact duplicates, and RemoveConnection and RemoveReferencesToObject prune
 * entries in place. Writing stores the connection count, then for each connection the object's
 * index in the owning LevelSequence and the link index. Reading clears the list and rebuilds each
 * link through LevelSequence.ConnectVariable, so both directions need m_LevelSequence to be set.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using VallaDor.Objects;
using VallaDor.Core;

namespace VallaDor.Sequences
{
    public class SequenceVariable : SequenceObject
    {
        public String VariableName { get { return m_Name; } set { m_Name = value; } }

        public override void Dispose()
        {
            m_ConnectedObjects.Clear();
            base.Dispose();
        }

        public override void RemoveReferencesToObject(SequenceObject obj)
        {
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // entry into slot c. For entries [A, A, B], removing A checks slot 0 twice and then
            // keeps B.
            for (int c = 0; c < m_ConnectedObjects.Count; )
            {
                if (m_ConnectedObjects[c].Object == obj)
                {
                    m_ConnectedObjects.RemoveAt(c);
                }
                else
                {
                    c++;
                }
            }

            base.RemoveReferencesToObject(obj);
        }

        protected override bool WriteVariableLinksToStream(Stream stream)
        {
            // The writer is not disposed, so the caller's stream stays open for the base method
            // and later writes.
            BinaryWriter  writer = new BinaryWriter(stream);

            writer.Write( m_ConnectedObjects.Count );
            foreach (TConnection connection in m_ConnectedObjects)
            {
                writer.Write( m_LevelSequence.FindIndexOfSequenceObject( connection.Object ) );
                writer.Write( connection.linkIndex );
            }

            // do not write stuff after this - base method should be last one being called
            return base.WriteVariableLinksToStream(stream);
        }

        protected override bool ReadVariableLinksToStream(Stream stream)
        {
            // Existing connections are cleared so the stored links replace them rather than adding
            // to them.
            m_ConnectedObjects.Clear();

            BinaryReader  reader = new BinaryReader(stream);
            
            int numConnections = reader.ReadInt32();
            for (int c = 0; c < numConnections; c++)
            {
                int objIdx = reader.ReadInt32();
                int linkIdx = reader.ReadInt32();

                // objIdx indexes SequenceObjects the way FindIndexOfSequenceObject stored it. The
                // objects must already be loaded, in the same order, before variable links are
                // read.
                SequenceObject seqObj = m_LevelSequence.SequenceObjects[objIdx];

                m_LevelSequence.ConnectVariable(seqObj, linkIdx, this);
            }

            // do not read stuff after this - base method should be last one being called
            return base.ReadVariableLinksToStream(stream);
        }

        internal void AddConnection(SequenceAction act, int linkIndex)
        {
            // A duplicate must match on both object and link index, so the same action on two
            // links gives two entries.
            foreach (TConnection connection in m_ConnectedObjects)
            {
                if (connection.Object == act && linkIndex == connection.linkIndex)
                {
                    return;
                }
            }
            TConnection newConnection = new TConnection();
            newConnection.Object = act;
            newConnection.linkIndex = linkIndex;
            m_ConnectedObjects.Add(newConnection);
        }

        internal void RemoveConnection(SequenceAction act, int linkIndex)
        {
            // Removes every entry matching both object and link index, advancing only past entries
            // that are kept.
            for (int c = 0; c < m_ConnectedObjects.Count; )
            {
                if (m_ConnectedObjects[c].Object == act && m_ConnectedObjects[c].linkIndex == linkIndex)
                {
                    m_ConnectedObjects.RemoveAt(c);
                }
                else
                {
                    c++;
                }
            }
        }

        protected String m_Name = "";
        /// <summary>
        /// Each entry pairs a connected object with the link index on it that refers to this
        /// variable.
        /// </summary>
        protected List<TConnection> m_ConnectedObjects = new List<TConnection>();
    }
}
