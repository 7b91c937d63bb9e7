/*
 * Base for every test class here. The constructor discards any engine left by an earlier test,
 * resets Host, gives Host a new temporary data folder and sends Console output into log, and
 * Dispose undoes this. Engine, Host and the console are shared static state, so the assembly
 * attribute turns off parallel test runs. Async engine work goes through Run, which pumps Host
 * frames. Play and Write share the data folder, so scripts written there are what the player
 * loads.
 */
using System;
using System.IO;
using Cinemachine;
using Naninovel;
using Naninovel.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh world: no engine, no objects, its own data folder, and the
/// engine's log captured.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Field initializers run before the constructor body, so the folder exists before
    /// Host.DataFolder points at it.
    /// </summary>
    protected readonly string data = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Saved before SetOut replaces it, so Dispose can put the real console back.
    /// </summary>
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Engine.Destroy();
        Host.Reset();
        Host.DataFolder = data;
        Console.SetOut(log);
    }

    // An exception the engines logged fails the test that caused it.
    public void Dispose()
    {
        // Restored first, so a failing delete or assertion below does not leave the console
        // redirected.
        Console.SetOut(console);
        Directory.Delete(data, true);
        Assert.DoesNotContain("Exception: ", log.ToString());
    }

    protected static InputActionAsset Controls() =>
        InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));

    protected static void Run(UniTask task)
    {
        var awaiter = task.GetAwaiter();
        // Pumps one frame per pass until the task completes. A task that is already done runs no
        // frame, and one still pending after 1000 frames fails the test.
        for (var i = 0; !awaiter.IsCompleted; i++)
        {
            Assert.True(i < 1000, "the task did not finish");
            Host.Frame();
        }
        // Rethrows the task's exception, so a faulted task fails the test here.
        awaiter.GetResult();
    }

    protected static InputActionAsset StartEngine()
    {
        Run(Engine.InitializeAsync());
        // The assignment's value is the new asset, so the caller holds the same asset the input
        // manager uses and sees its enabled flags change.
        return Engine.GetService<IInputManager>().Configuration.InputActions = Controls();
    }

    /// <summary>
    /// Both use the one slot "Slot", so Load returns to the state of the most recent Save.
    /// </summary>
    protected static void Save() => Run(Engine.GetService<IStateManager>().SaveGameAsync("Slot"));
    protected static void Load() => Run(Engine.GetService<IStateManager>().LoadGameAsync("Slot"));

    protected void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, path)));
        File.WriteAllText(Path.Combine(data, path), text);
    }

    // Loaded as Unity loads a scene file, then its first frame runs.
    protected static void Scene(Action build, string name = "Test")
    {
        Host.AddScene(name, build);
        SceneManager.LoadScene(name);
        Host.Frame();
    }

    protected static GameObject Make(string name, GameObject parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        // Unity's bool conversion treats a null or destroyed parent as false, which leaves the
        // object at the root.
        if (!parent) return go;
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    // A room tagged Room, with its brain, fade group and a camera.
    protected static RoomBrain Room(string name, GameObject parent = null)
    {
        var room = Make(name, parent, typeof(NestedFadeGroup.NestedFadeGroup));
        room.tag = "Room";
        var brain = room.AddComponent<RoomBrain>();
        brain.roomCameras.Add(Make(name + "Camera", room, typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
        return brain;
    }

    protected static RoomBrain.envObject Condition(GameObject subject, bool defaultState) => new RoomBrain.envObject
    {
        subject = subject,
        defaultState = defaultState,
        storyFlagConditions = new(),
        inventoryConditions = new(),
    };

    protected static CustomUI UI(string name)
    {
        var ui = Make(name).AddComponent<CustomUI>();
        Engine.GetService<UIManager>().AddUI(ui);
        return ui;
    }

    // Rooms "Hall" and "Attic" under a RoomControllerBrain, the environment camera with its blur
    // volume, and the player; the engine must have started.
    protected static void AddAdventureScene()
    {
        Host.AddScene("Adventure", () =>
        {
            var rooms = Make("Rooms", null, typeof(PlayerInput));
            // Read when the scene is built, so the engine's input asset must already be set, as
            // StartEngine does.
            rooms.GetComponent<PlayerInput>().actions = Engine.GetService<IInputManager>().Configuration.InputActions;
            Room("Hall", rooms);
            Room("Attic", rooms);
            rooms.AddComponent<RoomControllerBrain>();
            var environment = Make("EnvironmentCamera", null, typeof(Camera));
            Make("BlurPPV", environment, typeof(PostProcessVolume)).GetComponent<PostProcessVolume>().weight = 0;
            Make("Player").tag = "Player";
        });
    }

    protected void Play(string script, string label = null)
    {
        Write("Test.nani", script);
        Run(Engine.GetService<IScriptPlayer>().PreloadAndPlayAsync("Test", label));
    }
}
