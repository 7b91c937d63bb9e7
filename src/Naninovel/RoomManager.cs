/*
 * Tracks the current scene, room and room display name in static fields, so every instance shares
 * them. transitionScene records the target scene and room, then loads the scene behind a loading
 * screen, while transitionRoom only records the room. Only the scene and room names are saved and
 * restored; the display name and starting coordinates are not.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using Naninovel.Commands;

namespace Naninovel
{
	[InitializeAtRuntime]
    [Goto.DontReset]
    
    public class RoomManager : IEngineService, IStatefulService<GameStateMap>
    {
        private static string currentScene;
        private static string currentRoom;
        private static string currentRoomDisplayName;

		public static float startingX;
        public static float startingY;

        UIManager uIManager;

		/// <summary>
		/// Assignments through this property and CurrentRoom have no effect, so the values change
		/// only through transitionScene, transitionRoom, reset or load.
		/// </summary>
		public string CurrentScene  {
             get
             {   
                return currentScene; 
              }
             set {}        
         }
         public string CurrentRoom
         {
              get
             {   
                return currentRoom; 
              }
             set {}   
         }
         public string CurrentRoomDisplayName
         {
              get
             {   
                return currentRoomDisplayName; 
              }
             set
             {   
                currentRoomDisplayName = value;
                // Listeners, if any, hear of the new name.
                RoomDisplayNameChanged?.Invoke();
              }   
         }

         public delegate void RoomDisplayNameChangedDelegate();
         public event RoomDisplayNameChangedDelegate RoomDisplayNameChanged;

        public UniTask InitializeServiceAsync()
        {
            uIManager = Engine.GetService<UIManager>();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Clears the scene, room and starting position but keeps the room display name.
        /// </summary>
        public void ResetService()
        {
            currentScene = null;
            currentRoom = null;
            startingX = 0;
            startingY = 0;

        }

        public void DestroyService()
		{   
            ResetService();
		}

        public void SaveServiceState(GameStateMap stateMap)
        {
            var state = new GameState();
            state.CurrentScene = currentScene;
            state.CurrentRoom = currentRoom;
            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync(GameStateMap stateMap)
        {
            var state = stateMap.GetState<GameState>();
            if (state is null) return UniTask.CompletedTask;

            currentScene = state.CurrentScene;
            currentRoom = state.CurrentRoom;

            return UniTask.CompletedTask;
        }

        public async UniTask transitionScene(string scene, string room)
        {
            // The names are set before loading starts, so code running in the new scene already
            // sees them.
            currentScene = scene;
            currentRoom = room;
            
            // The loading screen stays up until the scene load completes, and the using block then
            // disposes it.
            using (await LoadingScreen.ShowAsync())
                await SceneManager.LoadSceneAsync(scene);
        }

        public void transitionRoom(string room)
        {
            currentRoom = room;
        }
        public void updateCurrentRoomCondition()
        {
            // Only active objects tagged Room are found, and each one must carry a RoomBrain,
            // whose RunConditions is called in turn.
            foreach (GameObject room in GameObject.FindGameObjectsWithTag("Room"))
            {
                room.GetComponent<RoomBrain>().RunConditions();
            }
           
        }

        class GameState
        {
            public string CurrentScene;
            public string CurrentRoom;
        }
	}
}
