/*
 * Base for reference-counted resources. Init binds a valid ResourceName and marks the object
 * valid. AddRef and ReleaseRef move a count that starts at 1 for the creator. The release that
 * brings the count to zero calls Dispose, which subclasses can override and which clears the valid
 * flag.
 */
using System;
using VallaDor.Core;

namespace VallaDor.Core
{
    public class Resource : IDisposable
    {
        public ResourceName ResourceName { get { return m_ResourceName; } }
        public int RefCount { get { return m_RefCount; } }
        public Boolean IsValid { get { return m_bInit; } }

        public virtual Boolean Init(ResourceName resname)
        {
            // An invalid name throws instead of returning false, so a call that returns at all
            // returns true.
            m_bInit = resname.IsValid;
            if (m_bInit) m_ResourceName = resname;
            else throw new ArgumentNullException("Resource Name", "Unable to create resource without valid resource name.");

            return m_bInit;
        }

        public virtual void Dispose()
        {
            m_bInit = false;
        }

        public int AddRef()
        {
            m_RefCount++;
            return m_RefCount;
        }

        public int ReleaseRef()
        {
            m_RefCount--;
            // Only an exact arrival at zero disposes. After one AddRef, two ReleaseRef calls are
            // needed (2 to 1 to 0).
            if (m_RefCount == 0)
            {
                Dispose();
            }
            return m_RefCount;
        }

        protected Boolean m_bInit;
        protected ResourceName m_ResourceName;
        protected int m_RefCount = 1;
    }
}
