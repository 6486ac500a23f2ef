// Stand-in for the Unity engine's player loop (object registry, lifecycle messages, coroutines, scene loads); not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Task> pendingRequests = new List<Task>();
        internal static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static int pendingScene = -1;
        internal static bool buildingTemplate;
        static int fillDepth;

        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(GameObject go)
        {
            if (!go.template) objects.Add(go);
        }

        // ---------- messages ----------

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>A message method by name: the most derived declaration wins (public or not).</summary>
        static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            if (messageCache.TryGetValue((type, message), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(InstanceFields))
                    if (m.Name == message && m.GetParameters().Length == argCount) { found = m; break; }
            return messageCache[(type, message)] = found;
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMessage(mb.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, args);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // and Update included; Unity does this for Start and some event messages, but not
                // for Awake or Update.
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                if (!go.destroyed && go.appliedActive)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour mb && mb.enabledApplied) list.Add(mb);
            return list;
        }

        static bool IsLive(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.owner != null && mb.owner.appliedActive && mb.enabledApplied;
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in LiveBehaviours()) if (IsLive(mb)) Send(mb, message, args);
        }

        // ---------- activation ----------

        /// <summary>Applies a change of activity to an object and its children: Awake/OnEnable or OnDisable.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (go == null || go.template || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.appliedActive)
            {
                go.appliedActive = now;
                foreach (Component c in go.components.ToArray())
                {
                    if (go.appliedActive != now || go.destroyed) break;   // a message changed it again
                    if (c is MonoBehaviour mb && !mb.destroyed) { if (now) Enable(mb); else Disable(mb); }
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) RefreshActive(child.gameObject);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabledApplied || mb.destroyed || !mb.owner.appliedActive) return;
            mb.enabledApplied = true;
            Send(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            if (!mb.enabledApplied) return;
            mb.enabledApplied = false;
            Send(mb, "OnDisable");
        }

        // ---------- components and blank serialized fields ----------

        /// <summary>As the engine does, a behaviour without a parameterless constructor is made without running one.</summary>
        static Component NewComponent(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return (Component)Activator.CreateInstance(type, true);
            return (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            var c = NewComponent(type);
            c.owner = go;
            go.components.Add(c);
            FillBlank(c, go);
            if (c is MonoBehaviour mb && !go.template && !go.destroyed && go.appliedActive) Enable(mb);
            return c;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface)
                        yield return f;
        }

        /// <summary>A [Serializable] class Unity would keep an instance of (not an engine object, not a System type).</summary>
        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        /// <summary>
        /// Fills the null serialized fields as a scene with blank content would: [Serializable] classes get an
        /// instance, arrays and lists are empty, and (on a component, owner != null) a GameObject field gets a child
        /// named after the field, a component field that component on such a child.
        /// </summary>
        internal static void FillBlank(object target, GameObject owner)
        {
            if (fillDepth > 6) return;
            fillDepth++;
            try
            {
                foreach (FieldInfo f in SerializedFields(target.GetType()))
                {
                    Type ft = f.FieldType;
                    if (ft.IsValueType || f.GetValue(target) != null) continue;
                    object value = null;
                    if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsList(ft)) value = Activator.CreateInstance(ft);
                    else if (IsSerializableClass(ft))
                    {
                        value = Activator.CreateInstance(ft, true);
                        FillBlank(value, null);
                    }
                    else if (owner != null && (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)))
                    {
                        GameObject child = null;
                        foreach (Transform t in owner.transform.children) if (t.name == f.Name) { child = t.gameObject; break; }
                        if (child == null)
                        {
                            child = new GameObject(f.Name, owner.template);
                            child.transform.SetParent(owner.transform, false);
                        }
                        value = ft == typeof(GameObject) ? child : (object)(child.GetComponent(ft) ?? AddComponent(child, ft));
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
            finally { fillDepth--; }
        }

        // ---------- Instantiate ----------

        internal static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (T)original.CloneShallow();

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            if (parent != null) clone.transform.Attach(parent, false);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            RefreshActive(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            go.selfActive = source.selfActive;
            go.appliedActive = false;
            go.transform.CopyLocal(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component sc = source.components[i];
                var c = NewComponent(sc.GetType());
                c.owner = go;
                go.components.Add(c);
                map[sc] = c;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.Attach(go.transform, false);
            }
            return go;
        }

        static readonly object Skip = new object();

        /// <summary>Copies serialized fields (engine components: their value and object fields), remapping references into the clone.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from.GetType().Assembly == typeof(Engine).Assembly)
            {
                for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(InstanceFields))
                        if (f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType))
                            f.SetValue(to, DeepCopy(f.GetValue(from), map));
            }
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object v = DeepCopy(f.GetValue(from), map);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        static object DeepCopy(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsArray)
            {
                var src = (Array)value;
                Array arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(DeepCopy(src.GetValue(i), map), i);
                return arr;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)value) list.Add(DeepCopy(e, map));
                return list;
            }
            if (!IsSerializableClass(t)) return Skip;
            object copy = Activator.CreateInstance(t, true);
            CopyFields(value, copy, map);
            return copy;
        }

        // ---------- destroy ----------

        internal static void Destroy(Object obj)
        {
            if (obj == null || pendingDestroy.Contains(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            pendingDestroy.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c && !c.destroyed)
                {
                    if (c is MonoBehaviour mb) Retire(mb);
                    c.owner?.components.Remove(c);
                    c.destroyed = true;
                }
                else obj.destroyed = true;
            }
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            go.transform.parentTransform = null;
            Retire(go);
        }

        static void Retire(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) Retire(mb);
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children.ToArray()) Retire(child.gameObject);
        }

        static void Retire(MonoBehaviour mb)
        {
            Disable(mb);
            if (mb.awoken) Send(mb, "OnDestroy");
            mb.destroyed = true;
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines) if (c.owner == owner) c.done = true;
        }

        /// <summary>Runs a coroutine until its next yield and records what it waits for.</summary>
        static void Advance(Coroutine co)
        {
            co.frame = Time.frameCount;
            co.resumeAt = -1;
            co.waitFor = null;
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.resumeAt = Time.preciseTime + w.seconds;
                else if (y is WaitForSecondsRealtime wr) co.resumeAt = Time.preciseTime + wr.seconds;
                else if (y is WWW || y is Coroutine) co.waitFor = y;
                // Any other yielded value, null or not, resumes on the next frame; Unity instead
                // waits for an AsyncOperation to complete and resumes a WaitForEndOfFrame later in
                // the same frame.
                return;
            }
        }

        internal static void StepCoroutines()
        {
            WaitForRequests();
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.frame == Time.frameCount) continue;
                if (co.owner != null && (co.owner.destroyed || (co.owner.owner != null && !co.owner.owner.appliedActive))) { co.done = true; continue; }
                if (co.resumeAt >= 0 && Time.preciseTime < co.resumeAt - 1e-6) continue;
                if (co.waitFor is WWW www && !www.isDone) continue;
                if (co.waitFor is Coroutine other && !other.done) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Lets requests started since the last frame finish (bounded), so runs do not depend on network timing.</summary>
        static void WaitForRequests()
        {
            Task[] tasks;
            lock (pendingRequests)
            {
                tasks = pendingRequests.ToArray();
                pendingRequests.Clear();
            }
            // The frame blocks here for up to NetworkWaitSeconds while the requests run, whereas a
            // Unity frame never waits on a web request; a coroutine waiting on a request that is
            // still unfinished keeps waiting.
            if (tasks.Length > 0 && EngineDriver.NetworkWaitSeconds > 0)
                Task.WaitAll(tasks, TimeSpan.FromSeconds(EngineDriver.NetworkWaitSeconds));
        }

        // ---------- scenes and frames ----------

        internal static void LoadSceneNow(int index)
        {
            pendingScene = -1;
            if (!scenes.TryGetValue(index, out Action build))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
            build();
        }

        internal static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t && !c.destroyed) return t;
            return null;
        }

        internal static void Step(float dt)
        {
            Time.Advance(dt);
            if (pendingScene >= 0) LoadSceneNow(pendingScene);
            // No FixedUpdate message is sent and no physics step runs, unlike Unity's player loop,
            // which runs both before Update.
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.started && IsLive(mb))
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started && IsLive(mb)) Send(mb, "Update");
            StepCoroutines();
            LeanTween.Update(dt);
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started && IsLive(mb)) Send(mb, "LateUpdate");
            ProcessDestroys();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            lock (pendingRequests) pendingRequests.Clear();
            scenes.Clear();
            pendingScene = -1;
        }
    }
}
