/*
 * Covers the room layer: the room manager's scene and room state through save and load, and room
 * brains setting camera priorities, display names and object conditions. It also covers
 * decorations cycling through child options, the room controller's transitions and action-map
 * suspension, and the title-screen system controller. Each test starts the engine and builds its
 * scene with GameTest helpers. Lamp and Shown build and read decoration options, and Flag builds
 * story-flag conditions.
 */
using Cinemachine;
using Naninovel;
using NaninovelInventory;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using FadeGroup = NestedFadeGroup.NestedFadeGroup;

public class RoomTests : GameTest
{
    /// <summary>
    /// stateToCheck is fixed at true, so each condition applies only while its flag is set, and set
    /// is the state it gives the subject.
    /// </summary>
    static RoomBrain.StoryFlagCondition Flag(string flag, int priority, bool set) =>
        new RoomBrain.StoryFlagCondition { flag = flag, priority = priority, stateToCheck = true, stateToSet = set };

    [Fact]
    public void RoomManagerKeepsSceneAndRoomReRunsConditionsAndTellsListeners()
    {
        StartEngine();
        var rooms = Engine.GetService<RoomManager>();
        GameObject lamp = null, fan = null;
        Host.AddScene("House", () =>
        {
            foreach (var (room, subject) in new[] { (Room("Hall"), lamp = Make("Lamp")), (Room("Attic"), fan = Make("Fan")) })
            {
                var condition = Condition(subject, false);
                condition.storyFlagConditions.Add(Flag("power", 1, true));
                room.conditions.Add(condition);
            }
        });
        Run(rooms.transitionScene("House", "Hall"));
        // Power is not set yet, so both subjects keep their default false.
        Assert.False(lamp.activeSelf || fan.activeSelf);
        Engine.GetService<StoryFlagging>().setFlag("power", true);
        rooms.updateCurrentRoomCondition();
        // The fan lives in the Attic, not the current room, yet both subjects are expected on
        // after the update.
        Assert.True(lamp.activeSelf && fan.activeSelf);

        Save();
        rooms.transitionRoom("Attic");
        Assert.Equal("Attic", rooms.CurrentRoom);
        // The save was made in the Hall, so loading undoes the move to the Attic.
        Load();
        Assert.Equal(("House", "Hall"), (rooms.CurrentScene, rooms.CurrentRoom));

        string heard = null;
        rooms.RoomDisplayNameChanged += () => heard = rooms.CurrentRoomDisplayName;
        rooms.CurrentRoomDisplayName = "Great Hall";
        Assert.Equal("Great Hall", heard);
    }

