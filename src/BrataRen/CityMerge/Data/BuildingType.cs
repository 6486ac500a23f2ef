/*
 * The building lines; a building merges only with one of the same type and level. Data files
 * write them by name.
 */
namespace BrataRen.CityMerge
{
    public enum BuildingType
    {
        Residential,
        Commercial,
        Park,
        Service,
        Monument
    }
}
