/*
 * On each Execute, reports to TrackerPayload the share of the world's unlocked grid cells that
 * hold an entity; for example, 6 occupied out of 8 unlocked gives 0.75.
 */
using Entitas;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.Controllers
{
    public class GridCapacityController : IInitializeSystem, IExecuteSystem
    {
        private readonly World _world;
        public GridCapacityController(World world)
        {
            _world = world;
        }

        public void Initialize()
        {
        }

        public void Execute()
        {
            var cellCounter = 0;
            foreach (var cell in _world.GridController.GetUnlockedCells())
            {
                if (_world.GridController.IsOccupied(cell.coordinate.x, cell.coordinate.y))
                    cellCounter++;
            }

            // With no unlocked cells this is 0 / 0f, which yields NaN.
            var capacity = cellCounter / (float)_world.GridController.GetUnlockedCells().Count;
            TrackerPayload.SetCapacity(capacity);
        }
    }
}