    [Fact]
    public void RoomBrainSetsCamerasDisplayNameAndConditionsOnEnable()
    {
        StartEngine();
        Engine.GetService<StoryFlagging>().setFlag("catHome", true);
        RoomBrain brain = null;
        GameObject cat = null;
        Scene(() =>
        {
            // The part after the semicolon, "Kitchen", is what the manager is expected to report
            // as the display name.
            brain = Room("Room;Kitchen");
            brain.roomCameras.Add(Make("Close", brain.gameObject, typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
            // Index 0 is the camera that Room made, called wide below, and only it is a default
            // camera.
            brain.defaultCameras.Add(brain.roomCameras[0]);
            cat = Make("Cat", brain.gameObject);
            cat.SetActive(false);
            var condition = Condition(cat, false);
            condition.storyFlagConditions.Add(Flag("catHome", 1, true));
            brain.conditions.Add(condition);
        });
        CinemachineVirtualCamera wide = brain.roomCameras[0], close = brain.roomCameras[1];
        // The default camera is expected at 10 and the other at 0; the calls below swap them.
        Assert.Equal((10, 0), (wide.m_Priority, close.m_Priority));
        Assert.Equal("Kitchen", Engine.GetService<RoomManager>().CurrentRoomDisplayName);
        // The flag was set before the scene loaded, so the condition is expected to switch the
        // inactive cat on.
        Assert.True(cat.activeSelf);

        brain.activateCamera("Close");
        brain.deactivateCamera(wide);
        Assert.Equal((0, 10), (wide.m_Priority, close.m_Priority));
    }

    [Fact]
    public void RoomConditionsTakeTheHighestPriorityFlagsFirstElseTheDefault()
    {
        StartEngine();
        var inventory = Make("InventoryUI").AddComponent<InventoryUI>();
        Engine.GetService<UIManager>().AddUI(inventory);
        inventory.AddItem("key");
        Engine.GetService<StoryFlagging>().setFlag("night", true);
        GameObject byItem = null, byFirstFlag = null, byFlagOverItem = null, byDefault = null;
        Scene(() =>
        {
            var brain = Room("Porch");
            var item = Condition(byItem = Make("Door"), false);
            item.storyFlagConditions.Add(Flag("night", 1, false));
            item.inventoryConditions.Add(new RoomBrain.InventoryCondition { itemCode = "key", priority = 2, stateToCheck = true, stateToSet = true });
            var flags = Condition(byFirstFlag = Make("Lamp"), false);
            flags.storyFlagConditions.Add(Flag("night", 1, true));
            flags.storyFlagConditions.Add(Flag("night", 1, false));
            var tie = Condition(byFlagOverItem = Make("Cat"), true);
            tie.storyFlagConditions.Add(Flag("night", 1, false));
            tie.inventoryConditions.Add(new RoomBrain.InventoryCondition { itemCode = "key", priority = 1, stateToCheck = true, stateToSet = true });
            var none = Condition(byDefault = Make("Sun"), true);
            none.storyFlagConditions.Add(Flag("day", 5, false));
            brain.conditions.AddRange(new[] { item, flags, tie, none });
        });

        // Door: the key condition at priority 2 beats the night condition at 1, so it sets true.
        Assert.True(byItem.activeSelf);
        // Lamp: two night conditions share priority 1, and the first listed, which sets true,
        // wins.
        Assert.True(byFirstFlag.activeSelf);
        // Cat: night and key are both at priority 1, and the flag wins over the item, setting
        // false against the default true.
        Assert.False(byFlagOverItem.activeSelf);
        // Sun: day is unset, so no condition applies and the default true stands.
        Assert.True(byDefault.activeSelf);
    }

    /// <summary>
    /// Builds a Bedroom room holding a Decoration named Lamp, with one sprite child per argument,
    /// each active or not as given.
    /// </summary>
    static GameObject Lamp(params bool[] childrenActive)
    {
        GameObject lamp = null;
        Scene(() =>
        {
            lamp = Make("Lamp", Room("Bedroom").gameObject);
            lamp.AddComponent<Decoration>();
            for (var i = 0; i < childrenActive.Length; i++) Make("Option" + i, lamp, typeof(SpriteRenderer)).SetActive(childrenActive[i]);
        });
        return lamp;
    }

    static int Shown(GameObject decoration)
    {
        // Returns the index of the only child whose renderer is enabled, -1 if none and -2 if
        // several. For example, renderers enabled at 0 and 2 give 0, then -2.
        var shown = -1;
        for (var i = 0; i < decoration.transform.childCount; i++)
            if (decoration.transform.GetChild(i).GetComponent<SpriteRenderer>().enabled) shown = shown == -1 ? i : -2;
        return shown;
    }

    [Fact]
    public void DecorationsRegisterCycleAndComeBackFromASave()
    {
        StartEngine();
        var lamp = Lamp(true, true, true);
        // A new decoration registers as -1, and no option is shown even though all three children
        // are active.
        Assert.Equal(-1, Decorator.decorationMaster["Bedroom"]["Lamp"]);
        Assert.Equal(-1, Shown(lamp));

        var decorator = Engine.GetService<Decorator>();
        decorator.cycleOption("Lamp", "Bedroom");
        Assert.Equal(0, Shown(lamp));
        Save();
        // Saved at option 0. The cycle moves to 1, and Load is expected to return both the record
        // and the renderers to 0.
        decorator.cycleOption("Lamp", "Bedroom");
        Assert.Equal(1, Shown(lamp));
        Load();
        Assert.Equal(0, Decorator.decorationMaster["Bedroom"]["Lamp"]);
        Assert.Equal(0, Shown(lamp));
    }

    [Fact]
    public void DecorationCycleSkipsInactiveChildrenAndWrapsThroughNone()
    {
        StartEngine();
        var lamp = Lamp(true, true, false, true);
        var decorator = Engine.GetService<Decorator>();
        var seen = new System.Collections.Generic.List<int>();
        for (var i = 0; i < 4; i++)
        {
            decorator.cycleOption("Lamp", "Bedroom");
            seen.Add(Decorator.decorationMaster["Bedroom"]["Lamp"]);
        }
        // Trace from -1: 0, 1, then 3 because child 2 is inactive, then -1 after the last; one
        // more cycle starts again at 0.
        Assert.Equal(new[] { 0, 1, 3, -1 }, seen);
        decorator.cycleOption("Lamp", "Bedroom");
        Assert.Equal(0, Shown(lamp));
    }

    [Fact]
    public void RoomControllerShowsTheCurrentRoomPlacesThePlayerAndTransitions()
    {
        var controls = StartEngine();
        // Attic is made the current room and the start position is set before the scene loads, so
        // both are expected to apply on load.
        Engine.GetService<RoomManager>().transitionRoom("Attic");
        RoomManager.startingX = 3;
        RoomManager.startingY = -2;
        AddAdventureScene();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Adventure");
        Host.Frame(2);
        // Hall is looked up through its parent because GameObject.Find skips inactive objects.
        GameObject hall = GameObject.Find("Rooms").transform.Find("Hall").gameObject, attic = GameObject.Find("Attic");
        Assert.False(hall.activeSelf);
        Assert.True(attic.activeSelf);
        Assert.Equal(new Vector3(3, -2), GameObject.Find("Player").transform.position);

        // Adventure controls are set and Pause is enabled by hand, so the transition's effect on
        // both maps can be seen.
        Engine.GetService<ControlHandlerService>().Adventure();
        controls.FindAction("Naninovel/Pause").Enable();
        var brain = GameObject.Find("Rooms").GetComponent<RoomControllerBrain>();
        brain.RoomTransition(attic, hall, 0.2f);
        // One frame in, both actions are off and the incoming hall is active at alpha 0.
        Host.Frame();
        Assert.False(controls.FindAction("adventurePlayer/Move").enabled || controls.FindAction("Naninovel/Pause").enabled);
        Assert.True(hall.activeSelf);
        Assert.Equal(0, hall.GetComponent<FadeGroup>().AlphaSelf);
        // Eight frames later input is back and the attic is off at alpha 0; the hall reaches alpha
        // 1 after twelve more frames.
        Host.Frame(8);
        Assert.True(controls.FindAction("adventurePlayer/Move").enabled && controls.FindAction("Naninovel/Pause").enabled);
        Assert.False(attic.activeSelf);
        Assert.Equal(0, attic.GetComponent<FadeGroup>().AlphaSelf);
        Host.Frame(12);
        Assert.Equal(1, hall.GetComponent<FadeGroup>().AlphaSelf);

        brain.SuspendActionMaps();
        controls.FindActionMap("UI").Enable();
        controls.FindActionMap("adventurePlayer").Disable();
        // Suspend recorded each action's state, so the changes made in between are undone: UI is
        // off and Move is on again.
        brain.UnsuspendActionMaps();
        Assert.False(controls.FindAction("UI/Submit").enabled);
        Assert.True(controls.FindAction("adventurePlayer/Move").enabled);

        // The same action name in two maps: each is restored to its own state.
        var twice = InputActionAsset.FromJson("{\"maps\":[{\"name\":\"A\",\"actions\":[{\"name\":\"Submit\"}]},{\"name\":\"B\",\"actions\":[{\"name\":\"Submit\"}]}]}");
        // Swaps the asset on the brain's own PlayerInput, so the next suspend and restore are
        // checked against it.
        brain.GetComponent<PlayerInput>().actions = twice;
        twice.FindAction("B/Submit").Enable();
        brain.SuspendActionMaps();
        twice.FindActionMap("B").Disable();
        brain.UnsuspendActionMaps();
        Assert.True(twice.FindAction("B/Submit").enabled && !twice.FindAction("A/Submit").enabled);
    }

    [Fact]
    public void SystemControllerButtonsLoadPlaceSwitchModeAndShowUI()
    {
        StartEngine();
        var phone = UI("SmartphoneUI");
        var map = UI("MapUI");
        AddAdventureScene();
        SystemController system = null;
        Scene(() => system = Make("Title").AddComponent<SystemController>(), "Title");

        // The start position is set before SceneTransition loads Adventure, and one frame later
        // the player stands there.
        system.SetInitialXPosition(4);
        system.SetInitialYPosition(1);
        system.SceneTransition("Adventure");
        Host.Frame();
        Assert.Equal(new Vector3(4, 1), GameObject.Find("Player").transform.position);

        // Adventure mode is expected to enable Move, switch from the engine camera to the
        // environment camera and show the smartphone UI.
        system.NaninovelAdventureMode(true);
        Assert.True(Engine.GetService<IInputManager>().Configuration.InputActions.FindAction("adventurePlayer/Move").enabled);
        Assert.True(GameObject.Find("EnvironmentCamera").GetComponent<Camera>().enabled);
        Assert.False(Engine.GetService<ICameraManager>().Camera.enabled);
        Assert.True(phone.Visible);

        system.NaninovelShowUI("MapUI");
        Assert.True(map.Visible);
        system.NaninovelHideUI("MapUI");
        Assert.False(map.Visible);
    }
}
