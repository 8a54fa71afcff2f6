/*
 * Root base class with a name and a free-form tag, plus empty virtual hooks for disposal and for
 * loading and unloading resources. The name is read-only from outside and changes only through
 * SetName or in subclasses.
 */
using System;
using System.Xml.Serialization;
using VallaDor.Core;

namespace VallaDor.Objects
{
    public class Object : IDisposable
    {
        public string Name { get { return m_Name; } }

        public String Tag
        {
            set { m_Tag = value; }
            get { return m_Tag; }
        }
        
        public virtual void Dispose()
        {
        }

        public virtual void LoadResources()
        {
        }

        public virtual void UnloadResources()
        {
        }

        public void SetName(String name)
        {
            m_Name = name;
        }
        protected String m_Name;
        protected String m_Tag;
    }
}
