/*
 * Sets up a room whenever its object is enabled: chooses which Cinemachine virtual cameras are
 * live, publishes the room's display name to RoomManager, and switches listed objects on or off
 * from story flags and inventory. Cameras are tracked in an active and an inactive set, and every
 * change ends in setCameraStates, which gives the active set a high priority and the rest 0.
 * RunConditions picks, per object, the met condition with the highest priority, else its default
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using Naninovel;
using NaninovelInventory;
using System.Linq;

public class RoomBrain : MonoBehaviour
{

    [SerializeField] public string displayName;
    private string roomDisplayName;


    [Tooltip("The priority used to denote active cameras in the scene. Inactive cameras have a priority of 0.")]
    public int activeCameraPriority = 10;

    [Header("Room Camera Setup")]

    [Tooltip("The cameras to be used by prioritized by default when the room is first enabled.")]
    public List<CinemachineVirtualCamera> defaultCameras;

    [Tooltip("All of the cameras in the room that you want to be able to turn on and off.")]
    public List<CinemachineVirtualCamera> roomCameras;
    
    /// <summary>
    /// Cameras are moved between the two sets, not copied, so each managed camera sits in one set.
    /// </summary>
    private HashSet<CinemachineVirtualCamera> activeCameras;
    private HashSet<CinemachineVirtualCamera> inactiveCameras;

    /// <summary>
    /// Each read builds a new list from the set; assigned values are discarded.
    /// </summary>
    private List<CinemachineVirtualCamera> activeCamerasList {
        get {
            return activeCameras.ToList();
        }
        set {}
    }
    private List<CinemachineVirtualCamera> inactiveCamerasList {
        get {
            return inactiveCameras.ToList();
        }
        set {}
    }

    [Header("Enabler Setup")]

    [SerializeField]
    public List<envObject> conditions;

    [System.Serializable]
    public class envObject
    {
        public GameObject subject;
        public bool defaultState;
        public List<StoryFlagCondition> storyFlagConditions;
        public List<QuestStageCondition> questStageConditions;
        public List<TemporalCondition> temporalConditions;
        public List<InventoryCondition> inventoryConditions;
        
    }

    [System.Serializable]
    public class StoryFlagCondition
    {
        public string flag;
        public int priority;
        public bool stateToCheck;
        public bool stateToSet;
    }

    [System.Serializable]
    public class QuestStageCondition
    {
        public string questName;
        public List<int> questStages;
        public int priority;
        public bool stateToCheck;
        public bool stateToSet;
    }

    [System.Serializable]
    public class TemporalCondition
    {
        public string timeOfDay;
        public int priority;
        public bool stateToCheck;
        public bool stateToSet;
    }

    [System.Serializable]
    public class InventoryCondition
    {
        public string itemCode;
        public int priority;
        public bool stateToCheck;
        public bool stateToSet;
    }

    private RoomManager roomManagerService;
    private StoryFlagging storyFlaggingService;
    private QuestlogManagerService questlogManagerService;
    private TemporalService temporalService;
    private InventoryUI inventoryInterface;

    /// <summary>
    /// Fetched here because OnEnable, which runs after Awake on the same object, already needs
    /// roomManagerService.
    /// </summary>
    private void Awake() {
        roomManagerService = Engine.GetService<RoomManager>();
        storyFlaggingService = Engine.GetService<StoryFlagging>();
        questlogManagerService = Engine.GetService<QuestlogManagerService>();
        temporalService = Engine.GetService<TemporalService>();
    }

    void Start()
    {

        
    }

    void OnEnable()
    {
        activeCameras = new HashSet<CinemachineVirtualCamera>();
        // Every room camera starts inactive before the defaults are moved across, so cameras left
        // active before a disable are reset.
        inactiveCameras = new HashSet<CinemachineVirtualCamera>(roomCameras);

        setDefaultCameras();

        if(displayName != null && displayName.Length > 0) {
                roomDisplayName = displayName;
        } else {
                // Takes the text after the first semicolon, e.g. "04; Hallway " gives "Hallway";
                // with no semicolon IndexOf returns -1, so the whole trimmed name is used.
                roomDisplayName = this.gameObject.name.Substring(this.gameObject.name.IndexOf(";") + 1).Trim() ;
        }

        roomManagerService.CurrentRoomDisplayName = roomDisplayName;
        RunConditions();
    }


    void setDefaultCameras() {
        foreach(CinemachineVirtualCamera camera in defaultCameras) {
            activeCameras.Add(camera);
            inactiveCameras.Remove(camera);
        }
        setCameraStates();
    }

    public void activateCamera(string cameraName) { //if passing a string, use this method.
        // Only cameras in roomCameras can be found by name, and the first match is used; an
        // unknown name changes no set but priorities are still rewritten.
        foreach (CinemachineVirtualCamera camera in roomCameras) {
            if(camera.gameObject.name == cameraName) {
                Debug.Log("Activating camera: " + camera);
                if(activeCameras.Contains(camera)) {
                    break;
                } else {
                    activeCameras.Add(camera);
                    inactiveCameras.Remove(camera);
                    break;
                }
            }
        }   
        setCameraStates();     
    }

    public void activateCamera(CinemachineVirtualCamera camera) { //if passing a CinemachineVirtualCamera, use this method.
        
        // Unlike the string overload, this accepts a camera outside roomCameras and starts
        // managing its priority.
        if (activeCameras.Contains(camera)) {
            setCameraStates();
        } else {
            Debug.Log("Activating camera: " + camera.name);
            activeCameras.Add(camera);
            inactiveCameras.Remove(camera);                
            setCameraStates();  
        }

    }

    public void deactivateCamera(string cameraName) { //if passing a string, use this method.
        foreach (CinemachineVirtualCamera camera in roomCameras) {
            if(camera.gameObject.name == cameraName) {
                Debug.Log("Deactivating camera: " + camera.name);
                if(inactiveCameras.Contains(camera)) {
                    break;
                } else {
                    inactiveCameras.Add(camera);
                    activeCameras.Remove(camera);
                    break;
                } 
            }
        }
        setCameraStates();
    }

    public void deactivateCamera(CinemachineVirtualCamera camera) { //if passing a CinemachineVirtualCamera, use this method.

        if (inactiveCameras.Contains(camera)) {
            setCameraStates();
        } else {
            Debug.Log("Deactivating camera: " + camera.name);
            inactiveCameras.Add(camera);
            activeCameras.Remove(camera);                
            setCameraStates();  
        }
    }

    void setCameraStates() {
        foreach(CinemachineVirtualCamera c in activeCameras) {
            Debug.Log("Setting camera priority high: " + c.name);
            c.m_Priority = activeCameraPriority;
        }

        foreach(CinemachineVirtualCamera c in inactiveCameras) {
            Debug.Log("Setting camera priority low: " + c.name);
            c.m_Priority = 0;
        }
    }

    public void RunConditions() {
        foreach (envObject ev in conditions) {
            if (ev.subject == null) {
                Debug.LogWarning("No subject set for condition in [" + gameObject.name + "]");
                continue;
            }

            Debug.Log("Running condition for: [" + ev.subject + "]");
            bool newState = ev.defaultState;

            // The first met condition wins against this floor; a condition with priority -999999
            // or lower can never apply.
            int highestPriority = -999999;

            //GAME CONDITIONS - Story Flag
            foreach (var sfc in ev.storyFlagConditions) {
                // Priority must be strictly greater, so among equal priorities the earliest listed
                // met condition wins, and story flags, checked first, beat inventory conditions of
                // the same priority.
                if(storyFlaggingService.checkFlag(sfc.flag) == sfc.stateToCheck && sfc.priority > highestPriority) {
                    Debug.Log("Condition met: setting [" + ev.subject.name + "] to [" + sfc.stateToSet.ToString() + "]");
                    newState = sfc.stateToSet;
                    highestPriority = sfc.priority;
                }
            }

            //GAME CONDITIONS - Inventory
            foreach (var ic in ev.inventoryConditions) {
                inventoryInterface = Engine.GetService<IUIManager>().GetUI<InventoryUI>();
                // The comparison > binds tighter than ==, so this tests whether holding at least
                // one item matches stateToCheck; stateToCheck false matches an item the player
                // lacks.
                if(inventoryInterface.CountItem(ic.itemCode) > 0 == ic.stateToCheck && ic.priority > highestPriority) {
                    newState = ic.stateToSet;
                    highestPriority = ic.priority;
                }
            }

            // For example, defaultState false, a met flag condition of priority 1 setting true and
            // a met inventory condition of priority 5 setting false leave the object inactive.
            ev.subject.SetActive(newState);
        }
    }
}
