/*
 * Holds game-wide data for the sample game. This includes a fixed level table built in the
 * constructor, plus the score, time, checkpoint and picked or killed records of the level being
 * played. Level getters take a table index, and GetLevelIndex maps a map name to that index, so
 * the order of the AddLevel calls defines every index and the next-map chain. OnOpenNewLevel
 * resets the per-level state when a level starts. OnCheckpointReached snapshots CurrentTime and
 * CurrentScore, which this class only stores and never advances itself.
 */
using System;
using System.Collections.Generic;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using Microsoft.Xna.Framework;


namespace SampleGame
{
	public class SampleGameInfo : GameInfo
	{
		private Matrix			m_ReferenceTransform = Matrix.Identity;

		private UISceneInGameHUD	m_GameHUD = null;
		private UISceneIntroHUD		m_IntroHUD = null;

		// level table
		private List<TLevelData>		m_GameLevels = new List<TLevelData>();

		private int		m_iCurrentScore = 0;

		private int			m_iLastCheckpoint = 0;
		private TimeSpan	m_LastCheckpointTime = TimeSpan.Zero;
		private int			m_iLastCheckpointScore = 0;

		private TimeSpan	m_CurrentTime = TimeSpan.Zero;

		/// <summary>
		/// Keys are the map name directly followed by the actor name. Entries are only added, and
		/// are cleared only by OnOpenNewLevel.
		/// </summary>
		private List<string>		m_KilledEnemies = new List<string>();

		private List<string>		m_PickedItems = new List<string>();

		private bool		m_bShowPressStart = true;
		private bool		m_bOpenLevelCompletedMenu = false;

		private bool		m_bShowAutosaveWarning = true;

		// time bonus in seconds
		private int			m_TimeBonusA = 600;
		private int			m_TimeBonusB = 300;
		private int			m_TimeBonusC = 150;


		private bool		m_bGameStarted = false;


		// properties
		public Matrix ReferenceTransform { get { return m_ReferenceTransform; } set { m_ReferenceTransform = value; } }

		public UISceneInGameHUD GameHUD { get { return m_GameHUD; } set { m_GameHUD = value; } }
		public UISceneIntroHUD IntroHUD { get { return m_IntroHUD; } set { m_IntroHUD = value; } }
		
		public int CurrentScore { get { return m_iCurrentScore; } set { m_iCurrentScore = value; } }
		public TimeSpan CurrentTime { get { return m_CurrentTime; } set { m_CurrentTime = value; } }

		public int LastCheckpoint { get { return m_iLastCheckpoint; } set { m_iLastCheckpoint = value; } }
		public TimeSpan LastCheckpointTime { get { return m_LastCheckpointTime; } set { m_LastCheckpointTime = value; } }
		public int LastCheckpointScore { get { return m_iLastCheckpointScore; } set { m_iLastCheckpointScore = value; } }


		public bool ShowPressStart { get { return m_bShowPressStart; } set { m_bShowPressStart = value; } }

		public bool OpenLevelCompletedMenu { get { return m_bOpenLevelCompletedMenu; } set { m_bOpenLevelCompletedMenu = value; } }

		/// <summary>
		/// Returns the live list rather than a copy, so changes made through it affect
		/// NotifyItemPicked and CheckItemPicked.
		/// </summary>
		public List<string> PickedItems { get { return m_PickedItems; } }

		public int LevelCount { get { return m_GameLevels.Count - 2; } }
		/// <summary>
		/// The constructor adds 18 rows, so LevelCount is 16 and this gives (16 - 2) * 4 = 56.
		/// </summary>
		public int NutsToUnlock { get { return (LevelCount - 2) * 4; } }

		public int TimeBonusA { get { return m_TimeBonusA; } }
		public int TimeBonusB { get { return m_TimeBonusB; } }
		public int TimeBonusC { get { return m_TimeBonusC; } }

		public bool ShowAutosaveWarning { get { return m_bShowAutosaveWarning; } set { m_bShowAutosaveWarning = value; } }

		public bool GameStarted { get { return m_bGameStarted; } set { m_bGameStarted = value; } }


		// structs
		private struct TLevelData
		{
			public string	LevelName;
			public string	LevelDescription;
			public string	MusicTrack;

