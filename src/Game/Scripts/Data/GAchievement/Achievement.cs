/*
 * Achievement definitions (read from DataProvider.ACHIEVEMENTS_PATH) and the saved progress of
 * each. Prerequisites: 0 or -1 marks a starting achievement (-1 a hidden one: it never advances,
 * and the panel shows it only when saved as claimable); any other value is the Id that must be done first.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge.WorldArea;

namespace Game.Scripts.Data.GAchievement
{
    public enum AchievementType
    {
        Move,
        Merge,
        UnboxCrate,
        UnboxMystery,
        Tap,
        Buy,
        Experience,
        Having,
        Discover
    }

    public enum AchievementState
    {
        Active = 0,
        Claim = 1,
        Done = 2
    }

    [Serializable]
    public class Achievement
    {
        public int Id;
        public string Name;
        public string Description;
        public AchievementType Type;
        public WorldType World;
        public double Target;
        public double Reward;
        public int[] Prerequisites;
    }

    [Serializable]
    public class AchievementList
    {
        public List<Achievement> Achievements;
    }

    [Serializable]
    public class PlayerAchievementData
    {
        public int Id;
        public double Value;
        public AchievementState State;
    }
}
