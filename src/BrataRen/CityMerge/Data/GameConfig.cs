/*
 * The settings of one town: Data/gameConfig for First, Data/second_world_data for Second.
 *
 * Levels. levelExperience[i] is the total experience needed for level index i (levelExperience[0]
 * is 0). DataProvider.GetPlayerLevel gives that 0-based index; GetRealPlayerLevel gives the level a
 * player sees, index + 1, so a new player is level 1 and World.WorldActivationLevel (8) is reached
 * at index 7. showDropIncreaseLevel is compared with the 0-based index; every other level in this
 * file (cellUnlockLevels, landTierLevels) is a real, 1-based level.
 *
 * Grid. gridWidth x gridHeight cells; cell (x, y) lies at world position
 * (cellOriginX + x * cellSizeX, cellOriginY + y * cellSizeY, 0). cellUnlockLevels[y][x] is the real
 * player level at which cell (x, y) unlocks (1 = open from the start).
 *
 * Camera. landTierLevels holds the real levels at which a new ring of land opens, ascending and
 * starting with 1; the land tier is the last index whose level is reached. cameraSizes,
 * cameraXPositions and cameraYPositions are indexed by that tier.
 *
 * Times are in seconds; mysteryBoxChance is the chance (0..1) that a spawned crate is a mystery box.
 */
using System;

namespace BrataRen.CityMerge
{
    [Serializable]
    public class GameConfig
    {
        public int maxCrates;
        public float crateSpawnTime;
        public float maxOfflineTime;
        public float expFXTime;
        public float cameraZoomOutTime;
        public string[] layerPriority;
        public int showDropIncreaseLevel;
        public float fasterCratesTime;
        public float coolDownTime;
        public float mysteryBoxChance;
        public int mysteryBoxShopCost;

        public int[] levelExperience;

        public int gridWidth;
        public int gridHeight;
        public float cellOriginX;
        public float cellOriginY;
        public float cellSizeX;
        public float cellSizeY;
        public int[][] cellUnlockLevels;

        public int[] landTierLevels;
        public float[] cameraSizes;
        public float[] cameraXPositions;
        public float[] cameraYPositions;
    }
}
