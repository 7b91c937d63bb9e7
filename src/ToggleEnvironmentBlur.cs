/*
 * Script command envblur fades the weight of the BlurPPV post-process volume under
 * EnvironmentCamera to strength, over time seconds, or 0.3 seconds when time is left out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Naninovel;
using UnityEngine.Rendering.PostProcessing;


[CommandAlias("envblur")]
public class ToggleEnvironmentBlur : Command
{

	public IntegerParameter strength;
	public IntegerParameter time;


	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{

		Debug.Log("Naninovel command: envblur");

		if (Assigned(time))
		{

			PostProcessVolume myPPV = GameObject.Find("EnvironmentCamera/BlurPPV").GetComponent<PostProcessVolume>();

			await FadeTo(myPPV, strength, time);


		}
		else
		{


			PostProcessVolume myPPV = GameObject.Find("EnvironmentCamera/BlurPPV").GetComponent<PostProcessVolume>();
			await FadeTo(myPPV, strength, 0.3f);

		}




	}

	/// <summary>
	/// Same lerp as the scenery fade; the target weight is set once the loop ends.
	/// </summary>
	IEnumerator FadeTo(PostProcessVolume PPV, float weightTarget, float aTime)
	{
		// The starting weight is captured once: going from 0 to 1 over 0.3 s, t is near 0.5
		// halfway through, giving a weight of about 0.5.
		float weight = PPV.weight;

		for (float t = 0f; t < 1f; t += Time.deltaTime / aTime)
		{
			PPV.weight = Mathf.Lerp(weight, weightTarget, t);
			yield return null;
		}
		PPV.weight = weightTarget;

	}


}