			public int IconX;
			public int IconY;
			/// <summary>
			/// These are upper time limits in whole seconds for results 0, 1 and 2 of
			/// GetLevelTimeBonus. The checks run A, B, C in that order, so a later limit smaller
			/// than an earlier one is never reached.
			/// </summary>
			public int	BonusA;
			public int	BonusB;
			public int	BonusC;
		}

		public SampleGameInfo()
		{
			// the project name will be used to load classes and data
			// it has to have the same name as the folder where the classes are located
			m_ProjectName = "SampleGame";
			
			m_AudioManagerClass = typeof(SampleGameAudioManager);


			m_PlayerControllerClass = typeof(SamplePlayerController);

			m_PlayerPawnClass = null;
			m_PlayerPawnMesh = new ResourceName();



			// AddLevel(map name, level description, music track name, bonus A time, bonus B time, bonus C time, level preview X, level preview Y)
			AddLevel("MainMenu", "", "Menu", 0, 0, 0, 0, 0);

			// Table index follows call order: MainMenu is 0, Level_Intro 1, LevelProto2 2, and so
			// on up to Level_Robots at 17.
			AddLevel("Level_Intro", "Introduction", "", 0, 0, 0, 512, 128);

			// The call order, not the name, decides what GetNextMapName returns. For example,
			// Level_A02 is followed by Level_A07, not Level_A03.
			AddLevel("LevelProto2", "Welcome to NEXUS-9", "Ingame1", 50, 75, 100, 0, 0);
			AddLevel("Level_A03", "Meet the VT-J robot", "Ingame1", 60, 90, 120, 128, 0);
			AddLevel("Level_A02", "Heavy machinery", "Ingame2", 65, 97, 130, 256, 0);
			AddLevel("Level_A07", "The outer space", "", 120, 150, 180, 768, 0);
			AddLevel("Level_A04", "Buttons & Switchs", "Menu", 110, 165, 220, 384, 0);
			AddLevel("Level_A06", "A light in the dark", "", 65, 95, 130, 640, 0);
			AddLevel("Level_A05", "Transporter", "Ingame1", 100, 150, 200, 512, 0);
			AddLevel("Level_A08", "Transport system", "Ingame2", 55, 65, 75, 896, 0);
			AddLevel("Level_A09", "Encounter", "Ingame2", 50, 60, 70, 0, 1 * 128);
			AddLevel("Level_A10", "Raining bombs", "Menu", 75, 105, 150, 1 * 128, 1 * 128);
			AddLevel("Level_A11", "Learn to fly", "Ingame1", 50, 75, 100, 2 * 128, 1 * 128);
			AddLevel("Level_A13", "Asteroid alert!", "", 120, 150, 180, 5 * 128, 1 * 128);
			AddLevel("Level_A12", "Jump master", "Ingame2", 75, 115, 150, 3 * 128, 1 * 128);
			AddLevel("Level_A15", "The core is near", "", 60, 90, 120, 6 * 128, 1 * 128);
			AddLevel("Level_A14", "Team power", "Ingame1", 75, 115, 150, 7 * 128, 1 * 128);

			AddLevel("Level_Robots", "", "Ingame2", 0, 0, 0, 0, 0);


			m_ReferenceTransform = Microsoft.Xna.Framework.Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(-90.0f), 0.0f, 0.0f);
		}

		/// <summary>
		/// Appends a row without checking for duplicate names; GetLevelIndex would then find only
		/// the first.
		/// </summary>
		private void AddLevel(string levelName, string levelDescription, string musicTrack, int bonusA, int bonusB, int bonusC, int iconX, int iconY)
		{
			TLevelData levelData = new TLevelData();
			levelData.LevelName = levelName;
			levelData.LevelDescription = levelDescription;
			levelData.MusicTrack = musicTrack;
			levelData.BonusA = bonusA;
			levelData.BonusB = bonusB;
			levelData.BonusC = bonusC;
			levelData.IconX = iconX;
			levelData.IconY = iconY;
			
			m_GameLevels.Add(levelData);
		}


		// returns the map name of the level
		public string GetMapName(int levelIndex)
		{
			return m_GameLevels[levelIndex].LevelName;
		}

