/*
 * The grid of one town, built from its GameConfig: gridWidth x gridHeight cells, cell (x, y) at
 * (cellOriginX + x * cellSizeX, cellOriginY + y * cellSizeY, 0), each with a GridCellController
 * view from the cell prefab. A cell unlocks once the town's real player level reaches its
 * cellUnlockLevels[y][x]. A cell is occupied when an entity of this town in the WorldManager has
 * its grid position there. Positioning an entity sets its grid position and its town at once,
 * places or tweens its view and adds it to the WorldManager; persist saves the map.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.WorldArea
{
    public class Cell
    {
        public CityIntVector2 coordinate;
        public bool isUnlocked;
        public bool isTempLocked;
        public GameObject view;
    }

    public class WGridController : IInitializeSystem
    {
        const string CELL_PREFAB_PATH = "Prefabs/Grid/cell";

        private readonly WorldType _type;
        private readonly GameConfig _config;
        private readonly WorldManager _worldManager;
        private readonly GameDataContext _gameDataContext;
        private readonly CameraSizeController _cameraSizeController;
        private DataProvider dataProvider;

        public List<Cell> Cells = new List<Cell>();

        public WGridController(WorldType type, GameConfig config, WorldManager worldManager, GameDataContext gameDataContext,
            UINavigationController navigationController, CameraSizeController cameraSizeController)
        {
            _type = type;
            _config = config;
            _worldManager = worldManager;
            _gameDataContext = gameDataContext;
            _cameraSizeController = cameraSizeController;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            var prefab = Resources.Load<GameObject>(CELL_PREFAB_PATH);
            for (int y = 0; y < _config.gridHeight; y++)
            {
                for (int x = 0; x < _config.gridWidth; x++)
                {
                    var view = Object.Instantiate(prefab);
                    view.name = string.Format("cell_{0}_{1}_{2}", _type, x, y);
                    view.transform.position = GetCellPosition(x, y);
                    view.GetComponent<GridCellController>().SetUnlocked(false, false);
                    Cells.Add(new Cell { coordinate = new CityIntVector2(x, y), view = view });
                }
            }
            UnlockCells(false);
        }

        public Vector3 GetCellPosition(int x, int y)
        {
            return new Vector3(_config.cellOriginX + x * _config.cellSizeX, _config.cellOriginY + y * _config.cellSizeY, 0);
        }

        Cell GetCell(int x, int y)
        {
            return IsValidX(x) && IsValidY(y) ? Cells[y * _config.gridWidth + x] : null;
        }

        /// <summary>
        /// The cell whose centre is nearest to the world position (on the grid plane).
        /// </summary>
        public Cell GetNerbyCell(Vector3 worldPosition)
        {
            Cell nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (var cell in Cells)
            {
                var position = GetCellPosition(cell.coordinate.x, cell.coordinate.y);
                float distance = (position.x - worldPosition.x) * (position.x - worldPosition.x) + (position.y - worldPosition.y) * (position.y - worldPosition.y);
                if (distance < nearestDistance)
                {
                    nearest = cell;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        public bool IsValidX(int x, int width = 1)
        {
            return x >= 0 && x + width <= _config.gridWidth;
        }

        public bool IsValidY(int y, int height = 1)
        {
            return y >= 0 && y + height <= _config.gridHeight;
        }

        /// <summary>
        /// Whether an entity of that size fits at (x, y): inside the grid, on unlocked, free cells.
        /// </summary>
        public bool IsValidPosition(int x, int y, CityIntVector2 dimensions)
        {
            if (!IsValidX(x, dimensions.x) || !IsValidY(y, dimensions.y))
                return false;
            for (int j = y; j < y + dimensions.y; j++)
                for (int i = x; i < x + dimensions.x; i++)
                    if (!GetCell(i, j).isUnlocked || IsOccupied(i, j))
                        return false;
            return true;
        }

        public Entity GetEntity(int x, int y)
        {
            return _worldManager.GetAllGridEntities(_type).FirstOrDefault(e => e.grid.gridPosition.x == x && e.grid.gridPosition.y == y);
        }

        public Entity GetEntity(CityIntVector2 position)
        {
            return GetEntity(position.x, position.y);
        }

        public bool IsOccupied(int x, int y)
        {
            return GetEntity(x, y) != null;
        }

        public bool IsOccupied(Cell cell)
        {
            return IsOccupied(cell.coordinate.x, cell.coordinate.y);
        }

        public bool IsCellUnlocked(CityIntVector2 position)
        {
            var cell = GetCell(position.x, position.y);
            return cell != null && cell.isUnlocked;
        }

        public bool IsCellTempLocked(int x, int y)
        {
            var cell = GetCell(x, y);
            return cell != null && cell.isTempLocked;
        }

        public bool IsCellTempLocked(CityIntVector2 position)
        {
            return IsCellTempLocked(position.x, position.y);
        }

        public List<Cell> GetUnlockedCells()
        {
            return Cells.Where(c => c.isUnlocked).ToList();
        }

        public int GetNumEmptyCells()
        {
            return Cells.Count(c => c.isUnlocked && !IsOccupied(c));
        }

        /// <summary>
        /// Puts the entity's view back on its own cell.
        /// </summary>
        public void PositionEntity(Entity entity, bool persist)
        {
            PositionEntity(entity, entity.grid.gridPosition.x, entity.grid.gridPosition.y, persist);
        }

        public void PositionEntity(Entity entity, int x, int y, bool persist = false)
        {
            SetGridPosition(entity, x, y);
            entity.view.SetViewToPosition(GetCellPosition(x, y));
            AddToWorld(entity, persist);
        }

        /// <summary>
        /// Like PositionEntity, but the view moves there over duration. The grid position changes at
        /// once, so a swap partner (other) can take the old cell in the same frame.
        /// </summary>
        public void LerpEntityToPosition(Entity entity, int x, int y, bool persist, Entity other, LeanTweenType easeType, float duration)
        {
            SetGridPosition(entity, x, y);
            entity.view.LerpViewToPosition(GetCellPosition(x, y), duration, easeType);
            AddToWorld(entity, persist);
        }

        void SetGridPosition(Entity entity, int x, int y)
        {
            var dimensions = entity.hasGrid ? entity.grid.dimensions : new CityIntVector2(1, 1);
            entity.ReplaceGrid(dimensions, new CityIntVector2(x, y));
            entity.ReplaceWorld(_type);
        }

        void AddToWorld(Entity entity, bool persist)
        {
            if (!_worldManager.worldEntities.Contains(entity))
                _worldManager.AddEntity(entity, persist);
            else if (persist)
                _worldManager.PersistMapChanges();
        }

        /// <summary>
        /// Unlocks the cells the town's level has reached, with the unlock effect, the sound and the
        /// camera zoom-out when this town is on screen.
        /// </summary>
        public void TryUnlockCells()
        {
            UnlockCells(true);
        }

        void UnlockCells(bool showUnlock)
        {
            int level = dataProvider.GetRealPlayerLevel(_type);
            bool unlocked = false;
            foreach (var cell in Cells)
            {
                if (cell.isUnlocked || _config.cellUnlockLevels[cell.coordinate.y][cell.coordinate.x] > level)
                    continue;
                cell.isUnlocked = true;
                cell.view.GetComponent<GridCellController>().SetUnlocked(true, showUnlock);
                unlocked = true;
            }

            if (!unlocked || !showUnlock)
                return;
            if (_type == WorldType.First)
                _gameDataContext.UpdateGreenlandIsFull(false);
            else
                _gameDataContext.UpdateSunsetIsFull(false);
            if (_type == World.ActiveWorld)
            {
                AudioController.Inst.PlayEffect("landUnlocked", false);
                _cameraSizeController.UpdateSizeAndPosition();
            }
        }
    }
}
