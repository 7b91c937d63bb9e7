/*
 * Moves a pupil each frame toward where its EyeTrackingBrain's gaze target sits relative to the
 * subject. The offset between the two positions is weighted, clamped to length 1 and scaled by
 * per-quadrant ranges, then written as the pupil's local position. Without a sprite, a camera or a
 * gaze target, the offset is zero and the pupil rests at its local origin.
 */
using UnityEngine;
using Naninovel;

public class EyeTracking : MonoBehaviour
{

    //Setting up your components based on the instructions
    //should be enough for Eye Tracking to work as expected.
    public EyeTrackingBrain brain;
    RenderCanvas brainRC;
    [Header("Set one pupil as the master so that their gaze will always match.")]
    [SerializeField] public EyeTracking partner;
    [SerializeField] public bool master; //requires partner set up

    // Range of the glance, maintaining aspect ratio
    [SerializeField] public float xRangeBack = 1;
    [SerializeField] public float xRangeFront = 1;
    [SerializeField] public float yRangeTop = 1;
    [SerializeField] public float yRangeBottom = 1;


    void Start(){

        // Start only logs setup problems: both pupils marked master, or no partner.
        if (master && partner != null && partner.master){

            Debug.LogError("Pupil tracking, both pupils are set to master." + gameObject.name);
        
        } else if(partner == null){
            
            Debug.LogError("Pupil tracking, partner not set. " + gameObject.name);
        }

        Debug.Log("Iris Start: Brain is [" + brain.name + "]");
        brainRC = brain.gameObject.GetComponent<RenderCanvas>();


    }

  
    void Update(){

        Vector3 v3 = new Vector3();

        if (brain.transitionalSprite != null && Camera.main != null)
        {

            //Calculate Default Eye Gaze
            //Gaze Targeting
            if (brain.gazeTargetPosition != null)
            {
                //  DEFAULT SUBJECT POSITION SHIFTS DEPENDING ON ACTOR POSITION
                Vector3 subjectPositionOriginal = brain.defaultSubjectPosition - brain.transitionalSpritePivotOffset + brain.transitionalSprite.transform.position;


                Vector3 targetPositionOriginal = brain.gazeTargetPosition.position + brain.gazeTargetTransitionalSprite.transform.position - brain.transitionalSpritePivotOffset;

                //  FLIPPED SPRITE POSITION SHIFT
                if (brain.transitionalSpriteRenderer.FlipX)
                {

                    // Mirrors the target about the sprite's x, so with the sprite at x 3, a target
                    // at 5 becomes 1.
                    targetPositionOriginal.x = -targetPositionOriginal.x + 2 * brain.transitionalSprite.transform.position.x;

                }
                if (brain.transitionalSpriteRenderer.FlipY)
                {

                    targetPositionOriginal.y = -targetPositionOriginal.y + 2 * brain.transitionalSprite.transform.position.y;

                }

                v3 = targetPositionOriginal - subjectPositionOriginal;

            } else
            {

                v3 = new Vector3(0, 0, 0);

            }

        }

        // The weights scale x and y before clamping, and z is dropped.
        v3 = Vector3.Scale(v3, new Vector3(brain.xWeight, brain.yWeight, 0));
        // SignedAngle about forward is positive when the offset leans from up toward negative x,
        // so the branches pick the back or front and top or bottom ranges by quadrant.
        float angle = Vector3.SignedAngle(Vector3.up, v3, Vector3.forward);

        //  Adjust Pupil Position
        if (angle >= 0 && angle < 90f){

            // Example: an offset of (-2, 0.5) gives about 76 degrees; clamping yields (-0.97,
            // 0.24), then x is scaled by xRangeBack and y by yRangeTop.
            v3 = Vector3.Scale(Vector3.ClampMagnitude(v3, 1f), new Vector3(xRangeBack, yRangeTop, 0));

        } else if (angle >= 90f) {

            v3 = Vector3.Scale(Vector3.ClampMagnitude(v3, 1f), new Vector3(xRangeBack, yRangeBottom, 0));

        } else if(angle <= 0 && angle > -90f) {

            v3 = Vector3.Scale(Vector3.ClampMagnitude(v3, 1f), new Vector3(xRangeFront, yRangeTop, 0));

        } else if(angle <= -90f) {

            v3 = Vector3.Scale(Vector3.ClampMagnitude(v3, 1f), new Vector3(xRangeFront, yRangeBottom, 0));

        } else {

            Debug.Log("WTF???");

        }


        transform.localPosition = v3;

    }



}
