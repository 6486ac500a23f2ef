/*
 * The events the gameplay controllers raise: a building moved or two buildings merged
 * (GameController), a crate opened (CrateOpenerController) and a new gold rate (GoldPerMinuteController).
 */
using Entitas;

namespace BrataRen.CityMerge.Controllers
{
    public delegate void BuildingMoveEvent(Entity building, CityIntVector2 oldPosition);
    public delegate void BuildingMergeEvent(Entity dragged, Entity collided);
    public delegate void CrateOpenEvent(Entity building);
    public delegate void CurrencyPerMinuteChange(double currency);
}
