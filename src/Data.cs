using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// A data object's progress. SaveContext keeps the record in PlayerPrefs under the object's
    /// key, and LoadContext brings it back, so progress outlives a reload of the data.
    /// </summary>
    public class Context<TRecord> where TRecord : new()
    {
        public TRecord record;
        private string key;

        public void LoadContext(string _key)
        {
            key = _key;
            if (PlayerPrefs.HasKey(key))
            {
                record = JsonReader.Deserialize<TRecord>(PlayerPrefs.GetString(key));
            }
            else if (record == null)
            {
                record = new TRecord();
            }
        }

        public void SaveContext()
        {
            PlayerPrefs.SetString(key, JsonWriter.Serialize(record));
            PlayerPrefs.Save();
        }
    }

    public class Root
    {
        public Quest[] quests;
        public Package[] packages;
        public UserData userdata;
        public DailyPuzzleData dailypuzzledata;

        public Package currentPackage;
        public Level currentLevel;

        /// <summary>
        /// Restores every saved record and reads each package's levels from its package file.
        /// </summary>
        public void LoadContext()
        {
            for (int i = 0; i < quests.Length; i++)
            {
                quests[i].LoadContext("Quest_" + i);
            }
            foreach (Package package in packages)
            {
                package.LoadContext("Package_" + package.name);
                try
                {
                    package.levels = JsonReader.Deserialize<Level[]>(JsonFileSystem.Read(package.name + "_package"));
                }
                catch (FileNotFoundException)
                {
                    // A package the level editor has not written yet has no levels.
                    package.levels = new Level[0];
                }
                foreach (Level level in package.levels)
                {
                    level.LoadContext("Level_" + package.name + "_" + level.num);
                }
            }
            userdata.LoadContext("UserData");
            dailypuzzledata.LoadContext("DailyPuzzleData");
        }

        // One star for each cleared level.
        public int StarCount()
        {
            return packages.Sum(package => package.ClearCount());
        }

        public int PackageClearCount()
        {
            return packages.Count(package => package.record.isClear);
        }

        public int QuestClearCount()
        {
            return quests.Count(quest => quest.record.isClear);
        }
    }

    public class Quest : Context<Quest.Record>
    {
        public class Record
        {
            public bool isClear;
            public bool isRecive;
            public bool isClearAnimation;
            public bool isNew;
        }

        public string title;
        public string desc;
        public string successmethod;
        public string cleartarget;
        public string action;
        public string reward;
        public int rewardCount;
        public int updateNumber;
    }

    public class Package : Context<Package.Record>
    {
        public class Record
        {
            public bool isClear;
            public bool isLocked;
            public bool isAchieveRegist;
            public bool isNewUnlock;
            public bool isClearAnimation;
            public bool isUnlockAnimation;
            public bool isNew;
        }

        public string name;
        public string iap;
        public bool isDaily;
        public bool isRotateMode;
        public int updateNumber;
        public Level[] levels = new Level[0];

        /// <summary>
        /// Cleared levels among the first count levels, or among all of them when count is -1.
        /// </summary>
        public int ClearCount(int count = -1)
        {
            return levels.Take(count < 0 ? levels.Length : count).Count(level => level.record.isClear);
        }

        public int OpenCount()
        {
            return levels.Count(level => !level.record.locked);
        }
    }

    /// <summary>
    /// A level as the level editor writes it: each piece's cells as x + y * width.
    /// </summary>
    public class Level : Context<Level.Record>
    {
        public class Record
        {
            public bool locked = true;
            public bool isClear;
        }

        public int num;
        public int width;
        public int height;
        public int blockcount;
        public byte[][] level;
        public byte[] hinder;
        public byte[] index;
        public byte[] rotateIndex;
        public bool isDouble;
        public bool isRotate;
        public bool isFake;
        public bool isReverse;
    }

    public class UserData : Context<UserData.Record>
    {
        public class Record
        {
            public bool isReviewed;
            public bool isRotateLocked;
            public int allMoveCount;
        }
    }

    public class DailyPuzzleData : Context<DailyPuzzleData.Record>
    {
        public class Record
        {
            // One for each GameType.
            public bool[] dailyRecived = new bool[3];
        }
    }
}
