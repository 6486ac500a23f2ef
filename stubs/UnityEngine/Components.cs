// Stand-in for Unity's built-in components and assets (Camera, physics, renderers, audio, yield instructions); not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An orthographic camera over a screen of EngineDriver.ScreenWidth x ScreenHeight pixels.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// This is fixed at 0.3, Unity's default near clip distance; on a Unity camera,
        /// nearClipPlane is a property that can be set.
        /// </summary>
        internal const float nearClipPlane = 0.3f;

        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects)
                    if (!go.destroyed && go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c) return c;
                return null;
            }
        }

        Vector3 OnViewPlane(Vector3 screen, float distance)
        {
            float w = EngineDriver.ScreenWidth, h = EngineDriver.ScreenHeight;
            float nx = screen.x / w * 2f - 1f, ny = screen.y / h * 2f - 1f;
            Transform t = transform;
            return t.position + t.right * (nx * orthographicSize * w / h) + t.up * (ny * orthographicSize) + t.forward * distance;
        }

        public Ray ScreenPointToRay(Vector3 position) { return new Ray(OnViewPlane(position, nearClipPlane), transform.forward); }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return OnViewPlane(position, position.z); }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = Vector3.Normalize(direction);
        }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        /// <summary>Distance along the ray to this collider, or -1.</summary>
        internal virtual float Intersect(Ray ray) { return -1; }
    }

    /// <summary>An axis-aligned box of size (scaled by the object's scale) around transform.position + center.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Intersect(Ray ray)
        {
            // The box stays on the world axes and ignores the object's rotation, unlike Unity's
            // BoxCollider, which turns with its transform.
            Vector3 half = Vector3.Scale(size, transform.lossyScale) * 0.5f, c = transform.position + center;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { c.x - Math.Abs(half.x), c.y - Math.Abs(half.y), c.z - Math.Abs(half.z) };
            float[] hi = { c.x + Math.Abs(half.x), c.y + Math.Abs(half.y), c.z + Math.Abs(half.z) };
            // Because tmin starts at 0, a ray whose origin lies inside the box hits it at distance
            // 0; Unity's raycasts do not report a collider that contains the ray's origin.
            float tmin = 0f, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return -1;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
                if (tmin > tmax) return -1;
            }
            return tmin;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>The nearest box collider on an active object whose layer is in layerMask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>Every hit, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.objects)
            {
                if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    if (!(c is Collider col) || c.destroyed) continue;
                    float dist = col.Intersect(ray);
                    if (dist >= 0 && dist <= maxDistance) hits.Add(new RaycastHit { point = ray.GetPoint(dist), distance = dist, collider = col });
                }
            }
            // Hits are sorted nearest first, whereas Unity's RaycastAll returns its hits in no
            // guaranteed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }

    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
    }

    public class Sprite : Object
    {
    }

    public class Animator : Behaviour
    {
        /// <summary>The triggers set so far (no animation is played).</summary>
        internal readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name) { triggers.Add(name); }
    }

    public class ParticleSystem : Component
    {
        public Color startColor { get; set; } = Color.white;
        internal bool isPlaying;

        public void Play() { isPlaying = true; }
    }

    public class AudioClip : Object
    {
        /// <summary>Placeholder clips last one second.</summary>
        public float length { get { return 1f; } }
    }

    /// <summary>Plays nothing; a clip counts as playing for its length, a looping one until Stop.</summary>
    public class AudioSource : Behaviour
    {
        double startedAt = -1;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            // Pitch is ignored, so a clip at pitch 2 still counts as playing for its full length;
            // in Unity it would end in half the time.
            get { return startedAt >= 0 && clip != null && (loop || Time.preciseTime < startedAt + clip.length); }
        }

        public void Play() { startedAt = Time.preciseTime; }
        public void Stop() { startedAt = -1; }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    /// <summary>A running coroutine: a stack of routines (nested IEnumerators) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int frame;
        internal double resumeAt = -1;
        internal object waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }
}
