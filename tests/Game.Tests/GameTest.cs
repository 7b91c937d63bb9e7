using System;
using System.IO;
using Naninovel;
using UnityEngine;
using UnityEngine.InputSystem;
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
    protected readonly string data = Directory.CreateTempSubdirectory().FullName;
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
        Console.SetOut(console);
        Directory.Delete(data, true);
        Assert.DoesNotContain("Exception: ", log.ToString());
    }

    protected static InputActionAsset Controls() =>
        InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));

    protected static void Run(UniTask task)
    {
        var awaiter = task.GetAwaiter();
        for (var i = 0; !awaiter.IsCompleted; i++)
        {
            Assert.True(i < 1000, "the task did not finish");
            Host.Frame();
        }
        awaiter.GetResult();
    }

    protected static InputActionAsset StartEngine()
    {
        Run(Engine.InitializeAsync());
        return Engine.GetService<IInputManager>().Configuration.InputActions = Controls();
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
        if (parent) go.transform.parent = parent.transform;
        return go;
    }

    protected void Play(string script, string label = null)
    {
        File.WriteAllText(Path.Combine(data, "Test.nani"), script);
        Run(Engine.GetService<IScriptPlayer>().PreloadAndPlayAsync("Test", label));
    }
}
