/*
 * When the In link fires, asks the level's world to open the map named by LevelName, tells the
 * game info a new level is opening, then fires Out.
 */
using VallaDor.Sequences;
using VallaDor.Objects;
using Microsoft.Xna.Framework.Input;

namespace SampleGame
{
	public class SeqAct_OpenLevel : SequenceAction
	{
		protected string m_LevelName = "";

		public string LevelName { get { return m_LevelName; } set { m_LevelName = value; } }

		public SeqAct_OpenLevel() : base()
		{
			Caption = "Open Level";
			m_InputLinks.Add(CreateInputLink("In"));
			m_OutputLinks.Add(CreateOutputLink("Out"));
		}

		public override void Activate()
		{
			base.Activate();

			SampleGameInfo gameInfo = (SampleGameInfo)VallaDor.Engine.Instance.GameInfo;

			// With no world, no map request is made and the game info is not notified, but Out
			// still fires.
			if (LevelSequence.Level.World != null)
			{
				LevelSequence.Level.World.RequestOpenMap = m_LevelName;
				gameInfo.OnOpenNewLevel();
			}

			ActivateOutput(0);
		}
	}
}
