/*
 * Fades the environment in each time the object is enabled, lerping the NestedFadeGroup's
 * AlphaSelf from its current value to 1 over fadeTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NestedFadeGroup;

public class EnvironmentRoot : MonoBehaviour
{


    [SerializeField] public NestedFadeGroup.NestedFadeGroup fadeGroup;
    [SerializeField] public float fadeTime = 0.3f;
    [SerializeField] public float fadeDelay = 0.3f;


    private void OnEnable()
    {

        fadeGroup = GetComponent<NestedFadeGroup.NestedFadeGroup>();

        Debug.Log("Enabled! " + fadeGroup);
        StartCoroutine(FadeSelfIn(1f, fadeTime));

    }

    IEnumerator FadeSelfIn(float aValue, float aTime) {

        float alpha = fadeGroup.AlphaSelf;

        // The loop ends before t reaches 1, so aValue is set after it.
        for (float t = 0f; t < 1f; t += Time.deltaTime / aTime)
        {
            Debug.Log(fadeGroup + " " + alpha + " " + aValue + " " + t);
            fadeGroup.AlphaSelf = Mathf.Lerp(alpha, aValue, t);

            yield return null;

        }
        fadeGroup.AlphaSelf = aValue;

    }

}
