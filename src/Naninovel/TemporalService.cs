/*
 * Holds a week, day and period counter that outside code can read but not set. Reset puts all
 * three back to zero, and save and load copy them to and from the game state map. No other shown
 * code changes them.
 */
using UnityEngine;
using Naninovel.Commands;

namespace Naninovel
{
    [Goto.DontReset]
    [InitializeAtRuntime]
    public class TemporalService : IEngineService, IStatefulService<GameStateMap>
    {
        class GameState
        {
            /// <summary>
            /// Mirrors the three counters one to one for saving.
            /// </summary>
            public int WEEK;
            public int DAY;
            public int PERIOD;
        }
        private int week;
        private int day;
        private int period;

        public int Week { get { return week; } }
        public int Day { get { return day; } }
        public int Period { get { return period; } }

        public UniTask InitializeServiceAsync()
        {
            return UniTask.CompletedTask;
        }

        public void ResetService()
        {
            week = 0;
            day = 0;
            period = 0;
        }

        public void DestroyService()
        {
        }

        public void SaveServiceState(GameStateMap stateMap)
        {
            var state = new GameState() { WEEK = week, DAY = day, PERIOD = period};
            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync(GameStateMap stateMap)
        {
            var state = stateMap.GetState<GameState>();
            // Without saved state, the counters keep their current values.
            if (state is null) return UniTask.CompletedTask;
            week = state.WEEK;
            day = state.DAY;
            period = state.PERIOD;

            return UniTask.CompletedTask;
        }
    }
}
