/*
 * Creates size inactive copies of a prefab under one parent object in advance and lends them out
 * by activating them. An object counts as free again as soon as it is inactive, so nothing has to
 * be handed back explicitly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrataRen.Framework.Pooling{
    [System.Serializable]
    public class Pool
    {
        public string Id;

        [SerializeField]
        GameObject prefab;

        [SerializeField]
        int size;

        Transform parent;

        List<GameObject> pool = new List<GameObject>();

        public void Init()
        {
            // The parent is created only once; calling Init again keeps it but adds another size
            // clones.
            if(parent == null){
                parent = new GameObject (prefab.name + "_pool").transform;
            }

            for (int i = 0; i < size; i++) {
                AddClone ();
            }
        }

        public GameObject GetPooledObject ()
        {
            for (var i = 0; i < pool.Count; i++) {
                // Unity's == treats a destroyed object as null, so a clone destroyed elsewhere is
                // replaced in its slot.
                if (pool [i] == null) {
                    pool [i] = CreateClone ();
                }

                if (!pool [i].activeSelf) {
                    pool [i].SetActive (true);
                    return pool [i];
                }
            }
            // Every clone is in use, so the pool grows by one and keeps the new clone.
            var go = AddClone ();
            go.SetActive (true);
            return go;
        }

        /// <summary>
        /// Add another instance to the pool
        /// </summary>
        GameObject AddClone ()
        {
            var go = CreateClone ();
            pool.Add (go);
            return go;
        }

        /// <summary>
        /// Create a new instance of the pooled object
        /// </summary>
        GameObject CreateClone ()
        {
            var go = GameObject.Instantiate (prefab, Vector3.zero, Quaternion.identity);
            go.transform.SetParent (parent);
            go.SetActive (false);
            return go;
        }

        public void Cleanup()
        {
            foreach (GameObject t in pool)
            {
                GameObject.Destroy(t);
            }
            // Unity defers these destroys to the end of the frame; clearing the list drops the
            // references right away.
            if (parent != null)
                GameObject.Destroy(parent.gameObject);
            pool.Clear();
        }
    }
}
