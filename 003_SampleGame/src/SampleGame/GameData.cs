/*
 * Keeps the game's saved state: a global highscore table, a record holder for each level, and
 * per-player progress (level scores, lock flags, collected items, volumes), stored as one binary
 * file on the player's storage device. One GameData object sits in a static field and is used
 * through static methods. These methods look up the current player by GameStaticData.PlayerName
 * and pass per-player work to GameUserData, which keeps one LevelUserData per level index.
 * Initialize must run first: it decides whether storage is used, sets the player name and calls
 * Load, which may replace the object with one read from disk. Save and Load both wait on a shared
 * handle around their storage access.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Diagnostics;


#region XBOX
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
#endregion

using VallaDor;
using VallaDor.Core;
using VallaDor.Game;



namespace SampleGame
{
/// <summary>
/// Singleton holder of all saved data; the instance fields are private and changed only through the
/// static methods below.
/// </summary>
[System.Serializable]
public class GameData
{
    //// STATIC ////////////////////////////////////////////////////////////////////////
    static private GameData m_DefaultInstance = new GameData();
    /// <summary>
    /// Returns whatever object Load last installed, so a reference kept from before a Load may be a
    /// stale object.
    /// </summary>
    static public GameData Instance
    {
        get { return m_DefaultInstance; }
    }

    /// <summary>
    /// Gates every storage access in Load and Save. It is not part of the binary file, so Load sets
    /// it again after reading.
    /// </summary>
    private bool m_bAutosave;

    //// PUBLIC ////////////////////////////////////////////////////////////////////////

    public List<string> HighscoreNames { get { return m_HighscoreNames; } }
    /// <summary>
    /// The two highscore properties return the live lists, not copies, and must stay the same
    /// length and in descending score order, because StoreLevelScore inserts by walking them in
    /// step.
    /// </summary>
    public List<int> HighscoreValues { get { return m_HighscoreValues; } }
    
    /// <summary>
    /// Turned off by Initialize when no gamer is signed in, and by Load or Save when the device is
    /// missing or disconnected.
    /// </summary>
    public bool AutosaveEnabled
    {
        get    { return m_bAutosave; }
        set    { m_bAutosave = value;  }
    }

    // INITIALIZATION
    static public void Initialize()
    {
        // The stored device is cleared before anything else, so Load and Save only see a device
        // chosen after this call.
        GameStaticData.ClearXnaUserDevice();
        // The gamer is found by the controlling player's index; a null result (nobody signed in
        // there) leaves PlayerName unchanged and disables storage.
        SignedInGamer player = SignedInGamer.SignedInGamers[Engine.Instance.GameInfo.ControllingPlayer];
        if (player != null)
        {
            m_DefaultInstance.AutosaveEnabled = true;
            GameStaticData.PlayerName = player.Gamertag;
        }
        else
        {
            m_DefaultInstance.AutosaveEnabled = false;
        }

        // Load runs last so it uses the autosave flag and player name set just above.
        Load();
    }

    // LOAD
    static public void Load()
    {
        // Stays null unless the current player already has an entry in the dictionary below.
        GameUserData gameUserdata = null;

        // Read the data from the file
        if ( m_DefaultInstance.AutosaveEnabled )
        {
            // Wait for exclusive access to the storage
            GameStaticData.StorageContainerMRE.WaitOne();
            // WaitOne followed by Reset claims the shared handle; Set at the end releases it after
            // the try/catch, so a caught exception still frees it.
            GameStaticData.StorageContainerMRE.Reset();
            try
            {
                StorageDevice device = GameStaticData.XnaUserDevice;
                if (device != null  &&  device.IsConnected)
                {
                    using (StorageContainer container = device.OpenContainer("MechanoidsArmy"))
                    {
                        // The file path is built inside the opened container, and the container is
                        // disposed by the using block once reading ends.
                        String filename = Path.Combine(container.Path, GameStaticData.DataFilename);

                        if (File.Exists(filename))
                        {
                            using (FileStream settingsFile = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // An empty file is skipped and the current object is kept, as it
                                // is when the file is missing.
                                if (settingsFile.Length > 0)
                                {
                                    GameData data = ReadFromFile(settingsFile);
                                    if (data != null)
                                    {
                                        // A successful read replaces the whole singleton,
                                        // including its highscore tables, with the data from disk.
                                        m_DefaultInstance = data;
                                        m_DefaultInstance.AutosaveEnabled = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A missing or disconnected device turns off storage, so the player gets fresh
                    // user data below and Save later does nothing.
                    m_DefaultInstance.AutosaveEnabled = false;
                }
            }
            catch (Exception e)
            {
                // Any read error is only traced, and the object held before the attempt stays in
                // place.
                Trace.WriteLine("Data Load Failure: " + e.ToString());
            }
            GameStaticData.StorageContainerMRE.Set();
        }
        // A fresh GameUserData replaces the player's entry when there is none, or when storage is
        // off; with storage off this throws away any progress held in memory.
        if ( !m_DefaultInstance.m_GameUserData.TryGetValue(GameStaticData.PlayerName, out gameUserdata)  ||  !m_DefaultInstance.AutosaveEnabled)
        {
            gameUserdata = new GameUserData();
            m_DefaultInstance.m_GameUserData[GameStaticData.PlayerName] = gameUserdata;
        }
        // Level 2 is unlocked on every load, so a new player always has a playable level.
        gameUserdata.UnlockLevel(2); // Unlock first level

        // Apply user settings
        Engine.Instance.AudioMgr.MusicVolume = gameUserdata.MusicVolume;
        // Volumes go from the player's data to the audio manager only here; the setters further
        // down just store the values.
        Engine.Instance.AudioMgr.EffectsVolume = gameUserdata.EffectsVolume;
    }
    // SAVE
    static public void Save()
    {
        if ( m_DefaultInstance.AutosaveEnabled )
        {
            // Wait for exclusive access to the storage
            GameStaticData.StorageContainerMRE.WaitOne();
            GameStaticData.StorageContainerMRE.Reset();
            try
            {
                StorageDevice device = GameStaticData.XnaUserDevice;
                if (device != null  &&  device.IsConnected)
                {
                    // The same container name and file name as in Load are used, so a save can be
                    // read back.
                    using (StorageContainer container = device.OpenContainer("MechanoidsArmy"))
                    {
                        String filename = Path.Combine(container.Path, GameStaticData.DataFilename);

                        // FileMode.Create overwrites an existing file, so the file always holds
                        // exactly the latest full snapshot.
                        using (FileStream stream = File.Open(filename, FileMode.Create, FileAccess.Write))
                        {
                            m_DefaultInstance.WriteToFile(stream);
                        }
                    }
                }
                else
                {
                    // Storage stays off for the rest of the session; only a new Initialize with a
                    // connected device can turn it back on.
                    m_DefaultInstance.AutosaveEnabled = false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Settings Load Failure: " + e.ToString());
            }
            GameStaticData.StorageContainerMRE.Set();
        }
    }

    /// <summary>
    /// Parallel lists: HighscoreNames[i] scored HighscoreValues[i]. The constructor seeds ten
    /// entries in descending order.
    /// </summary>
    private List<string>    m_HighscoreNames = new List<string>();
    private List<int>       m_HighscoreValues = new List<int>();
    /// <summary>
    /// Keyed by level index and kept in step with m_LevelHighscoreValues by StoreLevelScore; a
    /// level missing from both has no record yet.
    /// </summary>
    private Dictionary<int,string> m_LevelHighscoreNames = new Dictionary<int, string>();
    private Dictionary<int, int> m_LevelHighscoreValues = new Dictionary<int,int>();
    /// <summary>
    /// Per-player progress keyed by player name; entries are created on demand by
    /// GetPlayerGameUserData and by Load.
    /// </summary>
    private Dictionary<string, GameUserData> m_GameUserData = new Dictionary<string, GameUserData>();
    
    
    // Singleton constructor: needed to set highscore names!
    private GameData()
    {
        // These defaults are what a new player sees. ReadFromFile also starts from them and keeps
        // them when the file's version is not 0.
        m_HighscoreNames.Add("Nova");
        m_HighscoreNames.Add("Talon");
        m_HighscoreNames.Add("Quill");
        m_HighscoreNames.Add("Brisk");
        m_HighscoreNames.Add("Juno");
        m_HighscoreNames.Add("Vega");
        m_HighscoreNames.Add("Orrin");
        m_HighscoreNames.Add("Kestrel");
        m_HighscoreNames.Add("Lumen");
        m_HighscoreNames.Add("Sable");
   
        m_HighscoreValues.Add(9500);
        m_HighscoreValues.Add(9300);
        m_HighscoreValues.Add(9000);
        m_HighscoreValues.Add(8800);
        m_HighscoreValues.Add(8600);
        m_HighscoreValues.Add(8300);
        m_HighscoreValues.Add(8100);
        m_HighscoreValues.Add(8000);
        m_HighscoreValues.Add(7800);
        m_HighscoreValues.Add(7500);

        // Seeded level records start at index 2, the same level that Load always unlocks.
        m_LevelHighscoreNames.Add(2, "Nova");
        m_LevelHighscoreValues.Add(2, 1100);

		m_LevelHighscoreNames.Add(3, "Talon");
        m_LevelHighscoreValues.Add(3, 1000);

		m_LevelHighscoreNames.Add(4, "Quill");
        m_LevelHighscoreValues.Add(4, 900);

        m_LevelHighscoreNames.Add(5, "Nova");
        m_LevelHighscoreValues.Add(5, 600);

        m_LevelHighscoreNames.Add(6, "Nova");
        m_LevelHighscoreValues.Add(6, 600);

        m_LevelHighscoreNames.Add(7, "Talon");
        m_LevelHighscoreValues.Add(7, 1100);

        m_LevelHighscoreNames.Add(8, "Nova");
        m_LevelHighscoreValues.Add(8, 600);

        m_LevelHighscoreNames.Add(9, "Nova");
        m_LevelHighscoreValues.Add(9, 600);

        m_LevelHighscoreNames.Add(10, "Talon");
        m_LevelHighscoreValues.Add(10, 600);

        m_LevelHighscoreNames.Add(11, "Quill");
        m_LevelHighscoreValues.Add(11, 700);

        m_LevelHighscoreNames.Add(12, "Nova");
        m_LevelHighscoreValues.Add(12, 450);

        m_LevelHighscoreNames.Add(13, "Nova");
        m_LevelHighscoreValues.Add(13, 350);

        m_LevelHighscoreNames.Add(14, "Nova");
        m_LevelHighscoreValues.Add(14, 600);

        m_LevelHighscoreNames.Add(15, "Talon");
        m_LevelHighscoreValues.Add(15, 500);

    }



    // Get player data for input player name
    static private GameUserData GetPlayerGameUserData(string playerName)
    {
        // Get-or-create: a player with no entry gets a new GameUserData that is stored right away,
        // so later calls return the same object and it is saved by Save.
        GameUserData gameUserdata = new GameUserData();
        if (m_DefaultInstance.m_GameUserData.ContainsKey(playerName))
        {
            gameUserdata = m_DefaultInstance.m_GameUserData[playerName];
        }
        else
        {
            m_DefaultInstance.m_GameUserData[playerName] = gameUserdata;
        }

        return gameUserdata;
    }
    // Store level score
    static public bool StoreLevelScore(int levelIdx, int levelScore)
    {
        // Store score with player
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // The player's own best is raised first, so GetGlobalScore below already includes this
        // score.
        gameUserdata.StoreLevelScore(levelIdx, levelScore);

        bool relevanceResult = false;
        // Update Level relevance
        if (m_DefaultInstance.m_LevelHighscoreValues.ContainsKey(levelIdx))
        {
            // Only a strictly higher score takes the record; a tie keeps the earlier holder and
            // returns false.
            if (m_DefaultInstance.m_LevelHighscoreValues[levelIdx] < levelScore)
            {
                relevanceResult = true;
                m_DefaultInstance.m_LevelHighscoreValues[levelIdx] = levelScore;
                m_DefaultInstance.m_LevelHighscoreNames[levelIdx] = GameStaticData.PlayerName;
            }
        }
        else
        {
            // A level with no record yet takes any score, even 0, and reports it as a new record.
            relevanceResult = true;
            m_DefaultInstance.m_LevelHighscoreValues[levelIdx] = levelScore;
            m_DefaultInstance.m_LevelHighscoreNames[levelIdx] = GameStaticData.PlayerName;
        }

        // Update score relevance
        {
            // The global table ranks the player's summed best scores over all levels, not this
            // single level score.
            int globalScore = GetGlobalScore();
            // Walks the table from the top, assuming descending order. Example: values 9500, 9300,
            // 9000, 8800, 8600, … and a player who is not in the table with a total of 8700.
            // Entries 0 to 3 are higher, so at i=4 the score is inserted and the old last entry is
            // dropped. A total of 7000 beats no entry, and the table is left unchanged.
            for (int i = 0; i < m_DefaultInstance.HighscoreValues.Count; ++i)
            {
                // Check if player has a score but is not top 10 yet
                if (m_DefaultInstance.HighscoreNames[i] == GameStaticData.PlayerName)
                {
                    // Update the score and leave
                    if (m_DefaultInstance.HighscoreValues[i] < globalScore)
                        m_DefaultInstance.HighscoreValues[i] = globalScore;
                    // Finding the player's own name first means no lower entry can be beaten, so
                    // the loop stops whether or not the value was raised.
                    break;
                }
                else if (globalScore > m_DefaultInstance.HighscoreValues[i])
                {
                    // Index of the last entry
                    int prevIndex = m_DefaultInstance.HighscoreValues.Count - 1;

                    // Found a better score
                    // Insert the result and shuffle entries
                    m_DefaultInstance.HighscoreValues.Insert(i, globalScore);
                    m_DefaultInstance.HighscoreNames.Insert(i, GameStaticData.PlayerName);
                    // Insert has made the lists one entry longer. If i was the last index, the old
                    // last entry now sits after the player and is the one that drops off. It is
                    // removed before the break, so the table keeps its length.
                    if (i == prevIndex)
                    {
                        // If he was on the last position, drop the old last entry and leave
                        m_DefaultInstance.HighscoreValues.RemoveAt(prevIndex + 1);
                        m_DefaultInstance.HighscoreNames.RemoveAt(prevIndex + 1);
                        break;
                    }
                    else
                    {
                        // The player's older, lower entry may sit further down; removing it keeps
                        // each name at most once and brings the list back to its length.
                        bool found = false;
                        // Look for a previous entry on the list
                        for (int j = i + 1; j < m_DefaultInstance.HighscoreValues.Count; ++j)
                        {
                            if (m_DefaultInstance.HighscoreNames[j] == GameStaticData.PlayerName)
                            {
                                found = true;
                                m_DefaultInstance.HighscoreValues.RemoveAt(j);
                                m_DefaultInstance.HighscoreNames.RemoveAt(j);
                                break;
                            }
                        }
                        // Removing either the old entry or the last one leaves the lists at their
                        // previous length.
                        if (found) break;
                        else
                        {
                            // Didn't find a previous entry, remove last element
                            m_DefaultInstance.HighscoreValues.RemoveAt(prevIndex + 1);
                            m_DefaultInstance.HighscoreNames.RemoveAt(prevIndex + 1);
                        }
                    }
                    break;
                }
            }
        }

        // Reports only whether the level record changed; the global table changes are not
        // reflected here.
        return relevanceResult;
    }

    // Store the full list of collected items (the Nuts)
    static public void StoreItemList(List<string> items)
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // The player's list is replaced as a whole, not merged, so the argument must hold all
        // items collected so far.
        gameUserdata.StoreItemList(items);
    }

    // Get full list of collected items
    static public List<string> GetItemList()
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // Returns the player's live list, so changes made by the caller go straight into the saved
        // data.
        return gameUserdata.PickedItems;
    }

    // Get level best score
    static public int GetLevelBestScore(int levelIdx)
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // A level never scored returns 0 and also gets an entry created as a side effect.
        return gameUserdata.GetlevelBestScore(levelIdx);
    }

    // Get absolute level best score (value)
    static public int GetLevelAbsoluteBestScoreValue(int levelIdx)
    {
        int score = 0;

        if (m_DefaultInstance.m_LevelHighscoreValues.ContainsKey(levelIdx))
        {
            // Unknown levels give 0, which StoreLevelScore would treat as having no record to
            // beat.
            score = m_DefaultInstance.m_LevelHighscoreValues[levelIdx];
        }

        return score;
    }

    // Get absolute level best score (player name)
    static public string GetLevelAbsoluteBestScoreName(int levelIdx)
    {
        // Unknown levels give an empty name.
        string score = "";

        if (m_DefaultInstance.m_LevelHighscoreNames.ContainsKey(levelIdx))
        {
            score = m_DefaultInstance.m_LevelHighscoreNames[levelIdx];
        }

        return score;
    }

    // Get number of collected items (nuts) in specified level
    static public int GetLevelNuts(int levelIdx)
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // Counting depends on the item naming rule used by GameUserData.GetLevelNuts.
        return gameUserdata.GetLevelNuts(levelIdx);
    }

    // Get number of gathered nuts (items) globally
    static public int GetNutCount()
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // Counts all distinct collected items across every level.
        return gameUserdata.GetNutCount();
    }

    // Get global score
    static public int GetGlobalScore()
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        return gameUserdata.GetGlobalScore();
    }

    // Get level lock state
    static public bool IsLevelLocked(int levelIdx)
    {
        // The cast requires the engine's game info to be a SampleGameInfo; any other type throws
        // InvalidCastException here.
        SampleGameInfo sampleInfo = (SampleGameInfo)Engine.Instance.GameInfo;

        // In trial mode...

        if (BaseGame.IsTrialMode)
        {
            // Only allow the first five levels
            return(levelIdx > 5);
        }


        // Is this the special last level?
        if (levelIdx == sampleInfo.LevelCount)
        {
            // Check collected nuts
            GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
            // Only the level whose index equals LevelCount is gated by items. For instance, if
            // NutsToUnlock were 20, a player holding 12 items would see it locked. The per-level
            // Locked flags are not consulted by this method.
            return (gameUserdata.GetNutCount() < sampleInfo.NutsToUnlock);
        }

        // Outside trial mode, every level other than the last is reported unlocked.
        return false;
    }

    // Unlock level
    static public void UnlockLevel(int levelIdx)
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // Sets the per-level flag only; GameData.IsLevelLocked above does not read it.
        gameUserdata.UnlockLevel(levelIdx);
    }

    // Set Music Volume
    static public void SetMusicVolume(float fVolume)
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        // Takes effect on the audio manager only on the next Load.
        gameUserdata.MusicVolume = fVolume;
    }
    // Set Effects volume
    static public void SetEffectsVolume(float fVolume)
    {
        GameUserData gameUserdata = GetPlayerGameUserData(GameStaticData.PlayerName);
        gameUserdata.EffectsVolume = fVolume;
    }



    /// <summary>
    /// Layout: Int32 version 0, then each collection as an Int32 count followed by its items, in
    /// the order names, values, level names, level values, user data. ReadFromFile must read the
    /// same fields in the same order.
    /// </summary>
    private void WriteToFile(FileStream file)
    {
        // BinaryWriter writes strings with a length prefix, which is how ReadString later finds
        // where each string ends.
        BinaryWriter writer = new BinaryWriter(file);

        writer.Write((Int32)0); // Version Number

        // Highscore names
        {
            writer.Write((Int32)m_HighscoreNames.Count);
            foreach (string name in m_HighscoreNames)
                writer.Write(name);

        }
        // Highscore values
        {
            writer.Write((Int32)m_HighscoreValues.Count);
            foreach (int value in m_HighscoreValues)
                writer.Write(value);

        }
        // Level highscore names
        {
            // Values.Count equals the key count, so the count matches the number of index/name
            // pairs that follow.
            writer.Write((Int32)m_LevelHighscoreNames.Values.Count);
            foreach (int levelIdx in m_LevelHighscoreNames.Keys)
            {
                writer.Write((Int32)levelIdx);
                writer.Write(m_LevelHighscoreNames[levelIdx]);
            }
        }

        // Level highscore values
        {
            writer.Write((Int32)m_LevelHighscoreValues.Values.Count);
            foreach (int levelIdx in m_LevelHighscoreValues.Keys)
            {
                writer.Write((Int32)levelIdx);
                writer.Write((Int32)m_LevelHighscoreValues[levelIdx]);
            }
        }

        // Player game user data
        {
            writer.Write((Int32)m_GameUserData.Values.Count);
            foreach(string name in m_GameUserData.Keys)
            {
                writer.Write(name);
                // Each player's block follows that player's name directly, with no length of its
                // own, so the reader must consume exactly what GameUserData.Write produced.
                m_GameUserData[name].Write(writer);
            }
        }

        // Closing the BinaryWriter also closes the underlying stream; the caller's using block
        // then has nothing left to release.
        writer.Close();
    }


    private static GameData ReadFromFile(FileStream file)
    {
        // The new object starts with the constructor's defaults, and each section clears them
        // before filling it from the file.
        GameData data = new GameData();

        BinaryReader reader = new BinaryReader(file);

        int versionNumber = reader.ReadInt32();

        // Any other version number skips all sections and returns the default tables with no
        // player data.
        if (versionNumber == 0)
        {
            // Highscore names
            int count = reader.ReadInt32();
            data.m_HighscoreNames.Clear();
            for (int i = 0; i < count; ++i)
                data.HighscoreNames.Add(reader.ReadString());

            // Highscore values
            count = reader.ReadInt32();
            data.m_HighscoreValues.Clear();
            for (int i = 0; i < count; ++i)
                data.HighscoreValues.Add(reader.ReadInt32());

            // Level Highscore names
            count = reader.ReadInt32();
            data.m_LevelHighscoreNames.Clear();
            for (int i = 0; i < count; ++i)
            {
                int levelIdx = reader.ReadInt32();
                string value = reader.ReadString();
                // Indexer assignment, unlike Add, lets a repeated level index in the file
                // overwrite the earlier one instead of throwing.
                data.m_LevelHighscoreNames[levelIdx] = value;
            }

            // Level Highscore values
            count = reader.ReadInt32();
            data.m_LevelHighscoreValues.Clear();
            for (int i = 0; i < count; ++i)
            {
                int levelIdx = reader.ReadInt32();
                int value = reader.ReadInt32();
                data.m_LevelHighscoreValues[levelIdx] = value;
            }
            // Player game user data
            count = reader.ReadInt32();
            data.m_GameUserData.Clear();
            for (int i = 0; i < count; ++i)
            {
                string name = reader.ReadString();
                // The player data is read in place, straight after its name, mirroring
                // WriteToFile.
                data.m_GameUserData[name] = GameUserData.Read(reader);
            }
        }

        // A truncated file throws EndOfStreamException from one of the reads above; Load catches
        // it and keeps its previous object.
        reader.Close();

        return data;
    }
}



/// <summary>
/// One player's progress and settings; it is created on demand and written into its owner's
/// GameData file.
/// </summary>
[System.Serializable]
public class GameUserData
{
    //// PRIVATE ////////////////////////////////////////////////////////////////////////
    private float m_fMusicVolume = 0.6f;
    /// <summary>
    /// Defaults used for a new player; Load passes both volumes to the audio manager.
    /// </summary>
    private float m_fEffectsVolume = 1.0f;

    /// <summary>
    /// Keyed by level index; an entry appears whenever any method asks about a level, not only
    /// after it is played.
    /// </summary>
    private Dictionary<int, LevelUserData> m_LevelUserData = new Dictionary<int,LevelUserData>();
    /// <summary>
    /// Distinct item identifiers; GetLevelNuts expects each one to start with a map name followed
    /// by a '.'.
    /// </summary>
    private List<string> m_PickedItems = new List<string>();

    //// PUBLIC ////////////////////////////////////////////////////////////////////////

    public float MusicVolume {
        get    { return m_fMusicVolume; }
        set    { m_fMusicVolume = value; }
    }

    public float EffectsVolume {
        get    { return m_fEffectsVolume; }
        set    { m_fEffectsVolume = value; }
    }

    public List<string> PickedItems { get { return m_PickedItems; } }

    // Store score
    public void StoreLevelScore(int levelIdx, int score)
    {
        LevelUserData userData = GetLevelUserData(levelIdx);
        // Keeps the maximum only; a lower or equal score, including any negative score against the
        // initial 0, changes nothing.
        if (score > userData.Score)
        {
            userData.Score = score;
        }
    }

    // Store Items that have been collected
    public void StoreItemList(List<string> items)
    {
        // Duplicates are dropped while copying, so ["a.1", "a.1", "b.2"] gives two items.
        m_PickedItems.Clear();
        foreach (string item in items)
        {
            if (m_PickedItems.IndexOf(item) == -1)
            {
                m_PickedItems.Add(item);
            }
        }
    }

    // Get score for specified level
    public int GetlevelBestScore(int levelIdx)
    {
        LevelUserData userData = GetLevelUserData(levelIdx);
        return userData.Score;
    }

    // Get number of items collected in level
    public int GetLevelNuts(int levelIdx)
    {
        SampleGameInfo sampleInfo = (SampleGameInfo)Engine.Instance.GameInfo;
        // Items are matched against the map name of the given level index.
        string levelName = sampleInfo.GetMapName(levelIdx);

        int nuts = 0;
        string word;
        foreach (string item in m_PickedItems)
        {
            // The text before the first '.' is the level name, so "level3.nut2" counts for a map
            // named "level3". An item with no '.' makes IndexOf return -1, and Substring then
            // throws.
            word = item.Substring(0, item.IndexOf('.'));
            if (word == levelName)
            {
                ++nuts;
            }
        }

        return nuts;
    }

    // Get number of items collected
    public int GetNutCount()
    {
        return m_PickedItems.Count;
    }

    // Get global score (sum of level scores)
    public int GetGlobalScore()
    {
        int globalScore = 0;

        // Sums every level entry, including entries created only by lookups, which add 0. Levels
        // with bests 500 and 300 give 800.
        foreach (LevelUserData data in m_LevelUserData.Values)
        {
            globalScore += data.Score;
        }

        return globalScore;
    }

    // Get level lock state
    public bool IsLevelLocked(int levelIdx)
    {
        LevelUserData userData = GetLevelUserData(levelIdx);
        // A level never seen before is created here and reports locked, since LevelUserData starts
        // locked.
        return userData.Locked;
    }

    // Unlock specified level
    public void UnlockLevel(int levelIdx)
    {
        LevelUserData userData = GetLevelUserData(levelIdx);
        userData.Locked = false;
    }


    /// <summary>
    /// Layout: two floats, an Int32 item count and the item strings, then an Int32 level count
    /// followed by index, lock flag and score for each level. Read must follow the same order.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
        // Store settings;
        writer.Write(m_fMusicVolume);
        writer.Write(m_fEffectsVolume);

        // Store picked items
        writer.Write(m_PickedItems.Count);
        foreach(string item in m_PickedItems)
        {
            writer.Write(item);
        }

        // Store level data
        writer.Write(m_LevelUserData.Values.Count);
        foreach (int levelIdx in m_LevelUserData.Keys)
        {
            writer.Write(levelIdx);
            writer.Write(m_LevelUserData[levelIdx].Locked);
            writer.Write(m_LevelUserData[levelIdx].Score);
        }
    }
    /// <summary>
    /// Builds a new object from the stream and leaves the reader right after this player's block,
    /// ready for the next name in GameData.ReadFromFile.
    /// </summary>
    public static GameUserData Read(BinaryReader reader)
    {
        GameUserData data = new GameUserData();
        data.m_fMusicVolume = reader.ReadSingle();
        data.m_fEffectsVolume = reader.ReadSingle();

        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            data.PickedItems.Add(reader.ReadString());
        }

        count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            int levelIdx = reader.ReadInt32();
            LevelUserData userData = new LevelUserData();
            userData.Locked = reader.ReadBoolean();
            userData.Score = reader.ReadInt32();
            // A repeated level index overwrites the earlier entry instead of throwing.
            data.m_LevelUserData[levelIdx] = userData;
        }

        return data;
    }

    //// PRIVATE ////////////////////////////////////////////////////////////////////////
    private LevelUserData GetLevelUserData(int levelIdx)
    {
        // Get-or-create, as in GameData.GetPlayerGameUserData: the new entry is stored, so changes
        // to the returned object persist.
        LevelUserData result = new LevelUserData();
        if (m_LevelUserData.ContainsKey(levelIdx))
        {
            result = m_LevelUserData[levelIdx];
        }
        else
        {
            m_LevelUserData[levelIdx] = result;
        }
        return result;
    }
}


/// <summary>
/// Per-level progress; a new one starts locked with a score of 0, and GameUserData.UnlockLevel
/// clears the lock.
/// </summary>
[System.Serializable]
public class LevelUserData
{
    private int     m_iScore = 0;
    private bool    m_bLocked = true;

    public int Score
    {
        get { return m_iScore; }
        set { m_iScore = value; }
    }
    public bool Locked
    {
        get { return m_bLocked; }
        set { m_bLocked = value; }
    }
}

}
