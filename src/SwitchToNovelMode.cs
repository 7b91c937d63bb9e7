using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Naninovel;
using Naninovel.Commands;

/// <summary>
/// Preloads a script with the specified name and label (when specified), 
/// then starts playing it from the provided label; when no label is set, the playback will start from the beginning.
/// </summary>
[CommandAlias("novel")]
public class SwitchToNovelMode : Command
{

	/// <summary>
	/// Name of the script to preload.
	/// </summary>
	public StringParameter ScriptName;
	/// <summary>
	/// Name of the label in the preloaded script to start playing from; when not specified, will start playing from the beginning.
	/// </summary>
	public StringParameter Label;


	/// <summary>
	/// When true, the "Novel" scene is loaded and the controls are set after it loads.
	/// </summary>
	public BooleanParameter SceneChange = new() { Value = true };


	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{
		Debug.Log("Naninovel command: novel");


		// Rollback is cleared so the player cannot rewind across a mode switch.
		Engine.GetService<IStateManager>()?.PurgeRollbackData();


		if (SceneChange)
        {

			SceneManager.LoadScene("Novel");

		}



		new ShowUI() { UINames = new StringListParameter { Value = new List<NullableString>() { "ControlPanelUI" } } }.ExecuteAsync().Forget();

		// The handler runs on the next sceneLoaded, once the "Novel" scene is in; with no scene
		// change it runs at once.
		if (SceneChange) SceneManager.sceneLoaded += setNovelControls;
		else setNovelControls(SceneManager.GetActiveScene(), LoadSceneMode.Single);
			

	}


	async void setNovelControls(Scene scene, LoadSceneMode mode) {

		// Unsubscribes first so it runs once per command.
		SceneManager.sceneLoaded -= setNovelControls;

		Engine.GetService<ControlHandlerService>().Novel();

		// The environment camera may be missing in the novel scene.
		if (GameObject.Find("EnvironmentCamera") != null) { GameObject.Find("EnvironmentCamera").GetComponent<Camera>().enabled = false; }
		Engine.GetService<ICameraManager>().Camera.enabled = true;

		// The script only starts once the new scene and the cameras are in place.
		if (Assigned(ScriptName))  await Engine.GetService<IScriptPlayer>().PreloadAndPlayAsync(ScriptName, Label);

	}


}
