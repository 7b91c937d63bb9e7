/*
 * Exercises the game's custom script commands by writing a short script through Play, then
 * checking the captured log, input action states, cameras, UI visibility and scene objects. Every
 * test starts the engine first. Tests that need rooms call Adventure, which also registers three
 * UIs and builds the Adventure scene. It then loads that scene with the Hall already set as the
 * current room. The controls field holds the input asset that StartEngine returned, and On reads
 * it, so a test that calls On must have assigned it. Visible, EnvironmentCamera and Blur read live
 * state by looking things up by name.
 */
using System.Collections.Generic;
using Cinemachine;
using Naninovel;
using Naninovel.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

public class CommandTests : GameTest
{
    InputActionAsset controls;

    // The engine with its UIs, and the "Adventure" scene showing the hall.
    void Adventure()
    {
        controls = StartEngine();
        UI("SmartphoneUI");
        UI("MapUI");
        UI("ControlPanelUI");
        AddAdventureScene();
        // Set before LoadScene so that Hall is already the current room when the scene's room
        // controller starts.
        Engine.GetService<RoomManager>().transitionRoom("Hall");
        SceneManager.LoadScene("Adventure");
        Host.Frame(2);
    }

    /// <summary>
    /// The argument is a "map/action" path. FindAction returns null for an unknown name, so a typo
    /// throws instead of reading as false.
    /// </summary>
    bool On(string action) => controls.FindAction(action).enabled;
    static bool Visible(string ui) => Engine.GetService<IUIManager>().GetUI(ui).Visible;
    /// <summary>
    /// GameObject.Find skips inactive objects, so this and Blur throw when the adventure scene is
    /// not loaded or the camera is inactive.
    /// </summary>
    static Camera EnvironmentCamera => GameObject.Find("EnvironmentCamera").GetComponent<Camera>();
    static float Blur => GameObject.Find("EnvironmentCamera/BlurPPV").GetComponent<PostProcessVolume>().weight;

    [Fact]
    public void SetFlagSetsAndClearsAStoryFlag()
    {
        StartEngine();
        // Each \n starts a new script line, and the braces print checkFlag's value at that moment.
        // The log therefore shows True after the first setflag and False after the second.
        Play("@setflag flag:met flagState:true\nMet: {checkFlag(\"met\")}\n@setflag flag:met flagState:false\nStill met: {checkFlag(\"met\")}");
        Assert.Contains("Met: True", log.ToString());
        Assert.Contains("Still met: False", log.ToString());
    }

    [Fact]
    public void CheckFlagDecidesIfConditions()
    {
        StartEngine();
        // Lines run in order. When a's if is checked, b is not yet set, so a stays unset; c's if
        // runs after b is set, so c is set.
        Play("@setflag flag:a flagState:true if:checkFlag(\"b\")\n@setflag flag:b flagState:true\n@setflag flag:c flagState:true if:checkFlag(\"b\")");
        var flags = Engine.GetService<StoryFlagging>();
        Assert.False(flags.checkFlag("a"));
        Assert.True(flags.checkFlag("c"));
    }

