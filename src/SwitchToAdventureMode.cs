/*
 * Script command adventure clears rollback, updates the room condition, switches to adventure
 * controls, stops the script and swaps Naninovel's camera for EnvironmentCamera.
 */
using System.Collections.Generic;
using UnityEngine;

using Naninovel;
using Naninovel.Commands;


[CommandAlias("adventure")]
public class SwitchToAdventureMode : Command
{

	public StringParameter Interface;
	public BooleanParameter ResetState = new() { Value = true };


	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{
		Debug.Log("Naninovel command: adventure");

		Engine.GetService<IStateManager>()?.PurgeRollbackData();
		Engine.GetService<RoomManager>().updateCurrentRoomCondition();



		Engine.GetService<ControlHandlerService>().Adventure();
		Engine.GetService<IScriptPlayer>().Stop();

		// The hide, skip-off and UI commands are started without awaiting, so this command returns
		// before they finish.
		new HideAllActors() { Remove = new() { Value = true } }.ExecuteAsync().Forget();

		GameObject.Find("EnvironmentCamera").GetComponent<Camera>().enabled = true;
		Engine.GetService<ICameraManager>().Camera.enabled = false;
		new Skip() { Enable = new() { Value = false } }.ExecuteAsync().Forget();


		// SmartphoneUI is always shown, and Interface, if given, is added to it.
		List<string> uiSet = new List<string> { "SmartphoneUI" };

		if (Assigned(Interface)) uiSet.Add(Interface);
		new ShowUI() { UINames = uiSet }.ExecuteAsync().Forget();

	}


}
