/*
 * Turns Input System move and interact callbacks into Rigidbody2D velocity, facing updates for a
 * PlayerAnimation, and interaction with the nearest object. OnMove stores a normalized movement
 * vector that FixedUpdate scales per axis into velocity. Trigger callbacks keep a set of nearby
 * Interactable-tagged objects, and Update picks the closest of them as CursorTarget each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Naninovel;

public class PlayerControl : MonoBehaviour
{

    private float currentSpeed;

    #region Debugging

    [SerializeField] private Vector3 Position;

    /// <summary>
    /// Mirrors the length of movement for the inspector: topSpeed for any non-zero input, 0
    /// otherwise.
    /// </summary>
    [SerializeField] private float trueSpeed;

    [SerializeField] private int cursorCount;

    #endregion

    [SerializeField] private float topSpeed = 1f;
    [SerializeField] private Vector3 movement = new Vector3(0f, 0f, 0f);
    private Vector3 movementScale = new Vector3(0.89415425f, 0.4477591f, 0f);
        //the numbers in movementScale are 2 and 1 on either side of a ~26.565% angle from the x axis
        //Magical numbers for enabling rotational movement in the isometric space. As an example, to move up and to the right, both x and y are 2.

    [SerializeField] public GameObject cursorTarget;
    public GameObject CursorTarget {
        get {
            return cursorTarget;
        }
        // The event fires only on a real change, so listeners are not called every frame when
        // Update assigns the same closest object or null again.
        set {
            if (cursorTarget != value) {
                cursorTarget = value;
                OnTargetCursorChange?.Invoke();
            }
        }
    }

    /// <summary>
    /// Interactable-tagged objects whose triggers the player is inside; as a set, a repeated enter
    /// for one object stores it once.
    /// </summary>
    private HashSet<GameObject> cursorBucket = new HashSet<GameObject>();

    [SerializeField] public bool playerInputBlocked;

    private Rigidbody2D selfRigidBody;

    private IInputManager inputManager;

    //Events
    public delegate void OnCursorTargetChangeDelegate();
    public event OnCursorTargetChangeDelegate OnTargetCursorChange;

    void Start()
    {
        selfRigidBody = GetComponent<Rigidbody2D>();
        inputManager = Engine.GetService<IInputManager>();
    }

    void OnDisable()
    {
        // Forgets every nearby object, and clearing CursorTarget fires the change event if a
        // target was set.
        cursorBucket = new HashSet<GameObject>();
        CursorTarget = null;
    }

    void Update()
    {
        cursorCount = cursorBucket.Count;
        if (cursorCount > 0) {
            updateCursorTarget();
        } else {
            CursorTarget = null;
        }
    }

    void updateCursorTarget() {
        GameObject closest = null;
        float distance = Mathf.Infinity;
        // Only a strictly smaller distance replaces the candidate, e.g. objects at 2 and 1.5 units
        // leave the 1.5 one as target.
        foreach(GameObject o in cursorBucket) {
            if (Vector3.Distance(this.gameObject.transform.position, o.transform.position) < distance) {
                distance = Vector3.Distance(this.gameObject.transform.position, o.transform.position);
                closest = o;
            }
        }
        CursorTarget = closest;
    }

    public void OnMove(InputValue value) {
        Vector2 _moveInput = value.Get<Vector2>(); //the player input is a 2d vector, assign this to the variable.
        currentSpeed = Mathf.Sqrt(Mathf.Pow(_moveInput.x,2) + Mathf.Pow(_moveInput.y, 2));
        // Zero input yields a zero vector instead of dividing by zero.
        if (currentSpeed != 0) {
            // Dividing by the input length gives every non-zero direction full speed, e.g. input
            // (0.3, 0.4) has length 0.5 and becomes (0.6, 0.8) with topSpeed 1.
            movement = new Vector3(topSpeed * _moveInput.x/currentSpeed, topSpeed * _moveInput.y/currentSpeed, 0); //change movement by our vector.
        } else {
            movement = new Vector3(0,0,0);
        }
        trueSpeed = movement.magnitude;
    }

    public void OnInteract() {
        Interact();
    }

    void Interact() {
        Debug.Log("Activating " + CursorTarget + "...");
        if (CursorTarget != null) {
            CursorTarget.GetComponent<Interactable>().Interact(this.gameObject);
        }
    }

    void FixedUpdate() {

        //Movement
        PlayerAnimation _plrAnimation = FindObjectOfType<PlayerAnimation>();
        if (_plrAnimation != null) {
            // The animation gets the unscaled movement, so facing follows the input direction
            // rather than the scaled velocity.
            _plrAnimation.SetDirection(movement);
        }
        // Vector3.Scale multiplies per axis, so movement (1,0,0) becomes (0.89415425, 0, 0) before
        // the fixedDeltaTime factor.
        selfRigidBody.velocity = Vector3.Scale(movement, movementScale) * Time.fixedDeltaTime;
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        
        // While inside stairs the axis weights are replaced; the exit handler restores the
        // starting values.
        if (collider.gameObject.tag == "EnvStairs") {
            movementScale.x = 0.58594817f;
            movementScale.y = 0.8103486f;
        }

        if (collider.gameObject.tag == "Interactable") {
            cursorBucket.Add(collider.gameObject);
        }

        Debug.Log("Entered Trigger: Tag - " + collider.gameObject.tag + ", Name - " + collider.gameObject.name);

    }

    private void  OnTriggerExit2D(Collider2D collider) {
        
        if (collider.gameObject.tag == "EnvStairs") {
            movementScale.x = 0.89415425f;
            movementScale.y = 0.4477591f;
        }

        if (collider.gameObject.tag == "Interactable") {
            cursorBucket.Remove(collider.gameObject);
        }

        Debug.Log("Exited Trigger: Tag - " + collider.gameObject.tag + ", Name - " + collider.gameObject.name);

    }
    

}
