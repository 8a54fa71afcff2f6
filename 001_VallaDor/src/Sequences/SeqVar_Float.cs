/*
 * Sequence variable holding a float. Its setter also rewrites the caption as the value's text, so
 * the shown caption follows the value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using VallaDor.Objects;
using VallaDor.Core;

namespace VallaDor.Sequences
{
    // Object of value type float
    public class SeqVar_Float : SequenceVariable
    {
        public float ValueFloat { 
            get { return m_Value; } 
            set
            {
                m_Value = value;
                Caption = m_Value.ToString();
            }
        }

        public SeqVar_Float()
        {
            // Going through the property sets the caption to "0" at construction.
            ValueFloat = 0f;
        }

        protected float m_Value;
    }
}
