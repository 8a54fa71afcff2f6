/*
 * Base node of a level sequence graph. It holds an editor position, a caption and the owning
 * LevelSequence, which is set only through the internal SetLevelSequence. It defines structs for
 * input, output and variable links, with helpers to build them. Writing and reading are split into
 * overridable steps for inputs, outputs and variable links, but the public WriteToStream and
 * ReadFromStream just return false without using the stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using VallaDor.Objects;

namespace VallaDor.Sequences
{
    public class SequenceObject
    {
        public Vector2 Location { get { return m_Location; } set { m_Location = value; } }
        public String Caption { get { return m_Caption; } set { m_Caption = value; } }
        public LevelSequence LevelSequence { get { return m_LevelSequence; } }

        public virtual void Dispose()
        { }

        public virtual void RemoveReferencesToObject(SequenceObject obj)
        { }

        public virtual void UpdateCaption()
        { }

        public bool WriteToStream(Stream stream)
        {
            return false;
        }

        protected virtual bool WriteInputsToStream(Stream stream)
        {
            return true;
        }
        protected virtual bool WriteOutputsToStream(Stream stream)
        {
            return true;
        }
        protected virtual bool WriteVariableLinksToStream(Stream stream)
        {
            return true;
        }

        public bool ReadFromStream(Stream stream)
        {
            return false;
        }
        protected virtual bool ReadInputsToStream(Stream stream)
        {
            return true;
        }
        protected virtual bool ReadOutputsToStream(Stream stream)
        {
            return true;
        }
        protected virtual bool ReadVariableLinksToStream(Stream stream)
        {
            return true;
        }

        protected TInputLink CreateInputLink(String name)
        {
            // A new input link starts with no pending impulse.
            TInputLink link = new TInputLink();
            link.bHasImpulse = false;
            link.Name = name;

            return link;
        }

        protected TOutputLink CreateOutputLink(String name)
        {
            TOutputLink link = new TOutputLink();
            link.Name = name;
            // The list is created here so callers can add connections at once; a default
            // TOutputLink would have a null list.
            link.Connections = new List<TConnection>();

            return link;
        }

        protected TVariableLink CreateVariableLink(String name, Type VarType, bool bWritable)
        {
            TVariableLink link = new TVariableLink();
            link.Name = name;
            link.VarType = VarType;
            link.bWritable = bWritable;
            // A new variable link starts with no variable bound.
            link.VarObject = null;
            return link;
        }

        internal void SetLevelSequence(LevelSequence levelSequence)
        {
            m_LevelSequence = levelSequence;
        }

        protected Vector2 m_Location = Vector2.Zero;
        protected String m_Caption = "";

        protected LevelSequence m_LevelSequence;

        /// <summary>
        /// Points at one link, by index, on another sequence object.
        /// </summary>
        public struct TConnection
        {
            public int linkIndex;
            public SequenceObject Object;
        }

        /// <summary>
        /// Pairs an input index and an output index on another sequence object.
        /// </summary>
        public struct TConnectionInputOutput
        {
            public int inputIndex;
            public int outputIndex;
            public SequenceObject Object;
        }

        public struct TInputLink
        {
            public String Name;
            public bool bHasImpulse;
        }

        public struct TOutputLink
        {
            public String Name;
            public List<TConnection> Connections;
        }

        public struct TVariableLink
        {
            public String Name;
            public bool bWritable;
            public Type VarType;
            public SequenceVariable VarObject;
        }
    }
}
