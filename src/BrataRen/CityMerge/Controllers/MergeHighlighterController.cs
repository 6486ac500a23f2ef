/*
 * While a building is dragged, marks the cells of the buildings it can merge with (same type and
 * level, not a crate) as MergeHighlighted; Clear puts those cells back to Normal.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.Controllers
{
    /// <summary>
    /// Holds the highlighted cells between HighlightMerges and Clear, so Clear has to run on the
    /// same instance that did the highlighting.
    /// </summary>
    public class MergeHighlighterController : ISystem
    {
        private readonly World _world;
        /// <summary>
        /// The cells this instance turned MergeHighlighted, each held once, so that Clear puts back
        /// exactly those cells and no others.
        /// </summary>
        private readonly List<GridCellController> highlighted = new List<GridCellController>();

        public MergeHighlighterController(World world)
        {
            _world = world;
        }

        public void HighlightMerges(Entity selected)
        {
            // A null selection, an entity without a building, or a crate highlights nothing.
            if (selected == null || !selected.hasBuilding || selected.hasCrate)
                return;

            foreach (var entity in _world.GetAllBuildingEntities())
            {
                // Skips the dragged entity itself, crates, entities not on a grid, and any
                // building whose type or level differs from the selection's.
                if (entity == selected || entity.hasCrate || !entity.hasGrid
                    || entity.building.buildingType != selected.building.buildingType || entity.building.level != selected.building.level)
                    continue;

                var position = entity.grid.gridPosition;
                // A linear search of the grid's cells by coordinate; a building whose position
                // matches no cell is passed over.
                var cell = _world.GridController.Cells.Find(c => c.coordinate.x == position.x && c.coordinate.y == position.y);
                if (cell == null)
                    continue;

                var cellController = cell.view.GetComponent<GridCellController>();
                cellController.SetState(GridCellController.CellState.MergeHighlighted);
                // A second HighlightMerges before Clear sets the state again but still keeps one
                // entry per cell.
                if (!highlighted.Contains(cellController))
                    highlighted.Add(cellController);
            }
        }

        public void Clear()
        {
            foreach (var cellController in highlighted)
                cellController.SetState(GridCellController.CellState.Normal);
            // Emptying the list means a later Clear leaves these cells alone.
            highlighted.Clear();
        }
    }
}
