using System;
using Naninovel;
using UnityEngine;
using Random = UnityEngine.Random;

public class AnimBrainMiniAzure : MonoBehaviour
{

	public float blinkInterval = 4f;
	[Range(0, 1f)] public float blinkDeviation;

	private float blinkCountdown;
	private Animator animator;
	

	// Start is called before the first frame update
	void Start()
    {
		blinkCountdown = blinkInterval;
		animator = gameObject.GetComponent<Animator>();
	}

    // Update is called once per frame
    void Update()
    {

		// Blink countdown
		blinkCountdown -= Time.deltaTime;
		if (blinkCountdown <= 0)
		{
			blink();
		}
	}

	// Blinking
	void blink()
	{
		// The next delay is the interval plus up to half the deviation either way. For example, 4s
		// with 0.5 gives 3 to 5 seconds.
		blinkCountdown = blinkInterval + Random.Range(-blinkInterval * blinkDeviation / 2, blinkInterval * blinkDeviation / 2);
		animator.SetTrigger("Blink");
	}
}
