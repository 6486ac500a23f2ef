/*
 * Builds a list from the "gamedata" context: the value at listPath is a list of item paths. From
 * Start on (and again after ContextManager.RefreshContextComponents) it watches that path; on each
 * change it makes one item per entry from itemPrefab under itemRoot and gives the item's
 * ListItemComponentBinding that path. OnListItemsCreatedEvent is raised while the items are active:
 * at once when this object is active, else when it is next enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrataRen.Framework.DataBinding.Core;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ListComponentBinding : MonoBehaviour
	{
		const string CONTEXT_NAME = "gamedata";

		public string listPath;
		public GameObject itemPrefab;
		public Transform itemRoot;

		public event Action OnListItemsCreatedEvent;

		private DataContext context;
		private bool itemsCreatedPending;
		private readonly List<GameObject> items = new List<GameObject>();

		void Start()
		{
			ContextManager.Inst.ContextsRefreshed += Bind;
			Bind();
		}

		void OnDestroy()
		{
			ContextManager.Inst.ContextsRefreshed -= Bind;
		}

		void OnEnable()
		{
			if (itemsCreatedPending)
			{
				RaiseItemsCreated();
			}
		}

		private void Bind()
		{
			if (this == null)
			{
				// destroyed without OnDestroy (an engine reset between runs in one process)
				ContextManager.Inst.ContextsRefreshed -= Bind;
				return;
			}
			var current = ContextManager.Inst[CONTEXT_NAME];
			if (current == null || current == context)
			{
				return;
			}
			context = current;
			context.AddListener(listPath, OnListChanged);
			OnListChanged(context.GetValue<object>(listPath));
		}

		private void OnListChanged(object value)
		{
			if (this == null)
			{
				return;
			}
			foreach (var item in items)
			{
				item.SetActive(false);
				Destroy(item);
			}
			items.Clear();
			var entries = value as IEnumerable;
			if (entries != null)
			{
				foreach (var entry in entries)
				{
					var item = Instantiate(itemPrefab, itemRoot);
					item.SetActive(true);
					foreach (var binding in item.GetComponentsInChildren<ListItemComponentBinding>(true))
					{
						binding.ContextPath = entry.ToString();
					}
					items.Add(item);
				}
			}
			itemsCreatedPending = true;
			if (gameObject.activeInHierarchy)
			{
				RaiseItemsCreated();
			}
		}

		private void RaiseItemsCreated()
		{
			itemsCreatedPending = false;
			if (OnListItemsCreatedEvent != null)
			{
				OnListItemsCreatedEvent();
			}
		}
	}
}
