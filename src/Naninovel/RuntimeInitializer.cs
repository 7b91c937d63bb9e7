/*
 * Three Naninovel engine services are kept alive for the session. One switches Unity input action
 * maps between novel, adventure and UI modes. One records which child option each named decoration
 * in each room shows. One loads character names from a text file into custom variables after the
 * engine starts. Each implements the engine's save hooks: SaveServiceState stores a small private
 * GameState snapshot in the state map, and LoadServiceStateAsync rebuilds the live fields from
 * that snapshot and reapplies them.
 */
using UnityEngine;
using Naninovel;
using UnityEngine.InputSystem;
using System.IO;
using System;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

namespace Naninovel
{
    /// <summary>
    /// Tracks the control mode as plain strings: playState is the mode to return to, and inputState
    /// is the mode whose maps were applied last.
    /// </summary>
    [Naninovel.Commands.Goto.DontReset]
    [InitializeAtRuntime]
    public class ControlHandlerService : IEngineService, IStatefulService<GameStateMap>
    {

        /// <summary>
        /// The snapshot is stored in the state map under its type, so LoadServiceStateAsync finds
        /// it again with GetState&lt;GameState&gt;().
        /// </summary>
        private class GameState // alone, this does nothing
        {
            public string PlayState;
            public string InputState;
        }
        /// <summary>
        /// Both fields start as "UI". restoreControls treats "UI" as no mode, so the action maps
        /// keep their configured state until Novel or Adventure runs.
        /// </summary>
        public string playState = "UI";
        public string inputState = "UI";

        public UniTask InitializeServiceAsync()
        {
            // The handler runs only after engine initialization has finished, so the input manager
            // that Novel and Adventure look up is registered by then. DestroyService unsubscribes
            // it.
            Engine.OnInitializationFinished += restoreControls;
            return UniTask.CompletedTask;
        }

        public void ResetService()
        {
            // These values are overwritten at once, because Novel sets both fields to "Novel". A
            // reset therefore always ends in novel mode with its maps enabled.
            playState = "UI";
            inputState = "UI";
            Novel();
            return;
        }

        public void DestroyService()
        {
            Engine.OnInitializationFinished -= restoreControls;
        }

