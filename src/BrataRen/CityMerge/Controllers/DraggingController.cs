/*
 * Lets the player pick up a grid entity of this world and drag it under the pointer. On
 * LeftMouseDown, the target is chosen by raycast and layer priority. Then each Execute frame with
 * a selection fires OnDragStart once, moves the view to the pointer and highlights the cell under
 * it along with possible merges. On LeftMouseUp, handlers get OnDragEnd, the sort order and
 * highlights are reset, and the selection state is cleared.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Notifications;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using IDragHandler = BrataRen.CityMerge.Controls.IDragHandler;

namespace BrataRen.CityMerge.Controllers {
	public class DraggingController : IActionReceiver, IInitializeSystem, IExecuteSystem {

		private readonly World _world;

		#region fields
		/// <summary>
		/// Layer names in the order they win in GetInputTarget, filled from the world config in
		/// Initialize.
		/// </summary>
		public string[] layerPriority;

		Entity selectedObject;
		bool isDragging = false;

		private List<IDragHandler> dragHandlers = new List<IDragHandler>();
		private MergeHighlighterController mergeHighlightController;
		private Cell lastCellDrag;

		#endregion
		#region public methods

		public DraggingController(World world) {
			this._world = world;
			mergeHighlightController = this._world.MergeHighlightController;
		}

		public void Initialize() {
			layerPriority = _world.WorldConfig.layerPriority;
			Singleton<InputManager>.Inst.BindReceiver("LeftMouseDown", this);
			Singleton<InputManager>.Inst.BindReceiver("LeftMouseUp", this);
		}

		public bool OnActionTrigger(string actionID, EventSystem current) {
			switch (actionID) {
				case "LeftMouseDown":
					return HandleLeftMouseDown(current);
				case "LeftMouseUp":
					return HandleLeftMouseUp(current);
			}
			return false;
		}

		public bool OnActionEnd(string actionID, EventSystem current) {
			return true;
		}

		/// <summary>
		/// Duplicates are ignored, and handlers are notified in the order they were added.
		/// </summary>
		public void AddDragHandler(IDragHandler handler) {
			if (!dragHandlers.Contains(handler))
				dragHandlers.Add(handler);
		}

		public void Execute() {
			if (selectedObject != null) {

				// isDragging makes OnDragStart fire once per pick-up; HandleLeftMouseUp clears it.
				if (!isDragging) {
					isDragging = true;

					InformStartDrag(selectedObject);
				}

				PositionOnGrid(selectedObject);
				UpdateGridHighlightPosition();
			}
		}

		void InformStartDrag(Entity entity) {
			foreach (var handler in dragHandlers) {
				handler.OnDragStart(entity);
			}
		}
		
		/// <summary>
		/// On Android and iOS the first touch is used, and the zero vector is returned when there
		/// is no touch; other platforms use the mouse.
		/// </summary>
		private Vector2 GetFingerTouchHack()
		{
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (Input.touchCount > 0)
					return Input.touches[0].position;
			}
			else
			{
				return Input.mousePosition;
			}
			return default(Vector2);
		}

		public void PositionOnGrid(Entity entity) {
			var screenPos = GetFingerTouchHack();
			Vector3 pos = Camera.main.ScreenToWorldPoint(screenPos);

			// Depth is fixed one unit past the camera's z rather than taken from the grid.
			pos.z = Camera.main.transform.position.z + 1;
			entity.view.view.transform.position = pos;
		}


		/// <summary>
		/// Acts only when the pointer changes cell: the new cell gets OnDragEnter, the old one gets
		/// OnDragLeave, and merge highlights are recomputed.
		/// </summary>
		void UpdateGridHighlightPosition() {
			Vector3 mouseWorldPosition = GetMouseTerrainPos();

			Cell cell = _world.GridController.GetNerbyCell(mouseWorldPosition);
			if (cell != lastCellDrag) {
				cell.view.GetComponent<GridCellController>().OnDragEnter();
				mergeHighlightController.HighlightMerges(selectedObject);
			}

			if (lastCellDrag != cell && lastCellDrag != null) {
				lastCellDrag.view.GetComponent<GridCellController>().OnDragLeave();
				mergeHighlightController.HighlightMerges(selectedObject);
			}
			lastCellDrag = cell;
		}

		/// <summary>
		/// Uses the mouse position even on touch devices, and returns Vector3.zero when the ray
		/// misses the Terrain layer.
		/// </summary>
		public static Vector3 GetMouseTerrainPos() {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;

			int layerMask = 1 << LayerMask.NameToLayer("Terrain");
			if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask)) {
				return hit.point;
			}
			return Vector3.zero;
		}

		/// <summary>
		/// Rejects presses over UI or while the tutorial blocks dragging. The selection is dropped
		/// when the entity belongs to another world or sits on a temporarily locked cell. A held
		/// entity is raised to sort layer 20 until release.
		/// </summary>
		public bool HandleLeftMouseDown(EventSystem current) {
			if (current.IsUIObject() || !TutorialScriptLibrary.CanGameDrag())
				return false;

			selectedObject = GetInputTarget();

			if (!DoesEntityBelongThisWorld(selectedObject)) {
				selectedObject = null;
				return false;
			}

			if (selectedObject != null && _world.GridController.IsCellTempLocked(selectedObject.grid.gridPosition)) {
				selectedObject = null;
				return false;
			}

			if (selectedObject != null) {
				selectedObject.view.SetSpriteRendererSortLayer(20);
			}

			return true;
		}


		Entity GetInputTarget() {

			int buildingsLayerMask = 1 << LayerMask.NameToLayer("Buildings");
			int dragLayerMask = 1 << LayerMask.NameToLayer("DragLayer");

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, buildingsLayerMask | dragLayerMask);

			// Priority is the outer loop, so a hit on an earlier-listed layer wins regardless of
			// hit distance.
			foreach (string layer in layerPriority)
				for (int i = 0; i < hits.Length; i++) {
					RaycastHit hit = hits[i];
					if (hit.collider.gameObject.layer == LayerMask.NameToLayer(layer)) {
						switch (layer) {
							case "Buildings":
								return _world.WorldManager.GetEntityWithView(hit.transform.gameObject);
							case "DragLayer":
								return _world.WorldManager.GetEntityWithView(hit.transform.gameObject);
						}
					}
				}
			return null;
		}

		bool HandleLeftMouseUp(EventSystem current) {

			// A release over UI is still handled while dragging, so dropping onto a panel ends the
			// drag.
			if (current.IsUIObject() && !isDragging)
				return false;

			// Without a selected entity of this world, the release is not consumed and no state is
			// reset.
			if (!DoesEntityBelongThisWorld(selectedObject))
				return false;

			if (selectedObject != null) {
				selectedObject.view.SetSpriteRendererSortLayer(10);
				InformEndDrag(selectedObject);
			}
			if (lastCellDrag != null) {
				lastCellDrag.view.GetComponent<GridCellController>().SetState(GridCellController.CellState.Normal);
			}

			mergeHighlightController.Clear();

			isDragging = false;
			selectedObject = null;
			lastCellDrag = null;
			return true;
		}

		private bool DoesEntityBelongThisWorld(Entity entity) {
			return entity != null && entity.hasWorld && entity.world.WorldType == _world.Type;
		}

		private void InformEndDrag(Entity entity) {
			foreach (var handler in dragHandlers) {
				handler.OnDragEnd(entity);
			}
		}
		#endregion
	}
}
