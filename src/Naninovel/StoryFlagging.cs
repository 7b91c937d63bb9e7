/*
 * Keeps story flags as a set of names, where a name being present means the flag is on. The set is
 * static, so every instance shares it. It is saved as a list and replaced wholesale on load.
 */
using System.Collections.Generic;

namespace Naninovel
{
	[InitializeAtRuntime]
    [Commands.Goto.DontReset]
    public class StoryFlagging : IEngineService, IStatefulService<GameStateMap>
    {
        private static HashSet<string> storyFlags;

        
        public UniTask InitializeServiceAsync()
        {
            storyFlags = new HashSet<string>();
            
            return UniTask.CompletedTask;
        }

        public void ResetService()
        {
            storyFlags.Clear();
        }

        public void DestroyService()
        {
            storyFlags = null;
        }

        public void SaveServiceState(GameStateMap stateMap)
        {
            var state = new GameState();
            state.storyFlagsList = new List<string>();

            foreach(var item in storyFlags)
            {
                state.storyFlagsList.Add(item);
            }

            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync (GameStateMap stateMap)
        {
            var state = stateMap.GetState<GameState>();
            if (state is null) return UniTask.CompletedTask;

            // Clearing first means flags set since the save are dropped rather than merged with
            // the loaded ones.
            ResetService();

            foreach (var item in state.storyFlagsList)
            {
                storyFlags.Add(item);
            }

            return UniTask.CompletedTask;
        }

        public bool checkFlag(string flag)
        {
            return storyFlags.Contains(flag);
        }

        public void setFlag(string flag, bool state)
        {
            // Adding a flag that is already present, or removing one that is absent, changes
            // nothing.
            if(state) storyFlags.Add(flag);
            else storyFlags.Remove(flag);
        }

        class GameState
        {
            public List<string> storyFlagsList;
        }
    }
}
