/*
 * Sequence action that ends a level in one of two ways, chosen by OpenLevelCompleteMenu, and then
 * always fires its single output. With the flag set, which is the default, it only raises the game
 * info's level-completed-menu flag. Otherwise it requests the next map directly and tells the game
 * info that a new level is opening.
 */
using VallaDor.Sequences;
using VallaDor.Objects;

namespace SampleGame
{
    public class SeqAct_OpenNextLevel : SequenceAction
    {
        public SeqAct_OpenNextLevel()
        {
            Caption = "Open Next Level";

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
        }


        #region Public properties

        public bool OpenLevelCompleteMenu
        {
            get { return m_bOpenLevelCompleteMenu; }
            set { m_bOpenLevelCompleteMenu = value; }
        }

        #endregion


        #region Protected members

        protected bool m_bOpenLevelCompleteMenu = true;

        #endregion


        public override void Activate()
        {
            base.Activate();
            SampleGameInfo gameInfo = (SampleGameInfo)VallaDor.Engine.Instance.GameInfo;

            if (m_bOpenLevelCompleteMenu)
            {
                gameInfo.OpenLevelCompletedMenu = true;
            }
            else
            {
                if (LevelSequence.Level.World != null)
                {
                    string strNextLevel = gameInfo.GetNextMapName(LevelSequence.Level.World.CurrentMap);
                    // A null next-map name leaves RequestOpenMap untouched, yet OnOpenNewLevel
                    // below is still called.
                    if (strNextLevel != null)
                    {
                        LevelSequence.Level.World.RequestOpenMap = strNextLevel;
                    }
                }
                gameInfo.OnOpenNewLevel();
            }

            ActivateOutput(0);
        }
    }
}
