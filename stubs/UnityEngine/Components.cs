// Stand-in for Unity's UnityEngine components and statics: cameras, colliders and ray tests,
// 2D bodies, renderers and other data holders, Time, Input, Debug, Application and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        public static string dataPath { get; internal set; } = Directory.GetCurrentDirectory();
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
    }

    public class Camera : Behaviour
    {
        public static Camera main => World.Components<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
        public static Camera[] allCameras => World.Components<Camera>().ToArray();

        // One world unit per screen pixel, the screen's origin at the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + position;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        internal bool Intersect(Vector3 origin, Vector3 direction, out float distance)
        {
            var c = transform.position + center;
            float near = 0, far = float.PositiveInfinity;
            distance = 0;
            for (var i = 0; i < 3; i++)
            {
                float min = c[i] - size[i] / 2, max = c[i] + size[i] / 2;
                if (Math.Abs(direction[i]) < 1e-9f)
                {
                    if (origin[i] < min || origin[i] > max) return false;
                    continue;
                }
                float t1 = (min - origin[i]) / direction[i], t2 = (max - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // Tests BoxCollider boxes along the ray; the nearest hit within maxDistance wins.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            foreach (var box in World.Components<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (box.Intersect(origin, direction.normalized, out var distance) && distance <= maxDistance && (!hitInfo.collider || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = box, distance = distance };
            }
            return hitInfo.collider;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal bool Overlaps(BoxCollider2D other)
        {
            Vector2 a = transform.position, b = other.transform.position;
            a += offset;
            b += other.offset;
            return Math.Abs(a.x - b.x) < (size.x + other.size.x) / 2 && Math.Abs(a.y - b.y) < (size.y + other.size.y) / 2;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>Host hook: the state last played.</summary>
        public string PlayedState { get; private set; }
        /// <summary>Host hook: every trigger set, in order.</summary>
        public List<string> Triggers { get; } = new List<string>();

        public void Play(string stateName) => PlayedState = stateName;
        public void SetTrigger(string name) => Triggers.Add(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
    }

    public class Sprite : Object { }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name) => shaders.TryGetValue(name, out var shader) ? shader : null;
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { this.shader = shader; }
    }

    public class Renderer : Behaviour
    {
        Material instance;
        public int sortingOrder { get; set; }
        public Material material { get => instance ??= new Material(null); set => instance = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public abstract class PropertyAttribute : Attribute { }

    public class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : MonoBehaviour
    {
        protected virtual void Awake() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    // Scenes are builders the host registers by name, standing for the scenes in the build.
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<(string, AsyncOperation)> pending = new List<(string, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static string active;
        public static Scene GetActiveScene() => new Scene { name = active };

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            pending.Add((sceneName, operation));
            return operation;
        }

        internal static void LoadPending()
        {
            var loads = pending.ToList();
            pending.Clear();
            foreach (var (name, operation) in loads)
            {
                if (!builders.TryGetValue(name, out var build))
                    Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not in the build.");
                else
                {
                    foreach (var root in World.roots.Where(r => !r.dontDestroy).ToList()) root.DestroyNow();
                    var kept = World.roots.ToList();
                    World.building = true;
                    try { build(); }
                    catch (Exception e) { Debug.LogException(e); }
                    finally { World.building = false; }
                    foreach (var root in World.roots.Except(kept).ToList())
                        if (root.activeInHierarchy) World.Activate(root);
                    active = name;
                    sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
                }
                operation.Complete();
            }
        }

        internal static void Reset()
        {
            builders.Clear();
            pending.Clear();
            sceneLoaded = null;
            active = null;
        }
    }
}
