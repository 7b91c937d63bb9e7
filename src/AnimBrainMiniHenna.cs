/*
 * Drives an Animator with two independent randomized timers, one firing the "Blink" trigger and
 * one the "Page Turn" trigger, and mirrors stateReading into its "Reading" bool. Update counts
 * each timer down by frame time, and when one reaches zero its method picks a new wait and fires
 * the trigger. The state setters use the animator, so they need Start to have run first.
 */
using System;
using Naninovel;
using UnityEngine;
using Random = UnityEngine.Random;

public class AnimBrainMiniHenna : MonoBehaviour
{

	public float blinkInterval = 4f;
	[Range(0, 1f)] public float blinkDeviation;

	public float pageturnInterval = 10f;
	[Range(0, 1f)] public float pageturnDeviation;

	private float blinkCountdown;
	private float pageturnCountdown;
	private Animator animator;

	[SerializeField] private bool stateReading;

    #region States

	public bool StateIdle
	{
		get
		{
			if (stateReading) { return false; }
			return true;
		}

		// Assigning false does nothing; only true clears reading.
		set
		{
			if (value)
			{
				animator.SetBool("Reading", false);
				stateReading = false;
			}
		}
	}

	public bool StateReading
	{
		get
		{
			return stateReading;
		}

		set
		{
			stateReading = value;
			animator.SetBool("Reading", value);
		}
	}
    #endregion

	// Start is called before the first frame update
	void Start()
    {
		blinkCountdown = blinkInterval;
		pageturnCountdown = pageturnInterval;
		animator = gameObject.GetComponent<Animator>();
		StateReading = stateReading;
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

		// Page turn countdown
		pageturnCountdown -= Time.deltaTime;
		if (pageturnCountdown <= 0)
		{
			pageturn();
		}
	}

	// Blinking
	void blink()
	{
		// The next wait is the interval plus or minus half the deviated span: 4 s with deviation
		// 0.5 gives 3 to 5 s.
		blinkCountdown = blinkInterval + Random.Range(-blinkInterval * blinkDeviation / 2, blinkInterval * blinkDeviation / 2);
		animator.SetTrigger("Blink");
	}

	// Page Turn
	void pageturn()
	{
		pageturnCountdown = pageturnInterval + Random.Range(-pageturnInterval * pageturnDeviation / 2, pageturnInterval * pageturnDeviation / 2);
		animator.SetTrigger("Page Turn");
	}
}
