/*
 * Controller is a non-static actor holding at most one Pawn. Posses releases any current pawn
 * before taking the new one, and Dispose unpossesses before normal actor teardown.
 */
namespace VallaDor.Objects.Controllers
{
    public class Controller : Actor
    {
        #region Members
        protected Pawn m_Pawn;
        #endregion

        #region Properties
        public Pawn Pawn { get { return m_Pawn; } }
        #endregion

        public Controller()
        {
            m_bStatic = false;
        }

        public Controller(int id)
            :base(id)
        {
            m_bStatic = false;
        }

        public override void Dispose()
        {
            Unposses();
            base.Dispose();
        }
        #region Virtuals
        public virtual void Posses(Pawn P)
        {
            //Release old Pawn
            if (m_Pawn != null)
            {
                Unposses();
            }

            // P is dereferenced, so it cannot be null. OnPossesed runs after m_Pawn is set, so
            // Pawn already returns P during the callback.
            m_Pawn = P;

            m_Pawn.OnPossesed(this);
        }

        public virtual void Unposses()
        {
            if (m_Pawn != null)
            {
                // The pawn is notified while m_Pawn still refers to it. The field is cleared
                // afterwards.
                m_Pawn.OnUnposses();
                m_Pawn = null;
            }
        }

        public virtual void PawnDied()
        {
        }
        #endregion
    }
}
