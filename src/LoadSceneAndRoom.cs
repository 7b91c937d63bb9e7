/*
 * Script command loadRoom hands its scene and room names to RoomManager.transitionScene.
 */
using UnityEngine;
using Naninovel;
using Cinemachine;

[CommandAlias("loadRoom")]
public class LoadSceneAndRoom : Command
{

    public StringParameter scene;
    public StringParameter room;

    public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
    {
        Debug.Log("Naninovel command: cinema");

        Engine.GetService<RoomManager>().transitionScene(scene, room);


    }
}
