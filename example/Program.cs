// The start: plays Unity's and Naninovel's part for the game's scripts, on the stand-ins. It
// builds the game's scenes, starts the engine, loads "Adventure" and plays a script until it ends,
// printing what the screen would show whenever that changes.
using System;
using System.IO;
using System.Linq;
using Cinemachine;
using Naninovel;
using Naninovel.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using FadeGroup = NestedFadeGroup.NestedFadeGroup;

// Scripts, managed text (Text/), StreamingAssets/ and Saves/ live in the script's folder.
var script = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Sample.nani"));
Host.DataFolder = Path.GetDirectoryName(script);
Host.DeltaTime = 0.1f;
// One asset object is shared by the Rooms PlayerInput and the engine's input configuration, so
// enabling or disabling an action through either one is seen by both.
var controls = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));

Host.AddScene("Adventure", () =>
{
    var rooms = Make("Rooms", null, typeof(PlayerInput));
    rooms.GetComponent<PlayerInput>().actions = controls;
    foreach (var name in new[] { "Hall", "Garden" })
    {
        var room = Make(name, rooms, typeof(FadeGroup));
        room.tag = "Room";
        var brain = room.AddComponent<RoomBrain>();
        foreach (var shot in new[] { "Wide", "Close" })
            brain.roomCameras.Add(Make(name + shot, room, typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
        // Each room's first camera, Wide, is its only default camera, for example HallWide for
        // Hall.
        brain.defaultCameras.Add(brain.roomCameras[0]);
    }
    rooms.AddComponent<RoomControllerBrain>();
    var environment = Make("EnvironmentCamera", null, typeof(Camera));
    Make("BlurPPV", environment, typeof(PostProcessVolume)).GetComponent<PostProcessVolume>().weight = 0;
    Make("Player", null, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator), typeof(PlayerAnimation), typeof(PlayerControl)).tag = "Player";
});
Host.AddScene("Novel", () => { });

// Run pumps frames until the engine start completes, so the services fetched below exist by then.
Run(Engine.InitializeAsync());
Engine.GetService<IInputManager>().Configuration.InputActions = controls;
foreach (var name in new[] { "SmartphoneUI", "ControlPanelUI" })
    Engine.GetService<UIManager>().AddUI(new GameObject(name).AddComponent<CustomUI>());
Engine.GetService<RoomManager>().transitionRoom("Hall");
SceneManager.LoadScene("Adventure");
Host.Frame();

var player = Engine.GetService<IScriptPlayer>();
// The script name is the file name without its extension, Sample for Sample.nani; playing goes on
// during the frames of the loop below.
Run(player.PreloadAndPlayAsync(Path.GetFileNameWithoutExtension(script)));
string shown = null;
for (var frame = 0; frame < 600; frame++)
{
    Host.Frame();
    var room = GameObject.FindWithTag("Room");
    // Each camera prints as name and priority, for example "HallWide 10, HallClose 10" while both
    // keep their starting priority of 10; with no Room-tagged object this prints none.
    var cameras = room ? string.Join(", ", room.GetComponent<RoomBrain>().roomCameras.Select(c => c.name + " " + c.m_Priority)) : "none";
    var blur = GameObject.Find("EnvironmentCamera/BlurPPV")?.GetComponent<PostProcessVolume>().weight;
    var screen = $"[screen] room {(room ? room.name : "none")} (cameras {cameras}), blur {blur:0.00}";
    // Only a changed screen is printed; the first frame always prints, since shown starts null.
    if (screen != shown) Console.WriteLine(shown = screen);
    // The check comes after printing, so the frame on which the script ends still shows its
    // screen; after 600 frames the loop ends anyway.
    if (!player.Playing) break;
}

// Blocks by pumping Host.Frame until the task completes; GetResult then rethrows any exception the
// task ended with.
static void Run(UniTask task)
{
    var awaiter = task.GetAwaiter();
    while (!awaiter.IsCompleted) Host.Frame();
    awaiter.GetResult();
}

static GameObject Make(string name, GameObject parent = null, params Type[] components)
{
    var go = new GameObject(name, components);
    // A root object is returned as made; a child is moved onto its parent's position by a zero
    // local position.
    if (!parent) return go;
    go.transform.parent = parent.transform;
    go.transform.localPosition = Vector3.zero;
    return go;
}