    [Fact]
    public void CinemaRaisesAndLowersTheRoomsCameras()
    {
        StartEngine();
        RoomBrain room = null;
        Scene(() =>
        {
            room = Room("Hall");
            foreach (var name in new[] { "A", "B", "C" })
                room.roomCameras.Add(Make(name, room.gameObject, typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
            room.defaultCameras.Add(room.roomCameras[3]);
            room.activeCameraPriority = 7;
        });
        Play("@cinema activate:A,B deactivate:C");
        // Traced: A and B rise to 7, C drops to 0 and the untouched hall camera stays at 0. The
        // second command raises only C and leaves A and B at 7.
        Assert.Equal(new[] { 0, 7, 7, 0 }, room.roomCameras.ConvertAll(c => c.m_Priority));
        Play("@cinema activate:C");
        Assert.Equal(new[] { 0, 7, 7, 7 }, room.roomCameras.ConvertAll(c => c.m_Priority));
    }

    // Azure's portrait with one iris, and Henna's portrait with the anchors Eyes (above) and Hands (below).
    static Transform Portraits()
    {
        Transform iris = null;
        Scene(() =>
        {
            // The second portrait sits 10 units to the right of the first, so from the subject the
            // target lies toward +x.
            foreach (var (name, x) in new[] { ("Azure", 0), ("Henna", 10) })
            {
                var root = Make(name + "Root");
                root.transform.position = new Vector3(x, 0);
                var portrait = Make(name + "Portrait", root, typeof(RenderCanvas));
                portrait.tag = "PortraitPrefab";
                Make(name, Make("Character", root), typeof(TransitionalSpriteRenderer)).GetComponent<TransitionalSpriteRenderer>().MainTexture = new Texture { width = 100, height = 100 };
                var brain = portrait.AddComponent<EyeTrackingBrain>();
                brain.naninovelCharacterID = name;
                brain.defaultSubject = portrait;
                brain.gazeAnchorContainer = Make("Anchors", portrait);
                Make("Eyes", brain.gazeAnchorContainer).transform.localPosition = new Vector3(0, 2);
                Make("Hands", brain.gazeAnchorContainer).transform.localPosition = new Vector3(0, -3);
                if (name != "Azure") continue;
                var eye = Make("Iris", portrait).AddComponent<EyeTracking>();
                eye.brain = brain;
                // These ranges bound the iris offsets the gaze tests check: x up to 0.3, y up to
                // 0.2 upward and up to 0.1 downward.
                eye.xRangeFront = 0.3f;
                eye.yRangeTop = 0.2f;
                eye.yRangeBottom = 0.1f;
                brain.irises.Add(eye);
                iris = eye.transform;
            }
        });
        Host.Frame();
        return iris;
    }

    [Fact]
    public void GazeTurnsTheSubjectsIrisesToTheTargetsAnchor()
    {
        StartEngine();
        var iris = Portraits();
        Play("@gaze subject:Azure target:Henna location:Hands");
        Host.Frame();
        // The target is to the right and the Hands anchor is below, so x is expected near the 0.3
        // front limit and y slightly negative, within the 0.1 bottom range.
        Assert.InRange(iris.localPosition.x, 0.25f, 0.3f);
        Assert.InRange(iris.localPosition.y, -0.1f, -0.001f);

        Play("@gaze subject:Azure target:Henna");
        Host.Frame();
        Assert.InRange(iris.localPosition.y, 0.001f, 0.2f);

        // Flipped and placed right of Henna, Azure still looks toward her.
        var azure = GameObject.Find("Azure").GetComponent<TransitionalSpriteRenderer>();
        azure.FlipX = true;
        azure.transform.position = new Vector3(30, 0);
        Host.Frame();
        Assert.InRange(iris.localPosition.x, 0.001f, 0.3f);
    }

    [Fact]
    public void GazeWithAnUnknownSubjectChangesNothing()
    {
        StartEngine();
        var iris = Portraits();
        Play("@gaze subject:Kai target:Henna");
        Host.Frame();
        Assert.Contains("Subject 'Kai' not found.", log.ToString());
        // Make with a parent sets localPosition to zero, so an iris that never moved still reads
        // Vector3.zero.
        Assert.Equal(Vector3.zero, iris.localPosition);
    }

    class LoadingUI : CustomUI, ILoadingUI { }

    [Fact]
    public void LoadRoomShowsTheLoadingScreenAndOpensTheRoomInTheNewScene()
    {
        Adventure();
        var loading = Make("LoadingUI").AddComponent<LoadingUI>();
        Engine.GetService<UIManager>().AddUI(loading);
        // The player is expected at x 2 in the new scene, taken from this static start position
        // set before the command runs.
        RoomManager.startingX = 2;
        Play("@loadRoom scene:Adventure room:Attic");
        Assert.True(loading.Visible);
        Host.Frame();
        Assert.False(loading.Visible);
        var rooms = Engine.GetService<RoomManager>();
        Assert.Equal(("Adventure", "Attic"), (rooms.CurrentScene, rooms.CurrentRoom));
        // Find ignores inactive objects, so this only shows that Hall is no longer active, while
        // Attic is.
        Assert.Null(GameObject.Find("Hall"));
        Assert.NotNull(GameObject.Find("Attic"));
        Assert.Equal(new Vector3(2, 0), GameObject.Find("Player").transform.position);
    }

    [Fact]
    public void ControlsSwitchesTheActionMaps()
    {
        controls = StartEngine();
        Play("@controls scheme:adventure");
        Assert.True(On("adventurePlayer/Move") && !On("Naninovel/Pause"));
        // The scheme is written "Novel" here and "novel" in the menu test; both forms are expected
        // to switch to the novel maps.
        Play("@controls scheme:Novel");
        Assert.True(On("UI/Submit") && On("Naninovel/Pause") && !On("adventurePlayer/Move"));
    }

    [Fact]
    public void ControlsWithAnUnknownSchemeChangesNothing()
    {
        controls = StartEngine();
        // The unknown scheme only logs an error, and Move stays enabled from the valid first line.
        Play("@controls scheme:adventure\n@controls scheme:flying");
        Assert.Contains("Error: NaniNovel could not set control scheme: flying", log.ToString());
        Assert.True(On("adventurePlayer/Move"));
    }

    [Fact]
    public void AdventureHandsOverToTheRooms()
    {
        Adventure();
        var hall = GameObject.Find("Hall").GetComponent<RoomBrain>();
        var lamp = Make("Lamp", hall.gameObject);
        // The condition has no flag or inventory entries, so the lamp is expected to fall back to
        // its default false.
        var condition = Condition(lamp, false);
        hall.conditions.Add(condition);
        var actor = Make("Actor", null, typeof(TransitionalSpriteRenderer));
        Engine.GetService<IScriptPlayer>().SkipActive = true;

        // The player is expected to stop at @adventure, which is why the next line never reaches
        // the log.
        Play("@adventure interface:MapUI\nAfter adventure");
        Assert.False(lamp.activeSelf);
        Assert.True(On("adventurePlayer/Move") && !On("Naninovel/Pause"));
        Assert.False(Engine.GetService<IScriptPlayer>().Playing);
        Assert.DoesNotContain("After adventure", log.ToString());
        // Unity's == reports true for a destroyed object, so this shows that the actor was
        // destroyed.
        Assert.True(actor == null);
        Assert.True(EnvironmentCamera.enabled && !Engine.GetService<ICameraManager>().Camera.enabled);
        Assert.False(Engine.GetService<IScriptPlayer>().SkipActive);
        Assert.True(Visible("SmartphoneUI") && Visible("MapUI"));
    }

    [Fact]
    public void InspectionPlaysTheScriptFromItsLabelWithNovelControls()
    {
        controls = StartEngine();
        // Disabled first so that the assertion below shows @inspection turning the camera back on.
        Engine.GetService<ICameraManager>().Camera.enabled = false;
        Write("Desk.nani", "Before the label\n# Drawer\nA key in the drawer");
        Play("@inspection scriptName:Desk label:Drawer");
        Assert.True(On("Naninovel/Pause") && !On("adventurePlayer/Move"));
        Assert.True(Engine.GetService<ICameraManager>().Camera.enabled);
        Assert.Contains("A key in the drawer", log.ToString());
        Assert.DoesNotContain("Before the label", log.ToString());
    }

    [Fact]
    public void MenuCanLeaveTheScriptPlaying()
    {
        Adventure();
        // Novel controls are set first. After @menu, UI/Submit stays on while Pause and Move are
        // off, and the next line still plays.
        Play("@controls scheme:novel\n@menu interface:MapUI stopScriptPlayer:false\nStill playing");
        Assert.True(On("UI/Submit") && !On("Naninovel/Pause") && !On("adventurePlayer/Move"));
        Assert.Contains("Still playing", log.ToString());
        Assert.True(EnvironmentCamera.enabled && !Engine.GetService<ICameraManager>().Camera.enabled);
        Assert.True(Visible("MapUI"));
    }

    [Fact]
    public void MenuStopsTheScriptAndRemovesActorsByDefault()
    {
        StartEngine();
        var actor = Make("Actor", null, typeof(TransitionalSpriteRenderer));
        Play("@menu\nStill playing");
        Assert.DoesNotContain("Still playing", log.ToString());
        Assert.True(actor == null);
        Assert.True(Engine.GetService<ICameraManager>().Camera.enabled);
    }

    [Fact]
    public void NovelLoadsTheNovelSceneThenPlaysWithNovelControls()
    {
        Adventure();
        // Registers the Novel scene so it is built on load, with a Stage object to find once it
        // has loaded.
        Host.AddScene("Novel", () => Make("Stage"));
        Write("Chapter.nani", "# Two\nChapter two begins");
        Play("@controls scheme:adventure\n@novel scriptName:Chapter label:Two");
        Assert.True(Visible("ControlPanelUI"));
        Host.Frame();
        Assert.NotNull(GameObject.Find("Stage"));
        Assert.True(On("Naninovel/Pause") && !On("adventurePlayer/Move"));
        Assert.True(Engine.GetService<ICameraManager>().Camera.enabled);
        Assert.Contains("Chapter two begins", log.ToString());
    }

    [Fact]
    public void NovelWithoutASceneChangeSetsNovelControlsInTheCurrentScene()
    {
        Adventure();
        Write("Chapter.nani", "Chapter two begins");
        Play("@controls scheme:adventure\n@novel scriptName:Chapter sceneChange:false");
        Host.Frame();
        // Rooms surviving shows that no scene was loaded, and the environment camera is expected
        // to be off.
        Assert.NotNull(GameObject.Find("Rooms"));
        Assert.False(EnvironmentCamera.enabled);
        Assert.True(On("Naninovel/Pause") && !On("adventurePlayer/Move"));
        Assert.Contains("Chapter two begins", log.ToString());
    }

    [Fact]
    public void EnvBlurFadesTheVolumeWhileTheScriptWaits()
    {
        Adventure();
        // Trace: at 0.1 s per frame, a 2 second fade spans 20 frames. After 10 frames the weight
        // is about half and the script is still waiting. By frame 21 the weight is near 1 and
        // "Blurred" has played.
        Host.DeltaTime = 0.1f;
        Play("@envblur strength:1 time:2\nBlurred");
        Host.Frame(10);
        Assert.InRange(Blur, 0.45f, 0.55f);
        Assert.DoesNotContain("Blurred", log.ToString());
        Host.Frame(11);
        Assert.InRange(Blur, 0.9f, 1f);
        Assert.Contains("Blurred", log.ToString());
    }

    [Fact]
    public void EnvBlurWithoutTimeTakesAThirdOfASecond()
    {
        Adventure();
        // Two frames (0.2 s) are under a third of a second, so the script still waits. Four frames
        // (0.4 s) are past it, so it has resumed.
        Host.DeltaTime = 0.1f;
        Play("@envblur strength:1\nBlurred");
        Host.Frame(2);
        Assert.DoesNotContain("Blurred", log.ToString());
        Host.Frame(2);
        Assert.Contains("Blurred", log.ToString());
    }

    [Fact]
    public void InteractInputInspectsTheNearestInteractable()
    {
        controls = StartEngine();
        controls.FindActionMap("adventurePlayer").Enable();
        Write("Desk.nani", "# Drawer\nA key in the drawer");
        GameObject player = null;
        Scene(() =>
        {
            player = Make("Player", null, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(PlayerControl), typeof(PlayerInput));
            player.GetComponent<PlayerInput>().actions = controls;
            var desk = Make("Desk", null, typeof(BoxCollider2D));
            // The desk's collider is a trigger tagged Interactable, and both the desk and the
            // player sit at the origin, so the two overlap from the start.
            desk.tag = "Interactable";
            desk.GetComponent<BoxCollider2D>().isTrigger = true;
            var interactable = desk.AddComponent<Interactable>();
            interactable.scriptName = "Desk";
            interactable.label = "Drawer";
        });
        Host.Frame(2);
        player.GetComponent<PlayerInput>().Perform("Interact");
        Assert.Contains("A key in the drawer", log.ToString());
        // Move is expected off afterwards, as the inspection switches to novel controls.
        Assert.False(On("adventurePlayer/Move"));
    }
}
