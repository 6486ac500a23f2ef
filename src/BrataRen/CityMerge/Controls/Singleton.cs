/*
 * One live instance of a behaviour: found in the scene, or made on a new GameObject the first
 * time Inst is read (and again after the old one was destroyed).
 */
using UnityEngine;

namespace BrataRen.CityMerge.Controls
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T inst;

        public static T Inst
        {
            get
            {
                if (inst == null)
                    inst = FindObjectOfType<T>();
                if (inst == null)
                    inst = new GameObject(typeof(T).Name).AddComponent<T>();
                return inst;
            }
        }
    }
}
