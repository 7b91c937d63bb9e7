/*
 * Script command gaze finds the subject's EyeTrackingBrain and the target's head object among
 * PortraitPrefab-tagged objects, then passes both with the optional location to SetGazeFollow.
 */
using UnityEngine;
using Naninovel;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;


[CommandAlias("gaze")]
public class ChangeSpriteEyetrackingTarget : Command
{
	public StringParameter subject;
	public StringParameter target;
	public StringParameter location = null;

	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{
		Debug.Log("Naninovel command: menu");

		GameObject[] PortraitPrefabs = GameObject.FindGameObjectsWithTag("PortraitPrefab");

		// With no portraits in the scene, nothing is changed.
		if (PortraitPrefabs.Length == 0)
		{

			Debug.LogError(subject + " gaze could not be set, no PortraitPrefabs found.");
			return;

		}

		EyeTrackingBrain mysubject = null;
		GameObject myHeadObj;

		foreach (GameObject myGameObject in PortraitPrefabs)
		{

			// Names match by prefix and the first hit wins, so subject "Box" would also match
			// "BoxLarge".
			if (myGameObject.name.StartsWith(subject))
			{

				mysubject = myGameObject.GetComponent<EyeTrackingBrain>();
				break;
			}
		}

		if (mysubject == null)
		{

			Debug.LogError("Subject '" + subject + "' not found.");
			return;

		}

		GameObject[] gamePortraitPrefabs = GameObject.FindGameObjectsWithTag("PortraitPrefab");

		myHeadObj = null;
		GameObject myTargetObj = null;

		foreach (GameObject myGameObject in gamePortraitPrefabs)
		{
			if (myGameObject.name.StartsWith(target))
			{
				Debug.Log(subject + " looking at " + target);
				myTargetObj = myGameObject;

				// The head must be a child named exactly target under the sibling Character
				// object; if it is missing, the command stops without changing the gaze.
				Transform gameTarget = myGameObject.transform.parent.Find("Character").Find(target);

				if (gameTarget == null) {

					Debug.LogError("Gaze target '" + target + "' not found. Check for typos in the command instruction. Did you spell the target's name correctly?");
					return;
				}

				myHeadObj = gameTarget.gameObject;
				break;
			}
		}

		Debug.Log("NaniNovel Command: Gaze; '" + mysubject.gameObject + "' gazes at '" + myTargetObj + "', '" + location + "'.");
		// When no prefab name starts with target, both objects reach SetGazeFollow as null.
		mysubject.SetGazeFollow(myTargetObj, myHeadObj, location);

	}


}
