/*
 * When a Player-tagged collider enters, switches defaultSector off and targetSector on, fades
 * listed sprites toward their target alpha and shifts the sorting order of the player's child
 * sprites; leaving reverses each step. Each element gets its own FadeTo coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Naninovel;
using NestedFadeGroup;

public class SectorTrigger : MonoBehaviour
{

    [Header("Game Objects to Hide and Show")]

    [SerializeField] public GameObject defaultSector;

    [SerializeField] public GameObject targetSector;

    [Header("Player Modifiers")]

    [Tooltip("Assign the root player object for the current environment to this field.")]
    [SerializeField] public GameObject playerObject;

    [Tooltip("Modifies the Order In Layer of the sprite of the targeted player object.")]
    [SerializeField] public int playerOrderInLayerModifier;

    /// <summary>
    /// Each sprite fades to alphaTarget on entry and back to full opacity on exit, over its own
    /// fadeTime.
    /// </summary>
    public List<ElementToHide> elementsToHide;
    [System.Serializable]
    public class ElementToHide {
        public SpriteRenderer sprite;
        public NestedFadeGroup.NestedFadeGroup spriteGroup;
        public float fadeTime;
        public float alphaTarget;
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        if (collider.gameObject.tag == "Player" ) {

            if (defaultSector != null) {
                defaultSector.SetActive(false);
            }
            if (targetSector != null) {
                targetSector.SetActive(true);
            }

            if (elementsToHide != null) {
                Debug.Log("Hiding Elements: " + this.name);
                for (int i = 0; elementsToHide.Count > i; i++) {
                    StartCoroutine(FadeTo(elementsToHide[i].sprite, elementsToHide[i].alphaTarget, elementsToHide[i].fadeTime));
                }
            }

            // Every child of playerObject needs a SpriteRenderer, or this throws.
            foreach(Transform t in playerObject.transform) {
                SpriteRenderer r = t.GetComponent<SpriteRenderer>();
                // Each enter adds the modifier and each exit subtracts it, so the order returns to
                // its start only if entries and exits pair up.
                r.sortingOrder = r.sortingOrder + playerOrderInLayerModifier;
            }
        }
    }

    private void  OnTriggerExit2D(Collider2D collider) {
        if (collider.gameObject.tag == "Player" ) {

            if (defaultSector != null) {
                defaultSector.SetActive(true);
            }
            if (targetSector != null) {
                targetSector.SetActive(false);
            }
            if (elementsToHide != null) {
                for (int i = 0; elementsToHide.Count > i; i++) {
                    // Exit fades to 1, not to the alpha the sprite had before entry.
                    StartCoroutine(FadeTo(elementsToHide[i].sprite, 1, elementsToHide[i].fadeTime));
                }
            }

            // Undoes the entry offset.
            foreach(Transform t in playerObject.transform) {
                SpriteRenderer r = t.GetComponent<SpriteRenderer>();
                r.sortingOrder = r.sortingOrder - playerOrderInLayerModifier;
            }
        }
    }

    IEnumerator FadeTo(SpriteRenderer sprite, float aValue, float aTime) {
         float alpha = sprite.material.color.a;
  
         // The color is reset to white, replacing any tint.
         for(float t = 0f; t < 1f ; t+= Time.deltaTime / aTime ) {
             sprite.material.color = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue, t));
             yield return null;
         }

         sprite.material.color = new Color(1, 1, 1, aValue);
     }
}
