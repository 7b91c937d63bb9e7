/*
 * Keeps a quest log built from managed text records in the questLog category, where each quest
 * holds stages keyed by stage ID. After the engine finishes initializing, ResetQuestLog parses
 * those records into quest and stage entries. Later calls to addNewQuest and addNewQuestStage can
 * add entries or replace existing ones. Saving writes only the active and completed flags of each
 * quest and stage. Loading writes those flags back onto entries that must already exist under the
 * same keys, so quest texts come from managed text or the add methods, never from the save.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Naninovel.ManagedText;
using Naninovel.Commands;

namespace Naninovel
{
	[InitializeAtRuntime]
    [Goto.DontReset]
    public class QuestlogManagerService : IEngineService, IStatefulService<GameStateMap>
    {
        /// <summary>
        /// Serves both as the live quest entry and, with only its flags filled in, as the saved
        /// copy inside GameState.
        /// </summary>
        class Quest
        {
            public Dictionary<string, QuestStage> questStages = new Dictionary<string, QuestStage>();
            public string category;
            public string displayName;
            public string defaultDescription;
            public bool active;
            public bool completed;

            public class QuestStage
            {
                public string newQuestDescription;
                public string stageDescription;
                public bool active;
                public bool completed;
            }
        }

        class GameState
        {
            public Dictionary<string, Quest> Quests = new Dictionary<string, Quest>();
        }

        /// <summary>
        /// Quests read from text are keyed by their full managed text record key; quests from
        /// addNewQuest are keyed by the ID passed in.
        /// </summary>
        private Dictionary<string, Quest> quests;
        private ITextManager textManager;
        private const string separatorLiteral = "|";
        private const string managedTextCategory = "questLog";


        /// <summary>
        /// Rebuilds the log from scratch, dropping quests added at runtime along with every active
        /// and completed flag.
        /// </summary>
        private UniTask ResetQuestLog()
        {
            quests = new Dictionary<string, Quest>();

            foreach (var record in textManager.GetAllRecords(managedTextCategory))
            {
                var key = record.Key;
                var value = record.Value;
                // The first five characters of the key pick the record type, and keys that start
                // with anything else are skipped.
                switch (key.Substring(0, 5))
                {
                    case "QUEST":
                        // For a value like "Display Name=Old Well, Description=Find the bucket",
                        // displayName becomes "Old Well" and defaultDescription becomes "Find the
                        // bucket". A key like "QUEST_MAIN_01" gives the category "MAIN".
                        quests[key] = new Quest()
                        {
                            defaultDescription = value.GetAfter("Description=", System.StringComparison.Ordinal).Trim(),
                            displayName = value.GetBetween("Display Name=", ", ", System.StringComparison.Ordinal).Trim(),
                            category = key.GetBetween("QUEST_", "_", System.StringComparison.Ordinal).Trim()
                        };
                        break;
                    case "STAGE":
                        // Everything after the sixth character becomes the stage ID, so the key
                        // "STAGE_3" yields "3".
                        var stageNumber = key.Substring(6);
                        // The text before the separator names the owning quest, which must already
                        // be in the dictionary when this record is reached.
                        var questID = value.GetBefore(separatorLiteral, System.StringComparison.Ordinal).Trim();

                        // If the New Quest Description lookup gives null, newQuestDescription
                        // falls back to an empty string.
                        quests[questID].questStages[stageNumber] = new Quest.QuestStage()
                        {
                            stageDescription = value.GetAfter("Stage Description:", System.StringComparison.Ordinal).Trim(),
                            newQuestDescription = (value.GetBetween("New Quest Description:", ", ", System.StringComparison.Ordinal) ?? string.Empty).Trim()
                        };
                        break;
                }
            }

            return UniTask.CompletedTask;
        }

        public UniTask InitializeServiceAsync()
        {
            textManager = Engine.GetService<ITextManager>();

            // ResetQuestLog runs as a post-initialization task rather than here, so it reads the
            // records only after the engine finishes initializing.
            Engine.AddPostInitializationTask(ResetQuestLog);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Leaves the log empty, and quests come back only through ResetQuestLog or the add
        /// methods.
        /// </summary>
        public void ResetService()
        {
            quests = new Dictionary<string, Quest>();
        }

        public void DestroyService()
        {
            quests = null;
        }

        public void SaveServiceState(GameStateMap stateMap)
        {
            var state = new GameState();

            // Only flags are copied, so names, categories and descriptions are left out of the
            // saved state.
            foreach (var (questKey, quest) in quests)
            {
                state.Quests[questKey] = new Quest()
                {
                    active = quest.active,
                    completed = quest.completed,
                };

                foreach(var (stageKey, stage) in quest.questStages)
                {
                    state.Quests[questKey].questStages[stageKey] = new Quest.QuestStage()
                    {
                        active = stage.active,
                        completed = stage.completed
                    };
                }
            }

            stateMap.SetState(state);
        }

        public UniTask LoadServiceStateAsync(GameStateMap stateMap)
        {
            var state = stateMap.GetState<GameState>();
            // With no saved state, the current flags stay as they are.
            if (state is null) return UniTask.CompletedTask;

            // Each saved quest and stage key must exist in the current log, because entries are
            // updated in place and never created here.
            foreach (var (questKey, quest) in state.Quests)
            {
                quests[questKey].active = quest.active;
                quests[questKey].completed = quest.completed;

                foreach (var (stageKey, stage) in quest.questStages)
                {
                    quests[questKey].questStages[stageKey].active = stage.active;
                    quests[questKey].questStages[stageKey].completed = stage.completed;
                }

            }

            return UniTask.CompletedTask;
        }

        public void addNewQuest(string questID, string displayName, string category, string defaultDescription)
        {
            // Replaces any quest already stored under questID, discarding its stages and flags.
            quests[questID] = new Quest();
            quests[questID].displayName = displayName;
            quests[questID].category = category;
            quests[questID].defaultDescription = defaultDescription;
        }

        public void addNewQuestStage(string questID, string stageID, string newQuestDescription, string stageDescription)
        {
            // The quest must already exist, and an existing stage with the same ID is replaced
            // with its flags reset.
            quests[questID].questStages[stageID] = new Quest.QuestStage();
            quests[questID].questStages[stageID].newQuestDescription = newQuestDescription;
            quests[questID].questStages[stageID].stageDescription = stageDescription;
        }
    }
}
