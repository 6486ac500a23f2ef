/*
 * Raised by the currency shop and the restore of purchases when a better-crates tier is bought.
 */
using BrataRen.CityMerge.Data;

namespace BrataRen.CityMerge
{
    public delegate void OnBetterCratesPurchase(BetterCrateType type);
}
