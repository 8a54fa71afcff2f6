using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using VallaDor.Objects;

namespace VallaDor.Sequences
{
	/// <summary>
	/// Base for sequence nodes that start a chain. Each output link holds connections to action
	/// inputs; MaxTriggerCount 0 or less means unlimited firing.
	/// </summary>
	public class SequenceEvent : SequenceObject
	{
		protected int m_MaxTriggerCount = 0;
		protected int m_TriggerTimes = 0;

		protected string m_ObjectComment = "";

		protected bool m_bShowCommentInScreen = false;

		protected List<TOutputLink> m_OutputLinks = new List<TOutputLink>();

		protected string m_AssociatedActor;
		
		public int MaxTriggerCount { get { return m_MaxTriggerCount; } set { m_MaxTriggerCount = value; } }
		public string ObjectComment { get { return m_ObjectComment; } set { m_ObjectComment = value; } }
		public bool ShowCommentInScreen { get { return m_bShowCommentInScreen; } set { m_bShowCommentInScreen = value; } }
		public List<TOutputLink> OutputLinks { get { return m_OutputLinks; } }
		public string AssociatedActor { get { return m_AssociatedActor; } set { m_AssociatedActor = value; } }

		// Release up any managed data. Called by SequenceObject before deleting object.
		public override void Dispose()
		{
			m_OutputLinks.Clear();
			
			base.Dispose();
		}

		// Call the event and set output links active as configured.
		public virtual void RaiseEvent(Actor instigator)
		{
		}

		// Remove all references to the given objects, as it is about to be deleted/stubbed.
		public override void RemoveReferencesToObject(SequenceObject obj)
		{
			for (int outputIndex=0; outputIndex < m_OutputLinks.Count; outputIndex++)
			{
				int outputLinkIndex = 0;
				// The index advances only when nothing is removed, so the element that slides into
				// the freed slot is still checked.
				while (outputLinkIndex < m_OutputLinks[outputIndex].Connections.Count)
				{
					// if this connection uses a deleted object as a target, remove it
					if (m_OutputLinks[outputIndex].Connections[outputLinkIndex].Object == obj)
					{
						m_OutputLinks[outputIndex].Connections.RemoveAt(outputLinkIndex);
					}
					else
					{
						outputLinkIndex++;
					}
				}
			}
		}
		
		// Remove a specific output connection to a given input.
		// @param OutputIndex - the output link index whose connection in the given action's input list (InputIndex) should be removed
		// @param Act - the action to remove the connection to
		// @param InputIndex - the input link index in the given action to remove
		internal void RemoveOutputConnection( int outputIndex, SequenceAction act, int inputIndex )
		{
			int outputLinkIndex = 0;
			while (outputLinkIndex < m_OutputLinks[outputIndex].Connections.Count)
			{
				TConnection c = m_OutputLinks[outputIndex].Connections[outputLinkIndex];
				// if this connection refers to the target object and input
				if (c.Object == act && c.linkIndex == inputIndex)
				{
					m_OutputLinks[outputIndex].Connections.RemoveAt(outputLinkIndex);
				}
				else
				{
					outputLinkIndex++;
				}
			}
		}

		// Activate the output with the specified index.
		protected void ActivateOutput(int index)
		{
			// With MaxTriggerCount 2, the event fires on the first two calls and later calls do
			// nothing. m_TriggerTimes still counts calls when MaxTriggerCount is 0 or less.
			if ((m_MaxTriggerCount <= 0) || (m_TriggerTimes < m_MaxTriggerCount))
			{
				TOutputLink output = m_OutputLinks[index];
				foreach (TConnection con in output.Connections)
				{
					// Throws if a connection's target is not a SequenceAction.
					SequenceAction action = (SequenceAction)(con.Object);
					m_LevelSequence.ActivateAction(action, con.linkIndex);
				}
				m_TriggerTimes++;
			}
		}
		
		// Called when serialized. Handles writing data to a save file.
		protected override bool WriteOutputsToStream(Stream stream)
		{
			// The writer is not disposed, because that would close the caller's stream. Layout:
			// link count, then for each link a connection count and a pair (node index, input link
			// index), all as 4-byte ints.
			BinaryWriter writer = new BinaryWriter(stream);

			// Write output links.
			writer.Write(m_OutputLinks.Count);
			foreach (TOutputLink outputLink in m_OutputLinks)
			{
				// Node count	4 bytes
				writer.Write(outputLink.Connections.Count);
				// For each node
				foreach (TConnection node in outputLink.Connections)
				{
					// Node index	4 bytes
					writer.Write(m_LevelSequence.FindIndexOfSequenceObject(node.Object));
					// Link index	4 bytes
					writer.Write(node.linkIndex);
				}
			}
			
			return true;
		}

		// Called when deserialized. Handles reading data from a save file.
		// Read data, including links to other nodes.
		protected override bool ReadOutputsToStream(Stream stream)
		{
			// Clear connections.
			foreach (TOutputLink outputLink in m_OutputLinks)
			{
				// Only connections are cleared; the links themselves come from the constructor, so
				// the stream must not hold more links than the node created, or the index goes out
				// of range.
				outputLink.Connections.Clear();
			}
			
			// Load internals
			BinaryReader reader = new BinaryReader(stream);

			TConnection conn;
			
			int numOutputLinks = reader.ReadInt32();	// 4 bytes: Number of output links.
			for (int i = 0; i < numOutputLinks; i++)
			{
   				int numNodes = reader.ReadInt32();	// 4 bytes: Number of nodes.
				for (int j = 0; j < numNodes; j++)
				{
					int nodeIndex = reader.ReadInt32();		// 4 bytes: Node index.
					int linkIndex = reader.ReadInt32();		// 4 bytes: Input Link index of the connected node.
					
					conn = new TConnection();
					// Index -1 is written when FindIndexOfSequenceObject finds no target; such a
					// connection is restored with a null Object and a link index of -1.
					if (nodeIndex == -1)	// -1 indicates NULL.
					{
						conn.Object		= null;
						conn.linkIndex	= -1;
					}
					else
					{
						// Indexes refer to the SequenceObjects order at save time, so every object
						// in the sequence must already be created, in the same order, before links
						// are read.
						conn.Object		= m_LevelSequence.SequenceObjects[nodeIndex];
						conn.linkIndex	= linkIndex;
					}
					m_OutputLinks[i].Connections.Add(conn);
				}
			}
			
			return true;
		}
	};
}
