/*
 * Holds a target X and Y value set in the Inspector.
 */
using UnityEngine;

public class NavPoint : MonoBehaviour
{

	[SerializeField] public float targetX;
	[SerializeField] public float targetY;
}
