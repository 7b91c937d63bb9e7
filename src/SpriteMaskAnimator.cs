/*
 * Copies the SpriteRenderer's current sprite into the SpriteMask on the same object every frame,
 * so the mask follows sprite animation.
 */
using UnityEngine;

public class SpriteMaskAnimator : MonoBehaviour {
    private SpriteRenderer targetSpriteRenderer;
    private SpriteMask targetSpriteMask;
 
    private void Start() {
        targetSpriteRenderer = GetComponent<SpriteRenderer>();
        targetSpriteMask = GetComponent<SpriteMask>();
    }
 
    private void Update() {
        targetSpriteMask.sprite = targetSpriteRenderer.sprite;
    }
}