		// returns the name of the next map
		public string GetNextMapName(string currentMap)
		{
			// The loop stops one short of the end so that i + 1 stays in range. An unknown name or
			// the last row gives null, and "MainMenu" gives "Level_Intro".
			for(int i = 0; i < m_GameLevels.Count - 1; ++i)
			{
				if(currentMap == m_GameLevels[i].LevelName)
				{
					return m_GameLevels[i + 1].LevelName;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses a linear, case-sensitive search that returns the first match or -1. The index-based
		/// getters throw on -1.
		/// </summary>
		public int GetLevelIndex(string levelName)
		{
			for(int i = 0; i < m_GameLevels.Count; ++i)
			{
				if(levelName == m_GameLevels[i].LevelName)
				{
					return i;
				}
			}

			return -1;
		}

		public string GetLevelDescription(int index)
		{
			return m_GameLevels[index].LevelDescription;
		}

		public string GetLevelMusicTrack(int index)
		{
			return m_GameLevels[index].MusicTrack;
		}

		// returns a value between 0 and 3
		public int GetLevelTimeBonus(int index, TimeSpan levelTime)
		{
			// The cast truncates, so 75.9 s counts as 75. For LevelProto2 (50, 75, 100): 50 s
			// gives 0, 75.9 s gives 1, 100 s gives 2 and 101 s gives 3. Rows whose limits are all
			// 0 give 0 only for times under one second.
			int iTime = (int)levelTime.TotalSeconds;
			if(iTime <= m_GameLevels[index].BonusA)
			{
				return 0;
			}
			else if(iTime <= m_GameLevels[index].BonusB)
			{
				return 1;
			}
			else if(iTime <= m_GameLevels[index].BonusC)
			{
				return 2;
			}

			return 3;
		}

		public Rectangle GetLevelIconRectangle(int index)
		{
			return new Rectangle(m_GameLevels[index].IconX, m_GameLevels[index].IconY, 128, 128);
		}

		/// <summary>
		/// Returns true and records the pair only the first time a map and actor name is reported;
		/// repeats return false.
		/// </summary>
		public bool NotifyEnemyKilled(string currentMap, Actor actor)
		{
			string strPath = currentMap + actor.Name;

			bool bPicked = false;
			foreach(string item in m_KilledEnemies)
			{
				if(item == strPath)
				{
					bPicked = true;
					break;
				}
			}

			if(!bPicked)
			{
				m_KilledEnemies.Add(strPath);
			}

			return !bPicked;
		}

		/// <summary>
		/// Same first-time rule as NotifyEnemyKilled, but the key puts a "." between the map and
		/// actor name.
		/// </summary>
		public bool NotifyItemPicked(string currentMap, Actor actor)
		{
			string strPath = currentMap + "." + actor.Name;

			bool bPicked = false;
			foreach(string item in m_PickedItems)
			{
				if(item == strPath)
				{
					bPicked = true;
					break;
				}
			}

			if(!bPicked)
			{
				m_PickedItems.Add(strPath);
			}

			return !bPicked;
		}

		public bool CheckItemPicked(string currentMap, Actor actor)
		{
			string strPath = currentMap + "." + actor.Name;

			bool bPicked = false;
			foreach(string item in m_PickedItems)
			{
				if(item == strPath)
				{
					bPicked = true;
					break;
				}
			}

			return bPicked;
		}


		public void OnOpenNewLevel()
		{
			m_iLastCheckpoint = 0;
			m_LastCheckpointTime = TimeSpan.Zero;
			m_iLastCheckpointScore = 0;

			m_iCurrentScore = 0;
			m_CurrentTime = TimeSpan.Zero;

			m_KilledEnemies.Clear();
			m_PickedItems.Clear();

			// Refills the list after Clear with the entries from GameData, so those keys count as
			// already picked in the new level.
			List<string> itemList = GameData.GetItemList();
			foreach(string item in itemList)
			{
				m_PickedItems.Add(item);
			}
		}

		public void OnCheckpointReached(int checkpointId)
		{
			// TimeSpan and int are value types, so later changes to CurrentTime or CurrentScore
			// leave this snapshot unchanged.
			m_iLastCheckpoint = checkpointId;
			m_LastCheckpointTime = m_CurrentTime;
			m_iLastCheckpointScore = CurrentScore;
		}
	}
}
