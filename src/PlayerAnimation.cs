using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a movement vector into one of eight direction suffixes and plays animationSet +
/// "Walking"/"Idle" + suffix, so every such state must exist on the Animator.
/// </summary>
public class PlayerAnimation : MonoBehaviour {

    private Animator anim;

    /// <summary>
    /// Always holds exactly five entries, since every Enqueue is paired with a Dequeue. Walking
    /// plays the oldest entry, so a new direction shows only after five moving calls.
    /// </summary>
    private Queue<string> animCache = new Queue<string>(new string[] {"S","S","S","S","S"}); //Animation Caching to address the issue of quickly rotating quickly.

    private bool idleSet; //bypasses SetDirection to instantly set the idle animation so that it doesn't take 30 frames to do so.

    [SerializeField] public string animationSet;

    /// <summary>
    /// Indexed by floor(angle / 15) for angles 0..180, giving indices 0..12. An angle of exactly
    /// 180 gives index 12, the last slot, so both arrays need thirteen entries.
    /// </summary>
    public string[] w_move_cycles = new string[] {"N", "N", "NW", "NW", "NW", "W", "W", "SW", "SW", "SW", "S", "S", "S"};
    public string[] e_move_cycles = new string[] {"N", "N", "NE", "NE", "NE", "E", "E", "SE", "SE", "SE", "S", "S", "S"};


    private string lastDirection; //this is how it behaves in the inspector but we need to add more functionality to work with our cache.

    public string LastDirection {
        get {
            return lastDirection;
        } 
        set {
            idleSet = false;
            lastDirection = value;
            // Five enqueue/dequeue pairs replace every cached entry, so the next walk or idle uses
            // the assigned direction at once.
            for (var i=0; i<5; i++) { //Clears the cache out IF a specific movement is called for.
                animCache.Enqueue(value);
                animCache.Dequeue();
            }
        }
    }

    void Awake() {
        anim = GetComponent<Animator>();
    }

    public void SetDirection(Vector3 _direction) {
        // Below 0.01 counts as stopped. Idle faces the oldest cached direction, which is the
        // direction shown while walking, not the newest input.
        if (_direction.magnitude < 0.01) { //if no magnatitude (we are stopped) play idle least

            lastDirection = animCache.Peek(); //set direction to direction of last cached movement

            anim.Play(animationSet + "Idle" + LastDirection); //play the idle animation corresponding to that last direction

            if (!idleSet) { //if not set, this saves some runtime
                idleSet = true;

                // Runs once per stop, and idleSet is cleared on the next moving call.
                for (var i=0; i<5; i++) { //this fills the cache with the idle direction if you are idle for more than 5 calls to SetDirection()
                    animCache.Enqueue(LastDirection);
                    animCache.Dequeue();
                }
            }

        } else { //if we have magnitude (we're moving) run though this.            

            Vector2 _dir = _direction; //convert our vector to a 2 vector for use with Vector2.SignedAngle

            // Example: (-1, 1) is +45 degrees, 45 / 15 = 3, w_move_cycles[3] is "NW". Positive
            // angles are counter-clockwise, which is west of north.
            float _angle = Vector2.SignedAngle(Vector2.up, _dir) / 15; //ALWAYS measure our angle relative to UP (N) to get accurate results

            if (_angle > 0) { //if left of N
                lastDirection = w_move_cycles[Mathf.FloorToInt(_angle)];

            } else { //if right of N
                _angle = Mathf.Abs(_angle);
                lastDirection = e_move_cycles[Mathf.FloorToInt(_angle)];
            }           
            
            // Plays the cached direction before the new one is queued, which delays turning by
            // five calls.
            anim.Play(animationSet + "Walking" + animCache.Peek()); //play the walk animation in the direction of the vector
            animCache.Enqueue(lastDirection); //add the most recent direction to the animation cache.
            animCache.Dequeue(); //remove the oldest direction from the cache.

            idleSet = false;

        }
    }


}
