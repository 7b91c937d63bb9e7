/*
 * Script command controls switches the ControlHandlerService to adventure or novel input.
 */
using UnityEngine;
using Naninovel;

[CommandAlias("controls")]
public class SetControlScheme : Command
{
	public StringParameter Scheme;

	public const string ADV = "adventure";
	public const string NOV = "novel";

	public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
	{

		Debug.Log("NaniNovel Command: Command; '" + Scheme + "'");

		// Lower-casing makes the match case-insensitive, so Novel works; any other value only logs
		// an error.
		switch (Scheme.Value.ToLower())
		{
			case ADV:
				Engine.GetService<ControlHandlerService>().Adventure();
				break;
			case NOV:
				Engine.GetService<ControlHandlerService>().Novel();
				break;
			default:
				Debug.LogError("NaniNovel could not set control scheme: " + Scheme);
				break;
		}

	}


}
