/*
 * Data/Buildings/building_data: every building of both towns and every crate.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.CityMerge.Data
{
    [Serializable]
    public class BuildingData
    {
        public List<BuildingVO> buildingData;
        public List<CrateVO> crateData;
    }
}
