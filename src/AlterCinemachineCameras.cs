/*
 * Script command cinema switches named cameras on and off through the RoomBrain found on the
 * Room-tagged object.
 */
using UnityEngine;
using Naninovel;
using Cinemachine;

[CommandAlias("cinema")]
public class AlterCinemachineCameras : Command
{
    public StringListParameter activate;
    public StringListParameter deactivate;


    public override async UniTask ExecuteAsync(AsyncToken asyncToken = default)
    {
        
        Debug.Log("Naninovel command: cinema");

        RoomBrain myBrain = GameObject.FindWithTag("Room").GetComponent<RoomBrain>();

        // Either list may be left out.
        if (Assigned(activate)) foreach (string camName in activate.Value) {


            myBrain.activateCamera(camName);


        }

        // Deactivations run after all activations, so a name given in both lists gets
        // deactivateCamera last.
        if (Assigned(deactivate)) foreach (string camName in deactivate.Value)
        {


            myBrain.deactivateCamera(camName);


        }



    }
}
