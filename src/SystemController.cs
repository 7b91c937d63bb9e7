/*
 * Public methods for UI event hooks: loading a scene by name, storing a start position in
 * RoomManager's static fields, and running Naninovel commands that enter adventure mode or show or
 * hide one named UI.
 */
using System.Collections.Generic;
using Naninovel;
using Naninovel.Commands;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SystemController : MonoBehaviour
{
    public static float initialX;
    public static float initialY;

    public void SceneTransition(string Scene)
    {
        Debug.Log("Clicked!");
        SceneManager.LoadScene(Scene);
    }

    public void SetInitialXPosition(float targetX)
    {
        RoomManager.startingX = targetX;
    }

    public void SetInitialYPosition(float targetY)
    {
        RoomManager.startingY = targetY;
    }

    public void NaninovelAdventureMode(bool reset)
    {
        // Forget drops the task without awaiting it, so the caller returns before the command
        // finishes.
        new SwitchToAdventureMode() { ResetState = reset }.ExecuteAsync().Forget();
    }

    public void NaninovelShowUI(string Interface)
    {
        new ShowUI() { UINames = new List<string> { Interface } }.ExecuteAsync().Forget();
    }

    public void NaninovelHideUI(string Interface)
    {
        new HideUI() { UINames = new List<string> { Interface } }.ExecuteAsync().Forget();
    }
}
