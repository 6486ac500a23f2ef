/*
 * The two towns. The value indexes the world arrays and PlayerData.NewWorldData; City is another
 * name for First.
 */
namespace BrataRen.CityMerge.WorldArea
{
    public enum WorldType
    {
        First = 0,
        Second = 1,
        City = First
    }
}
