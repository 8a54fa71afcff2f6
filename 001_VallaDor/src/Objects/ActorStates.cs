/*
 * A named-state machine: GotoState calls EndState with the new name, then BeginState with the
 * previous one. NAME_NONE counts as no state and gets neither hook.
 */
using VallaDor.Core;

namespace VallaDor.Objects
{
    public partial class Actor
    {
        protected virtual void BeginState(EName prevState) { }
        protected virtual void EndState(EName nextState) { }

        /// <summary>
        /// EndState runs before the name changes, so IsInState still reports the old state inside
        /// it. Re-entering the current state does nothing.
        /// </summary>
        public void GotoState(EName state)
        {
            if (m_CurrentStateName != state)
            {
                if(m_CurrentStateName != EName.NAME_NONE)
                    EndState(state);

                EName prevState = m_CurrentStateName;
                m_CurrentStateName = state;

                if (m_CurrentStateName != EName.NAME_NONE)
                    BeginState(prevState);
            }
        }

        public bool IsInState(EName state)
        {
            return m_CurrentStateName == state;
        }
    }
}
