/*
 * An asset that owns a set of object pools: Start builds every pool, Destroy tears them all down,
 * and RequestGameObject hands out an active object from the pool whose Id matches.
 */
using System;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.Logger;

namespace  BrataRen.Framework.Pooling
{   
    [CreateAssetMenu(fileName = "PoolingSystem", menuName = "BrataRen/Pooling System")]
    public class PoolProvider : ScriptableObject, IProvider
    {
        [SerializeField]
        private Pool[] pools;

        public void Awake()
        {
            
        }

        public void Start()
        {
            foreach (Pool pool in pools)
            {
                pool.Init();
            }
        }

        public void Destroy()
        {
            foreach (Pool pool in pools)
            {
                pool.Cleanup();
            }
        }


        public GameObject RequestGameObject(string requestId)
        {
            // Linear search: with duplicate Ids the first pool in the array wins, and an unknown
            // Id returns null.
            foreach (Pool pool in pools) {
                if (pool.Id.Equals (requestId)) {
                    return pool.GetPooledObject ();
                }
            }
            return null;
        }
    }
}
