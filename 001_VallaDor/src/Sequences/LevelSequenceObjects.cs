using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Sequences
{
	/// <summary>
	/// Sequence variable that refers to a level object by name; the lookup happens each time
	/// GetObject is called.
	/// </summary>
	public class SeqVar_Object : SequenceVariable
	{
		protected string m_ObjectName = "";
		/// <summary>
		/// An empty name shows "null" as the caption.
		/// </summary>
		public string ObjectName { get { return m_ObjectName; } set { m_ObjectName = value; Caption = (m_ObjectName.Length > 0) ? m_ObjectName : "null"; } }

		public SeqVar_Object()
		{
			Caption = "null";
		}

		// Get the object referenced.
		// @return Object pointer or NULL if no such object exists.
		public virtual VallaDor.Objects.Object GetObject()
		{
			VallaDor.Objects.Object output = null;
			if (m_LevelSequence != null && m_LevelSequence.Level != null)
			{
				// Returns null while the variable is not attached to a level sequence with a level,
				// or when no actor has this name.
				output = m_LevelSequence.Level.FindActor(m_ObjectName);
			}
			return output;
		}

		public override void UpdateCaption()
		{
			// Check whether object exists.
			if (GetObject() != null)
			{
				Caption = (m_ObjectName.Length > 0) ? m_ObjectName : "null";
			}
			else
			{
				// "?" marks a name that does not resolve to an existing object.
				Caption = "?";
			}
		}
	};

	//
	// SeqEvent_LevelStart
	//
	public class SeqEvent_LevelStart : SequenceEvent
	{
		public SeqEvent_LevelStart()
		{
			Caption = "Level Start";
			// Output 0 is the only output; RaiseEvent activates it.
			m_OutputLinks.Add(CreateOutputLink("Out"));
		}

		// Call the event and set output links active as configured.
		public override void RaiseEvent(VallaDor.Objects.Actor instigator)
		{
			// Activate only output links.
			ActivateOutput(0);
		}
	};

	//
	// SeqAct_TimeDilatation
	//
	public class SeqAct_TimeDilatation : SequenceAction
	{
		protected float m_fTimeDilatation = 1.0f;
		
		public float TimeDilatation { get { return m_fTimeDilatation; } set { m_fTimeDilatation = value; } }

		public SeqAct_TimeDilatation()
		{
			Caption = "Time Dilatation";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
		}
		
		public override void Activate()
		{
			base.Activate();
			
			// Sets the engine-wide time scale; the value stays in effect until something else sets
			// it. 1.0 is the default.
			VallaDor.Engine.Instance.TimeDilatation = m_fTimeDilatation;
			
			ActivateOutput(0);
		}
	}
}
