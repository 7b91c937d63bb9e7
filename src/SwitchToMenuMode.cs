/*
 * Script command menu switches controls to UI, optionally stops the script and removes actors,
 * prefers EnvironmentCamera when present, turns skip off and shows any listed UIs.
 */
using UnityEngine;

using Naninovel;
using Naninovel.Commands;


[CommandAlias("menu")]
public class SwitchToMenuMode : Command
{

	public StringListParameter Interface;
	public BooleanParameter ResetState = new() { Value = true };
	public BooleanParameter StopScriptPlayer = new() { Value = true }; //Used for Save/Load Conditions in Puzzle Scripts


	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{

		Debug.Log("Naninovel command: menu");

		Engine.GetService<IStateManager>()?.PurgeRollbackData();
		Engine.GetService<ControlHandlerService>().UI();

		if (StopScriptPlayer)
        {

			Engine.GetService<IScriptPlayer>().Stop();
			new HideAllActors() { Remove = new() { Value = true } }.ExecuteAsync().Forget();
			
		}

		// Without an EnvironmentCamera in the scene, Naninovel's camera stays as it was.
		if (GameObject.Find("EnvironmentCamera") != null) { 

			GameObject.Find("EnvironmentCamera").GetComponent<Camera>().enabled = true;
			Engine.GetService<ICameraManager>().Camera.enabled = false;

		}

		new Skip() { Enable = new() { Value = false } }.ExecuteAsync().Forget();

		// With no Interface list no UI is shown, unlike adventure mode's fixed SmartphoneUI.
		if (Assigned(Interface)) new ShowUI() { UINames = Interface }.ExecuteAsync().Forget();

	}


}
