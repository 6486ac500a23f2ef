// Stand-in for Unity's Resources loading, reading JSON descriptions from Resources/ beside the assemblies; not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Loads from Resources/ beside the running assembly:
    /// TextAsset from "path.json"; GameObject from "path.prefab.json" ({"name","layer","tag","active",
    /// "components":["TypeName",...],"children":[...]}) or a blank placeholder; a ScriptableObject from
    /// "path.asset.json" (field name to value; an engine object field holds a Resources path); a Sprite is
    /// always a blank placeholder; other art (AudioClip ...) a placeholder when a file "path.*" exists, else null.
    /// Prefabs are templates kept off-scene. Results are cached per path and type.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        internal static void Reset() { cache.Clear(); }

        internal static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out Object cached) && cached != null) return cached;
            Object loaded = LoadNew(path, type);
            if (loaded != null)
            {
                if (string.IsNullOrEmpty(loaded.name)) loaded.name = Path.GetFileName(path);
                cache[(path, type)] = loaded;
            }
            return loaded;
        }

        static Object LoadNew(string path, Type type)
        {
            string file = Path.Combine(Root, path);
            if (type == typeof(TextAsset))
                return File.Exists(file + ".json") ? new TextAsset(File.ReadAllText(file + ".json")) : null;
            if (type == typeof(GameObject))
            {
                // With no description file this builds a blank object, where Unity's
                // Resources.Load returns null for a path with no asset.
                JObject description = File.Exists(file + ".prefab.json") ? JObject.Parse(File.ReadAllText(file + ".prefab.json")) : new JObject();
                bool outer = Engine.buildingTemplate;
                Engine.buildingTemplate = true;
                try { return BuildPrefab(description, null, Path.GetFileName(path)); }
                finally { Engine.buildingTemplate = outer; }
            }
            if (typeof(Component).IsAssignableFrom(type))
                return ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (!File.Exists(file + ".asset.json")) return null;
                object asset = Activator.CreateInstance(type, true);
                Populate(asset, JObject.Parse(File.ReadAllText(file + ".asset.json")));
                return (Object)asset;
            }
            // This returns a new blank Sprite for any path, even one with no file, where Unity
            // returns null when nothing is there.
            if (type == typeof(Sprite)) return new Sprite();
            string dir = Path.GetDirectoryName(file);
            if (Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Length > 0)
                return (Object)Activator.CreateInstance(type, true);
            return null;
        }

        // ---------- prefab descriptions ----------

        static GameObject BuildPrefab(JObject d, Transform parent, string defaultName)
        {
            var go = new GameObject((string)d["name"] ?? defaultName, true);
            if (parent != null) go.transform.Attach(parent, false);
            if (d["tag"] != null) go.tag = (string)d["tag"];
            JToken layer = d["layer"];
            if (layer != null) go.layer = layer.Type == JTokenType.Integer ? (int)layer : LayerMask.NameToLayer((string)layer);
            if (d["active"] != null) go.selfActive = (bool)d["active"];
            foreach (JToken child in d["children"] ?? new JArray()) BuildPrefab((JObject)child, go.transform, "GameObject");
            foreach (JToken name in d["components"] ?? new JArray())
            {
                Type t = FindComponentType((string)name);
                if (t == null) Debug.LogError("Prefab '" + go.name + "': no component type named " + name);
                else if (t == typeof(Transform) || t == typeof(RectTransform)) continue;
                else Engine.AddComponent(go, t);
            }
            return go;
        }

        /// <summary>A Component type by full or short name, across the loaded assemblies.</summary>
        static Type FindComponentType(string name)
        {
            if (componentTypes.TryGetValue(name, out Type found)) return found;
            Type shortMatch = null;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
                    if (t.FullName == name) return componentTypes[name] = t;
                    if (t.Name == name && shortMatch == null) shortMatch = t;
                }
            }
            return componentTypes[name] = shortMatch;
        }

        // ---------- asset descriptions ----------

        /// <summary>Sets the serialized fields named in data (private [SerializeField] ones too); the rest are filled blank.</summary>
        static void Populate(object target, JObject data)
        {
            foreach (FieldInfo f in Engine.SerializedFields(target.GetType()))
                if (data.TryGetValue(f.Name, out JToken token)) f.SetValue(target, Convert(token, f.FieldType));
            Engine.FillBlank(target, null);
        }

        static object Convert(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return token.Type == JTokenType.String ? Load((string)token, type) : null;
            if (type.IsArray)
            {
                var items = (JArray)token;
                Array arr = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(Convert(items[i], type.GetElementType()), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in (JArray)token) list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (Engine.IsSerializableClass(type) && token is JObject obj)
            {
                object instance = Activator.CreateInstance(type, true);
                Populate(instance, obj);
                return instance;
            }
            return token.ToObject(type);
        }
    }
}
