/*
 * Raised by the currency shop and the settings restore when a better-crates tier is bought.
 */
using BrataRen.CityMerge.Data;

namespace BrataRen.CityMerge.UI
{
    public delegate void OnBetterCratesPurchase(BetterCrateType type);
}
