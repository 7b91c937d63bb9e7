// Stand-in for the Naninovel engine: engine start and its services, save and load of game state,
// the engine's camera, input, managed text and custom variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Cysharp.Threading.Tasks;
using Naninovel.ManagedText;
using Naninovel.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Naninovel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeAtRuntimeAttribute : Attribute { }

    public interface IEngineService
    {
        UniTask InitializeServiceAsync();
        void ResetService();
        void DestroyService();
    }

    public interface IStatefulService<TState> : IEngineService
    {
        void SaveServiceState(TState state);
        UniTask LoadServiceStateAsync(TState state);
    }

    // States keyed by their type, each kept as JSON so a map can be written to a file and read back.
    public class GameStateMap
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        readonly Dictionary<string, JsonNode> states;

        public GameStateMap(Dictionary<string, JsonNode> states = null) { this.states = states ?? new Dictionary<string, JsonNode>(); }

        public void SetState<T>(T state) where T : class => states[typeof(T).FullName] = JsonSerializer.SerializeToNode(state, options);
        public T GetState<T>() where T : class => states.TryGetValue(typeof(T).FullName, out var node) ? node.Deserialize<T>(options) : null;

        internal string ToJson() => JsonSerializer.Serialize(states, options);
        internal static GameStateMap FromJson(string json) => new GameStateMap(JsonSerializer.Deserialize<Dictionary<string, JsonNode>>(json));
    }

    public static class Engine
    {
        internal static readonly List<object> services = new List<object>();
        static readonly List<Func<UniTask>> postInitializationTasks = new List<Func<UniTask>>();
        internal static GameObject root;

        public static bool Initialized { get; private set; }
        public static event Action OnInitializationFinished;

        public static T GetService<T>() where T : class => services.OfType<T>().FirstOrDefault();
        public static void AddPostInitializationTask(Func<UniTask> task) => postInitializationTasks.Add(task);

        /// <summary>Host hook, as Naninovel's runtime initializer: the built-in services, then every
        /// [InitializeAtRuntime] service of the loaded assemblies, initialized in that order.</summary>
        public static async UniTask InitializeAsync()
        {
            root = new GameObject("Naninovel<Runtime>");
            UnityEngine.Object.DontDestroyOnLoad(root);
            services.AddRange(new object[] { new StateManager(), new ScriptPlayer(), new CameraManager(), new InputManager(),
                new UIManager(), new TextManager(), new CustomVariableManager() });
            // Services are made with their parameterless constructors here, in the order their
            // types are found; Naninovel hands a service the services it depends on through its
            // constructor.
            services.AddRange(Types().Where(t => t.IsDefined(typeof(InitializeAtRuntimeAttribute)) && typeof(IEngineService).IsAssignableFrom(t))
                .Select(Activator.CreateInstance));
            foreach (var service in services.OfType<IEngineService>().ToList()) await service.InitializeServiceAsync();
            foreach (var task in postInitializationTasks.ToList()) await task();
            Initialized = true;
            OnInitializationFinished?.Invoke();
        }

        /// <summary>Host hook: destroys the services and the engine's objects, so a new start is fresh.</summary>
        public static void Destroy()
        {
            foreach (var service in services.OfType<IEngineService>()) service.DestroyService();
            services.Clear();
            postInitializationTasks.Clear();
            OnInitializationFinished = null;
            Initialized = false;
            UnityEngine.Object.Destroy(root);
        }

        // The types of the stand-ins and of every loaded assembly built on them, found once.
        static List<Type> types;
        internal static List<Type> Types() => types ??= FindTypes();

        static List<Type> FindTypes()
        {
            var stubs = typeof(Engine).Assembly;
            bool BuiltOnStubs(Assembly a) => a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name);
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(BuiltOnStubs).Prepend(stubs).ToList();
            foreach (var name in found.ToList().SelectMany(a => a.GetReferencedAssemblies()))
            {
                var assembly = Assembly.Load(name);
                if (!found.Contains(assembly) && BuiltOnStubs(assembly)) found.Add(assembly);
            }
            return found.SelectMany(a => a.GetTypes()).ToList();
        }
    }

    public interface IStateManager
    {
        void PurgeRollbackData();
        UniTask SaveGameAsync(string slotId);
        UniTask LoadGameAsync(string slotId);
    }

    // Saves live in <data folder>/Saves/<slot>.json.
    public class StateManager : IStateManager
    {
        static string SlotPath(string slotId) => Path.Combine(Application.dataPath, "Saves", slotId + ".json");

        // The stand-in keeps no rollback, so there is nothing to purge.
        public void PurgeRollbackData() { }

        public UniTask SaveGameAsync(string slotId)
        {
            var map = new GameStateMap();
            foreach (var service in Services()) service.SaveServiceState(map);
            Directory.CreateDirectory(Path.GetDirectoryName(SlotPath(slotId)));
            File.WriteAllText(SlotPath(slotId), map.ToJson());
            return UniTask.CompletedTask;
        }

        public async UniTask LoadGameAsync(string slotId)
        {
            var map = GameStateMap.FromJson(File.ReadAllText(SlotPath(slotId)));
            foreach (var service in Services()) await service.LoadServiceStateAsync(map);
        }

        static List<IStatefulService<GameStateMap>> Services() => Engine.services.OfType<IStatefulService<GameStateMap>>().ToList();
    }

    public interface ICameraManager
    {
        Camera Camera { get; }
    }

    // The engine's camera lives under the engine's object, so it survives scene loads.
    public class CameraManager : ICameraManager
    {
        public Camera Camera { get; }

        public CameraManager()
        {
            // Unlike Naninovel's, this manager is no engine service: the camera is made in the
            // constructor, which needs Engine.root to exist already, and the manager gets no
            // initialize, reset or destroy calls.
            var go = new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
            go.transform.parent = Engine.root.transform;
            Camera = go.GetComponent<Camera>();
        }
    }

    public class InputConfiguration
    {
        public InputActionAsset InputActions;
    }

    public interface IInputManager
    {
        bool ProcessInput { get; set; }
        InputConfiguration Configuration { get; }
    }

    public class InputManager : IInputManager
    {
        public bool ProcessInput { get; set; } = true;
        public InputConfiguration Configuration { get; } = new InputConfiguration();
    }

    public interface IUIManager
    {
        T GetUI<T>() where T : class;
        IManagedUI GetUI(string name);
    }

    public class UIManager : IUIManager
    {
        readonly List<CustomUI> uis = new List<CustomUI>();

        public T GetUI<T>() where T : class => uis.OfType<T>().FirstOrDefault();

        public IManagedUI GetUI(string name)
        {
            var ui = uis.FirstOrDefault(u => u.name == name);
            if (!ui) Debug.LogError("Failed to find UI '" + name + "'.");
            return ui;
        }

        /// <summary>Host hook: a managed UI, known by its object's name, kept under the engine's object.</summary>
        public void AddUI(CustomUI ui)
        {
            ui.transform.parent = Engine.root.transform;
            uis.Add(ui);
        }
    }

    public static class LoadingScreen
    {
        // Shows the loading UI until the returned handle is disposed.
        public static async UniTask<IDisposable> ShowAsync()
        {
            var ui = Engine.GetService<IUIManager>()?.GetUI<ILoadingUI>();
            if (ui != null) ui.Visible = true;
            return new Handle(ui);
        }

        sealed class Handle : IDisposable
        {
            readonly ILoadingUI ui;
            public Handle(ILoadingUI ui) { this.ui = ui; }
            public void Dispose() { if (ui != null) ui.Visible = false; }
        }
    }

    public interface ITextManager
    {
        List<ManagedTextRecord> GetAllRecords(string category);
    }

    // Managed text lives in <data folder>/Text/<category>.txt as "key: value" lines.
    public class TextManager : ITextManager
    {
        public List<ManagedTextRecord> GetAllRecords(string category)
        {
            var path = Path.Combine(Application.dataPath, "Text", category + ".txt");
            if (!File.Exists(path)) return new List<ManagedTextRecord>();
            return File.ReadAllLines(path).Where(l => l.Contains(':') && !l.StartsWith(";"))
                .Select(l => new ManagedTextRecord(l.GetBefore(":").Trim(), l.GetAfter(":").Trim())).ToList();
        }
    }

    public interface ICustomVariableManager
    {
        void SetVariableValue(string name, string value);
        string GetVariableValue(string name);
    }

    public class CustomVariableManager : ICustomVariableManager
    {
        readonly Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public void SetVariableValue(string name, string value) => variables[name] = value;
        public string GetVariableValue(string name) => variables.TryGetValue(name, out var value) ? value : null;
    }

    public static class StringUtils
    {
        public static string GetBefore(this string content, string matchString, StringComparison comparisonType = StringComparison.Ordinal)
        {
            var index = content.IndexOf(matchString, comparisonType);
            return index < 0 ? null : content.Substring(0, index);
        }

        public static string GetAfter(this string content, string matchString, StringComparison comparisonType = StringComparison.Ordinal)
        {
            var index = content.IndexOf(matchString, comparisonType);
            return index < 0 ? null : content.Substring(index + matchString.Length);
        }

        public static string GetBetween(this string content, string startMatchString, string endMatchString, StringComparison comparisonType = StringComparison.Ordinal)
        {
            var after = content.GetAfter(startMatchString, comparisonType);
            return after?.GetBefore(endMatchString, comparisonType);
        }
    }

    public readonly struct AsyncToken { }

    /// <summary>
    /// This stub only holds its properties; Naninovel's renderer draws its texture, which nothing
    /// here does.
    /// </summary>
    public class TransitionalSpriteRenderer : MonoBehaviour
    {
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public Vector2 Pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public float PixelsPerUnit { get; set; } = 100;
        public Texture MainTexture { get; set; }
    }

    public class RenderCanvas : MonoBehaviour
    {
        public Vector2 Offset { get; set; }
        public Vector2 Size { get; set; }
    }
}

namespace Naninovel.ManagedText
{
    public readonly struct ManagedTextRecord
    {
        public string Key { get; }
        public string Value { get; }
        public ManagedTextRecord(string key, string value) { Key = key; Value = value; }
    }
}

namespace Naninovel.UI
{
    public interface IManagedUI
    {
        bool Visible { get; set; }
    }

    public interface ILoadingUI : IManagedUI { }

    public class CustomUI : MonoBehaviour, IManagedUI
    {
        /// <summary>
        /// Visible is only stored here; setting it on Naninovel's CustomUI shows or hides the UI.
        /// </summary>
        public bool Visible { get; set; }
    }
}
