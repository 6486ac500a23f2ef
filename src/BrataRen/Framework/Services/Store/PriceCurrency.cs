/*
 * What a store item is paid with.
 */
namespace BrataRen.Framework.Services.Store
{
    public enum PriceCurrency
    {
        Unknown,
        Gem,
        RealMoney
    }
}
