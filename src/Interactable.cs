using UnityEngine;
using Naninovel;

/// <summary>
/// A point the player can interact with: interacting inspects its Naninovel script from its label.
/// </summary>
public class Interactable : MonoBehaviour
{
    [SerializeField] public string scriptName;
    [SerializeField] public string label;

    public void Interact(GameObject player)
    {
        new SwitchToInspectionMode { ScriptName = scriptName, Label = label }.ExecuteAsync().Forget();
    }
}
