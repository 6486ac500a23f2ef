/*
 * An item made by ListComponentBinding: ContextPath is the item's absolute path in the context
 * ("achievements_item.3"), set before the item's Start runs.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ListItemComponentBinding : MonoBehaviour
	{
		public string ContextPath { get; set; }

		protected virtual void Start()
		{
		}
	}
}