        public void SaveServiceState(GameStateMap stateMap)   // Called automatically while game saves: sets and stores objects in state
        {
            var state = new GameState()
            {
                PlayState = playState,
                InputState = inputState,
            };

            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync(GameStateMap stateMap) // called automatically while game loads: gets objects stored in the state that is loaded.
        {
            var state = stateMap.GetState<GameState>();

            // When the save has no entry for this service, both fields keep their current values
            // and the maps are not reapplied.
            if (state is null) return UniTask.CompletedTask;
            playState = state.PlayState;
            inputState = state.InputState;

            // Reapplies the action maps for the loaded playState. A stored "UI" or any unknown
            // value leaves the maps unchanged.
            restoreControls();

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Switches to menu input: it enables the UI map and disables the other two. playState is
        /// left untouched, so restoreControls can later return to the mode that was active before.
        /// </summary>
        public void UI()
        {
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("UI").Enable();
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("Naninovel").Disable();
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("adventurePlayer").Disable();

            inputState = "UI";
        }
        /// <summary>
        /// Turns on input processing and swaps the novel map for the player map. The UI map keeps
        /// whatever state it already had.
        /// </summary>
        public void Adventure()
        {
            Engine.GetService<IInputManager>().ProcessInput = true;
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("Naninovel").Disable();
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("adventurePlayer").Enable();
            inputState = "Adventure";
            playState = "Adventure";
        }
        /// <summary>
        /// Enables the UI and novel maps together and disables the player map, which reverses
        /// Adventure.
        /// </summary>
        public void Novel()
        {
            Engine.GetService<IInputManager>().ProcessInput = true;
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("UI").Enable();
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("Naninovel").Enable();
            Engine.GetService<IInputManager>().Configuration.InputActions.FindActionMap("adventurePlayer").Disable();
            inputState = "Novel";
            playState = "Novel";
        }

        public void restoreControls()
        {
            // Only "Novel" and "Adventure" trigger a change. Both branches also rewrite inputState
            // to match playState.
            switch (playState)
            {
                case "Novel":
                    Novel();
                    break;
                case "Adventure":
                    Adventure();
                    break;
                default:
                    break;
            };
        }

    }

    /// <summary>
    /// Records the chosen option for each decoration in each room. Static dictionaries hold the
    /// selections and the scene components, and they survive across scenes in memory and in saves.
    /// </summary>
    [InitializeAtRuntime]
    [Naninovel.Commands.Goto.DontReset]
    public class Decorator : IEngineService, IStatefulService<GameStateMap>
    {
        [Serializable]             // GameState is used for StateMap, which remembers things and allows use to go to different scenes without forgetting loaded decorations.
        private class listWrapper  // two lists keys and values, used to store which decorations in each room should be loaded and which ones aren't yet. This is just to wrap around value list of the master.
        {
            public List<string> DecorationDictKeys = new List<string>();
            public List<int> DecorationDictValues = new List<int>();
        }
        [Serializable]
        private class GameState  // this saves the game state to be remembered in a scene loaded or when saving or loading.
        {

            public List<String> RoomDictKeys = new List<String>(); // gonna store the keys list of the dict for easeier unpacking on LoadSericeStateAsync()
            public List<listWrapper> RoomDictValues = new List<listWrapper>();  // store values

        }

        /// <summary>
        /// Maps room name to decoration name to the index of the child object chosen. cycleOption
        /// stores -1 once it runs past the last active child.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> decorationMaster;
        /// <summary>
        /// Maps decoration name to its scene component so the selection can be redrawn. It is never
        /// saved.
        /// </summary>
        public static Dictionary<string, global::Decoration> decorationQueue;

        public UniTask InitializeServiceAsync()
        {
            // Both dictionaries are static but recreated here, so every reader sees the same
            // fresh, empty instances once the service starts.
            decorationMaster = new Dictionary<string, Dictionary<string, int>>();
            decorationQueue = new Dictionary<string, global::Decoration>();  // the decoration panel wont be there unless the player's room is changed.
            return UniTask.CompletedTask;
        }

        public void ResetService()
        {
            decorationMaster.Clear();
            decorationQueue.Clear();
        }

        public void DestroyService()
        {
            decorationMaster.Clear();
            decorationQueue.Clear();
        }

        public void SaveServiceState(GameStateMap stateMap)   // Called automatically while game saves: sets and stores objects in state
        {
            var state = new GameState();

            // Flattens the nested dictionary into parallel lists: RoomDictKeys[i] is the room
            // whose decorations are in RoomDictValues[i], and each wrapper lines up its key and
            // value lists the same way. Example: {"Hall": {"Lamp": 2}} becomes RoomDictKeys
            // ["Hall"] plus one wrapper with keys ["Lamp"] and values [2].
            foreach (var pair in decorationMaster)
            {
                state.RoomDictKeys.Add(pair.Key);       // first append key,
                state.RoomDictValues.Add(new listWrapper()); // then append values of its value dict
                foreach (var secondPair in pair.Value)
                {
                    state.RoomDictValues[state.RoomDictValues.Count - 1].DecorationDictKeys.Add(secondPair.Key);
                    state.RoomDictValues[state.RoomDictValues.Count - 1].DecorationDictValues.Add(secondPair.Value);
                }
            }

            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync(GameStateMap stateMap) // called automatically while game loads: gets objects stored in the state that is loaded.
        {
            Debug.Log("Decorator: Loading");
            // Cleared before the null check, so loading a save without decorator state leaves no
            // room with a recorded selection.
            decorationMaster.Clear();

            var state = stateMap.GetState<GameState>();
            if (state is null) return UniTask.CompletedTask;

            // unpack saved state: (reverse of SaveServiceState)
            for (int i = 0; i < state.RoomDictKeys.Count; i++)
            {
                // Rebuilds each room by pairing list entries that share an index, the reverse of
                // SaveServiceState.
                decorationMaster[state.RoomDictKeys[i]] = new Dictionary<string, int>();
                for (int sec = 0; sec < state.RoomDictValues[i].DecorationDictKeys.Count; sec++)
                {
                    decorationMaster[state.RoomDictKeys[i]].Add(state.RoomDictValues[i].DecorationDictKeys[sec], state.RoomDictValues[i].DecorationDictValues[sec]);
                }
            }

            // decorationQueue is neither saved nor cleared on load, so decorations already
            // registered redraw themselves from the restored selections.
            foreach (var pair in decorationQueue)
            {
                pair.Value.refreshDisplayedOption();
            }

            return UniTask.CompletedTask;
        }

        public bool checkDecorationExistence(string roomName, string decoName) //  check if an assigned value for decorationMaster exists for aa decoration prefab
        {
            if (decorationMaster.ContainsKey(roomName) && decorationMaster[roomName].ContainsKey(decoName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the room's dictionary on first use. Dictionary.Add then throws if decoName is
        /// already recorded for that room, so checkDecorationExistence must be false first.
        /// </summary>
        public void addNewDecoration(string roomName, string decoName, int selectedIndex) // if the value for decorationMaster doesen't exist create a new one.
        {
            if (!decorationMaster.ContainsKey(roomName))
            {
                decorationMaster.Add(roomName, new Dictionary<string, int>());
            }
            decorationMaster[roomName].Add(decoName, selectedIndex);

        }

        /// <summary>
        /// Moves to the next active child after the current selection, or to -1 when none follows.
        /// Because a search from -1 starts at child 0, repeated calls cycle through the active
        /// children with one empty step between rounds. Example: children active as [on, off, off,
        /// on] with selection 1 give 3, then -1, then 0. Decoration must be in both dictionaries,
        /// or the lookups throw KeyNotFoundException.
        /// </summary>
        public void cycleOption(string Decoration, string roomName)
        {
            GameObject DecorationObj = decorationQueue[Decoration].gameObject;
            int childCount = DecorationObj.transform.childCount;
            int SelectedIndex = decorationMaster[roomName][Decoration];

            // Set to -1 first so that value remains if the loop finds no later active child.
            decorationMaster[roomName][Decoration] = -1;

            for (int i = SelectedIndex + 1; i < childCount; i++)
            {
                if (DecorationObj.transform.GetChild(i).gameObject.activeSelf)
                {
                    decorationMaster[roomName][Decoration] = i;
                    break;
                }
            }

            decorationQueue[Decoration].refreshDisplayedOption();
        }
    }

    /// <summary>
    /// Has no state of its own to save. Its one job is a file read, registered as a
    /// post-initialization task.
    /// </summary>
    [InitializeAtRuntime]
    public class NamingService : IEngineService, IStatefulService<GameStateMap>
    {

        private class GameState // alone, this does nothing
        {
        }
        public string playState = "UI";
        public string inputState = "UI";

        public UniTask InitializeServiceAsync()
        {
            Engine.AddPostInitializationTask(generateNamesFromFile);
            return UniTask.CompletedTask;
        }

        public void ResetService()
        {
            return;
        }

        public void DestroyService()
        {
        }

        public void SaveServiceState(GameStateMap stateMap)   // Called automatically while game saves: sets and stores objects in state
        {
            var state = new GameState();

            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync(GameStateMap stateMap) // called automatically while game loads: gets objects stored in the state that is loaded.
        {
            return UniTask.CompletedTask;
        }
        /// <summary>
        /// Parses "[Category]" header lines and "key words: name words" entries, where the key and
        /// the names must contain the same number of spaces. Each name of a CHARACTERS entry is
        /// then written to its own variable. If the file is missing, nothing happens.
        /// </summary>
        UniTask generateNamesFromFile()
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, "BeyondFriendshipNames.txt");

            if (!File.Exists(filePath))
            {
                return UniTask.CompletedTask;
            }

            Dictionary<string, List<string>> words = new Dictionary<string, List<string> > ();
            string[] lines = File.ReadAllLines(filePath);
            string category = string.Empty;

            foreach (string line in lines)
            {
                if (line.Length == 0)
                    continue;

                if (line[0] == '[')
                {
                    // Brackets are stripped anywhere on the line and the rest is upper-cased, so
                    // "[Characters]" becomes "CHARACTERS".
                    category = line.Replace("[", string.Empty).Replace("]", string.Empty).ToUpper();
                    continue;
                }

                // The entry is still parsed after this error. Its key then starts with "_", so it
                // never matches the CHARACTERS prefix below.
                if (category.Length == 0)
                    Debug.LogError("Name generation failed, category not set: " + line);

                string data = line.Trim(' ');
                int split = data.IndexOf(':');
                // A value below 1 covers both a missing colon (-1) and an empty key with the colon
                // first (0).
                if (split < 1)
                {
                    Debug.LogError("Custom name entry error; Are you stupid or something?: " + line);
                    continue;
                }

                string key = category + "_" +data.Substring(0,split).Trim(' ');
                string names = data.Substring(split + 1).Trim(' ');

                // Counts spaces, not words. "CHARACTERS_Hero Mom" has one space, so the names part
                // must also have exactly one, which gives two names. Spaces in the category header
                // count too.
                int wordCount = key.Length - key.Replace(" ", "").Length;
                if (wordCount != (names.Length - names.Replace(" ", "").Length))
                {
                    Debug.LogError("Custom name entry error; Wrong number of words: " + line);
                    continue;
                }

                words[key] = new List<string>();
                // Takes one space-separated name per pass. On the last word wordEnd is -1, and
                // Substring(0) keeps that word.
                for (int i = 0; i <= wordCount; i++)
                {
                    int wordEnd = names.IndexOf(' ');
                    
                    string word;
                    if (wordEnd < 0)
                        word = names;
                    else
                        word = names.Substring(0, wordEnd);

                    words[key].Add(word);

                    names = names.Substring(wordEnd + 1).Trim(' ');
                }
            }

            var customVariableManager = Engine.GetService<ICustomVariableManager>() ;
            foreach (string key in words.Keys)
            {
                if (key.StartsWith("CHARACTERS"))
                {
                    for (int i = 0; i < words[key].Count; i++)
                    {
                        // Example: key "CHARACTERS_Hero Mom" with names "Alex Maria" sets
                        // G_NAME_CHARACTERS_HEROMOM_1 to "Alex" and G_NAME_CHARACTERS_HEROMOM_2 to
                        // "Maria". Numbering starts at 1, and spaces are removed from the key.
                        string id = "G_NAME_" + key.ToUpper().Replace(" ", string.Empty) + "_" + (i + 1).ToString();
                        Debug.Log(id + " = " + words[key][i]);
                        customVariableManager.SetVariableValue(id, words[key][i]);
                    }
                }
            }

            return UniTask.CompletedTask;
        }

    }
}
