/*
 * Soft-currency generation for an entity: the amount produced, the period between payouts and when
 * the next payout is due.
 */
using Entitas;
using Entitas.CodeGenerator;
using UnityEngine;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class SoftCurrencyGenerator : IComponent
    {
        public double softCurrencyGen;
        public float softCurrencyGenPeriod;
        public float nextSoftCurrGenTime;
    }
}
