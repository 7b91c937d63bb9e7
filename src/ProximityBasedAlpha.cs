/*
 * Fades this object's sprite by the distance between objectA and objectB, measured after
 * multiplying both y coordinates by yStretch: full alpha within minRange, none beyond maxRange,
 * linear between.
 */
using UnityEngine;

public class ProximityBasedAlpha : MonoBehaviour
{
    [SerializeField] public GameObject objectA;
    [SerializeField] public GameObject objectB;

    private const float yStretch = 1.9969538f;

    [SerializeField] public float minRange = 1f;
    [SerializeField] public float maxRange = 10f;

    private float Distance;
    private float Alpha;

    private SpriteRenderer spriteRenderer;

    void Start()
    {
        spriteRenderer = gameObject.transform.GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        Distance = Vector3.Distance(Vector3.Scale(new Vector3(1, yStretch, 1), objectA.transform.position), Vector3.Scale(new Vector3(1, yStretch, 1), objectB.transform.position));
        // With minRange 1 and maxRange 10, a distance of 5.5 gives 1 - 0.5 = 0.5; distances of 1
        // or less give 1, and 10 or more give 0.
        Alpha = 1 - Mathf.Clamp01((Distance - minRange) / (maxRange - minRange));

        Color color = spriteRenderer.material.color;
        color.a = Alpha;
        spriteRenderer.material.color = color;
    }
}
