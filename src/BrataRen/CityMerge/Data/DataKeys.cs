/*
 * Imported with `using static` by several files; it holds no keys of its own.
 */
namespace BrataRen.CityMerge.Data.DataKeys
{
    public static class DataKeys
    {
    }
}
