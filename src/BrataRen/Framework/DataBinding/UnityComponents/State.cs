/*
 * Serializable record pairing a state id with two GameObject lists and an interactability flag;
 * both lists start empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    [System.Serializable]
    public class State
    {
        public string stateId;
        public List<GameObject> enabledState = new List<GameObject>();
        public List<GameObject> disabledState = new List<GameObject>();
        public bool isInteractable;
    }
}
