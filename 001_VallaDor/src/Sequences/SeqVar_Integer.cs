/*
 * Sequence variable holding an integer whose caption is reset to the value's text on every
 * assignment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace VallaDor.Sequences
{
    public class SeqVar_Integer : SequenceVariable
    {
        protected int m_Value;
        public int ValueInteger { 
            set
            {
                m_Value = value;
                Caption = m_Value.ToString();
            }
            get
            {
                return m_Value;
            }
        }

        public SeqVar_Integer()
            : base()
        {
            // Assigning through the property rather than the field sets the caption to "0" from
            // construction.
            ValueInteger = 0;
        }
    }
} 
