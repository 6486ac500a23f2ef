/*
 * Serializable spawn data: a list of entries, each pairing a weight with a building type and
 * level.
 */
using System;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge
{
    [Serializable]
    public class BuildingSpawning
    {
         public Cargo[] buildings;
         
    }

    [Serializable]
    public class Cargo
    {
        public float weight;
        public BuildingType type;
        public int level;
    }
}
