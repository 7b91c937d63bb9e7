/*
 * Lets Naninovel script expressions call checkFlag, which returns the StoryFlagging service's
 * answer for the given flag name.
 */
using UnityEngine;
using Naninovel;
using Cinemachine;


[ExpressionFunctions]
public class CustomNaninovelFunctions
{

    public StringParameter flag;

    public static bool checkFlag(string flag)
    {
        Debug.Log("Naninovel command: cinema");

        return Engine.GetService<StoryFlagging>().checkFlag(flag);


    }
}
