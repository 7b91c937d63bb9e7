/*
 * Slides a UI panel horizontally between two anchored x positions while fading a screen-effect
 * image. ToggleState checks _state and acts only when the panel is at rest (0 or 2). It starts a
 * move coroutine and a fade coroutine together. The move coroutines set the in-between states 1 or
 * 3, so toggles are ignored until they finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SmartphoneStateController : MonoBehaviour
{
    private RectTransform rectTransform;
    [SerializeField]
    public GameObject screenEffect;

    [SerializeField] private float retractedPosition = 953f;
    [SerializeField] private float extendedPosition = 798f;
    /// <summary>
    /// Y stays fixed, so each move changes only x.
    /// </summary>
    private const float yPosition = -247f;
    [SerializeField] private float transitionTime = 1f;
    /// <summary>
    /// _state starts at 0, so the first toggle extends. Start must run first, because it sets
    /// rectTransform.
    /// </summary>
    [Tooltip("Indicates the state of the menu." +
             "0 — Retracted" +
             "1 — Retracting" +
             "2 — Extended" +
             "3 — Extending")]
    private int _state;
    
    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }
    
    public void ToggleState()
    {
        switch (_state)
        {
            case 0:
                Debug.Log("Extending smartphone...");
                StartCoroutine(Extend());
                
                // Extending fades the overlay to transparent; retracting fades it back to opaque.
                StartCoroutine(FadeTo(screenEffect.GetComponent<Image>(), 0f, transitionTime));
                break;
            case 2:
                Debug.Log("Retracting smartphone...");
                StartCoroutine(Retract());
                
                StartCoroutine(FadeTo(screenEffect.GetComponent<Image>(), 1f, transitionTime));
                break;
            
            // States 1 and 3 land here, so presses during a move do nothing.
            default: break;
        }
    }
    
    private IEnumerator Retract() 
    { 
        var currentPosition = rectTransform.anchoredPosition.x;
        _state = 1;
     
        var t = 0f;
        while (t < 1.0f) 
        { 
            rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(currentPosition, retractedPosition, t), yPosition);
            yield return null;
            // With transitionTime 1 at 60 fps, t grows by about 0.0167 per frame, so the move
            // takes about 60 frames.
            t += Time.deltaTime / transitionTime;               
        } 
        
        // The loop exits once t reaches 1 without drawing that value, so the end position is set
        // exactly here.
        rectTransform.anchoredPosition = new Vector2(retractedPosition, yPosition);
        _state = 0;
    } 
    
    private IEnumerator Extend() 
    { 
        var currentPosition = rectTransform.anchoredPosition.x;
        _state = 3;
     
        var t = 0f;
        while (t < 1.0f) 
        { 
            rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(currentPosition, extendedPosition, t), yPosition);
            yield return null;
            t += Time.deltaTime / transitionTime;               
        } 
        
        rectTransform.anchoredPosition = new Vector2(extendedPosition, yPosition);
        _state = 2;
    } 

    private IEnumerator FadeTo(Image picture, float aValue, float aTime)
    {
        var alpha = picture.color.a;
        var t = 0f;
        while(t < 1)
        {
            // RGB is forced to white and only alpha is interpolated, so any tint on the image is
            // replaced.
            picture.color = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue, t));
            yield return null;
            t += Time.deltaTime / aTime;  
        }
        picture.color = new Color(1, 1, 1, aValue);
    }
}
