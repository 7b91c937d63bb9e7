using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Naninovel;

//this script, attached to the parent of a canvas group, manages the alpha of that object, hiding it when inactive and bringing it to light one being selected by the player's curosr.
public class PrinterControlPanelHider : MonoBehaviour
{
    /// <summary>
    /// Fades the CanvasGroup on the same object to show it on hover and hide it when the cursor
    /// leaves.
    /// </summary>
    private CanvasGroup controlPanel;
    private Collider2D coll;
    private Camera uiCamera;
    public float fadeTime;

    /// <summary>
    /// Holds the running fade so a new one can stop it. Each fade starts from the current alpha, so
    /// a reversal continues smoothly from wherever it was.
    /// </summary>
    Coroutine co; //we need to be able to cancel coroutines to prevent starting at a mid way point, and it needs to be a variable.

    // Start is called before the first frame update
    void Start()
    {
        controlPanel = gameObject.GetComponent<CanvasGroup>(); //grabs the canvas group of the object that this is attached to.

        foreach(Camera c in Camera.allCameras) { //nab the camera for later interactions.
            if(c.name == "UICamera") {
                uiCamera = c;
                break;
            }
        }
        if(uiCamera == null) {
            Debug.LogError("UI camera not found");
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnMouseEnter() { //when cursor enters the target object

        RaycastHit _ray;

        // Only layer mask 32 (layer 5) is tested, and the fade runs only if this object is the
        // first thing hit. uiCamera must be found in Start or this throws.
        if(Physics.Raycast(uiCamera.ScreenToWorldPoint(Input.mousePosition), Vector3.forward, out _ray, 10000f, 32, QueryTriggerInteraction.Ignore) && _ray.collider.gameObject == this.gameObject) { //checks to see if a viable target is being hit with the raycast.
            if(co != null) {
                StopCoroutine(co);
            }
            co = StartCoroutine(FadeTo(1, fadeTime)); 
        }
    }

    private void OnMouseExit() { //when cursor leaves the target object
        RaycastHit _ray;

        // Mask 5 covers layers 0 and 2. The panel stays visible only when the ray still hits this
        // object.
        if(Physics.Raycast(uiCamera.ScreenToWorldPoint(Input.mousePosition), Vector3.forward, out _ray, 100.0f, 5, QueryTriggerInteraction.Ignore)) {
            if(_ray.collider.gameObject != this.gameObject) { //if another object obscures the one being exited, goes back to 0 alpha.
                if(co != null) {
                    StopCoroutine(co);
                }
                co = StartCoroutine(FadeTo(0,fadeTime));
            }
        } else {
            if(co != null) {
                StopCoroutine(co);
            }
            co = StartCoroutine(FadeTo(0, fadeTime));
        }
    }

    IEnumerator FadeTo(float aValue, float aTime) {
         float alpha = controlPanel.alpha;
  
         // If aTime is zero or less, t never grows, and the loop would not end.
         for( float t = 0f; t < 1f ; t+= Time.deltaTime / aTime ) {
             controlPanel.alpha = Mathf.Lerp(alpha, aValue, t);
             yield return null;
         }

         // The lerp stops short of t = 1, so the exact target is set after the loop.
         controlPanel.alpha = aValue; //finishes off the job to ensure the alpha value is as boolean as we want it.
     }

}
