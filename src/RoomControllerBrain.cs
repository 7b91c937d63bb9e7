using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Naninovel.UI;
using Naninovel;

public class RoomControllerBrain : MonoBehaviour
{
    [SerializeField] public List<GameObject> Rooms;
    [SerializeField] public float transitionTime = 0.3f;

    private PlayerInput playerInput;

    //Action Map Suspension Handling
    private Dictionary<string, bool> suspendedActionMaps;

    //V2 code Action Map Suspension and Resumption Handling
    private IInputManager inputManager;

    //Used to store names of all game UI elements.
    private List<string> UINames = new List<string>() {
        "SaveLoadUI",
        "TipsUI",
        "BacklogUI",
        "SettingsUI",
        "SettingsPauseUI",
        "PauseUI"
    };

    private readonly List<UniTask> changeVisibilityTasks = new List<UniTask>();

    private ControlHandlerService controlHandlerService;

    private RoomManager roomManagerService;

    // Start is called before the first frame update
    void Start()
    {
        //populate [Rooms].
        foreach (Transform child in transform)
        {
            // Appends to the serialized list, so any entries set in the inspector stay and may
            // appear twice.
            Rooms.Add(child.gameObject);
        }
    }

    void Awake() {
        playerInput = GetComponent<PlayerInput>();

        inputManager = Engine.GetService<IInputManager>();

        controlHandlerService = Engine.GetService<ControlHandlerService>();

        if(Engine.Initialized) {
            controlHandlerService.restoreControls();
        }
    }

    void OnEnable() {

        roomManagerService = Engine.GetService<RoomManager>();

        foreach (Transform child in gameObject.transform)
        {
            // Only the child whose name equals RoomManager.CurrentRoom stays active, which means
            // room object names must match those keys.
            child.gameObject.SetActive(child.name == roomManagerService.CurrentRoom);
        }

        GameObject _optionalPlayerStartLocation = GameObject.FindGameObjectWithTag("Player");
            if(_optionalPlayerStartLocation != null) { //the next block moves the player to the defined default location for the new scene.
                _optionalPlayerStartLocation.transform.localPosition = new Vector3(RoomManager.startingX, RoomManager.startingY); 
            }

    }

    /// <summary>
    /// float.MaxValue marks "use transitionTime". Each half gets transTime / 2: the old room fades
    /// out while the new one waits, then the new room fades in.
    /// </summary>
    public void RoomTransition(GameObject lastGroup, GameObject targetGroup, float transTime = float.MaxValue) { //handles timing of the actvation of the new room
        if(transTime == float.MaxValue){
            transTime = transitionTime;
        }
        Debug.Log("RCB: Enabling " + targetGroup + ", Disabling " + lastGroup);
        StartCoroutine(DisableRoom(lastGroup, transTime/2));
        StartCoroutine(EnableRoom(targetGroup, transTime/2));
    }

    IEnumerator DisableRoom(GameObject Room, float Time) //fades out, then deactivates, giving it an overlapping dissolve effect.
    {
        // Player movement and pause are disabled at the start of the fade-out and re-enabled
        // halfway, in EnableRoom. Both names must exist, or FindActionMap and FindAction return
        // null and this throws.
        playerInput.actions.FindActionMap("adventurePlayer", false).Disable();
        playerInput.actions.FindAction("Naninovel/Pause", false).Disable();

        Room.GetComponent<NestedFadeGroup.NestedFadeGroup>().AlphaSelf = 1;
        StartCoroutine(FadeToNestedFadeGroup(Room.GetComponent<NestedFadeGroup.NestedFadeGroup>(), 0, Time));

        yield return new WaitForSeconds(Time);

        // The fade loop can end just short of its target, so the final alpha is set exactly.
        Room.GetComponent<NestedFadeGroup.NestedFadeGroup>().AlphaSelf = 0; //kludge dodge for ensuring the alphaSelf validates as that of the fade out
        Room.SetActive(false);
    }

    IEnumerator EnableRoom(GameObject Room, float Time) //activates at alpha 0, then fades in, giving it an overlapping dissolve effect.
    {
        Room.SetActive(true);
        // The new room is active but invisible until the old room has faded. Its conditions and
        // cameras already run through OnEnable.
        Room.GetComponent<NestedFadeGroup.NestedFadeGroup>().AlphaSelf = 0;
        
        yield return new WaitForSeconds(Time);
        
        playerInput.actions.FindActionMap("adventurePlayer", false).Enable();
        playerInput.actions.FindAction("Naninovel/Pause", false).Enable();
        StartCoroutine(FadeToNestedFadeGroup(Room.GetComponent<NestedFadeGroup.NestedFadeGroup>(), 1, Time));

        // The extra 0.05 seconds lets the fade loop finish before alpha is forced to 1.
        yield return new WaitForSeconds(Time + 0.05f); //keeps the nested transitions from screwing up this transition.

        Room.GetComponent<NestedFadeGroup.NestedFadeGroup>().AlphaSelf = 1; //kludge dodge for ensuring the alphaSelf validates as that of the fade in
    }

    IEnumerator FadeToNestedFadeGroup(NestedFadeGroup.NestedFadeGroup fadeGroup, float aValue, float aTime) {
        float alpha = fadeGroup.AlphaSelf;
        for( float t = 0f; t < 1; t+= Time.deltaTime/aTime ) {
            fadeGroup.AlphaSelf = Mathf.Lerp(alpha, aValue, t);
            yield return null;
            
        }
    }

    //Action Map Suspension Methods
    public void SuspendActionMaps() {
        if(suspendedActionMaps == null) {
            // Each action's enabled state is kept under its "map/action" path.
            suspendedActionMaps = new Dictionary<string, bool>();
            foreach(InputActionMap actionMap in playerInput.actions.actionMaps) {
                foreach(InputAction action in actionMap.actions) {
                    suspendedActionMaps[actionMap.name + "/" + action.name] = action.enabled;
                }
            }
        } else {
            Debug.Log("Action map could not be suspended, actions already stored");
        }
    }

    public void UnsuspendActionMaps() {
        if(suspendedActionMaps != null) {
            // Each action is looked up by its map and name, so a name used in two maps restores both.
            foreach(KeyValuePair<string, bool> actionState in suspendedActionMaps) {
                if(actionState.Value) {
                    playerInput.actions.FindAction(actionState.Key, false).Enable();
                } else {
                    playerInput.actions.FindAction(actionState.Key, false).Disable();
                }
            }
            suspendedActionMaps = null;
        } else {
            Debug.Log("Action map could not be unsuspended, no actions stored");
        }
    }
}
