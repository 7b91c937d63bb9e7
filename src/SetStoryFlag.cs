/*
 * Script command setflag stores the given boolean state under the flag name in the StoryFlagging
 * service.
 */
using UnityEngine;
using Naninovel;
using Cinemachine;

[CommandAlias("setflag")]
public class SetStoryFlag : Command
{

    public StringParameter flag;
    public BooleanParameter flagState;

    public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
    {
        Debug.Log("Naninovel command: cinema");

        Engine.GetService<StoryFlagging>().setFlag(flag, flagState);


    }
}
