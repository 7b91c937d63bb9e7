using UnityEngine;

using Naninovel;

/// <summary>
/// Preloads a script with the specified name and label (when specified), 
/// then starts playing it from the provided label; when no label is set, the playback will start from the beginning.
/// </summary>
[CommandAlias("inspection")]
public class SwitchToInspectionMode : Command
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
	/// Gives novel controls and the Naninovel camera but does not disable the environment camera or
	/// load a scene.
	/// </summary>
	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{

		Debug.Log("Naninovel command: inspection");

		Engine.GetService<IStateManager>()?.PurgeRollbackData();
		Engine.GetService<ControlHandlerService>().Novel();

		Engine.GetService<ICameraManager>().Camera.enabled = true;

		// Without ScriptName only the controls and camera change.
		if (Assigned(ScriptName)) await Engine.GetService<IScriptPlayer>().PreloadAndPlayAsync(ScriptName, Label);

	}


}
