/*
 * Drives the engine services through start, save and load using the GameTest helpers. The tests
 * check that story flags, time, quest progress and play-mode controls come back from the save
 * slot, and that the quest and name text files are parsed as expected. Several tests edit the
 * saved Slot.json as text between Save and Load, so a value can only come back if Load reads it
 * from the slot. Quest reads private quest data through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Naninovel;
using Xunit;

public class ServiceTests : GameTest
{
    [Fact]
    public void StoryFlagsComeBackExactlyAsSaved()
    {
        StartEngine();
        var flags = Engine.GetService<StoryFlagging>();
        flags.setFlag("metAzure", true);
        flags.setFlag("sawLetter", true);
        Save();
        // Changes made after Save must be undone by Load: metAzure returns to true, and
        // openedDoor, which was never saved, reads false.
        flags.setFlag("metAzure", false);
        flags.setFlag("openedDoor", true);

        Load();
        Assert.True(flags.checkFlag("metAzure"));
        Assert.True(flags.checkFlag("sawLetter"));
        Assert.False(flags.checkFlag("openedDoor"));
    }

    [Fact]
    public void TimeStartsAtZeroAndComesBackFromASave()
    {
        StartEngine();
        var time = Engine.GetService<TemporalService>();
        Assert.Equal((0, 0, 0), (time.Week, time.Day, time.Period));
        Save();
        var slot = Path.Combine(data, "Saves", "Slot.json");
        // Rewrites WEEK and PERIOD in the slot text and leaves DAY at 0, so the expected (2, 0, 3)
        // can only come from the file.
        File.WriteAllText(slot, File.ReadAllText(slot).Replace("\"WEEK\": 0", "\"WEEK\": 2").Replace("\"PERIOD\": 0", "\"PERIOD\": 3"));

        Load();
        Assert.Equal((2, 0, 3), (time.Week, time.Day, time.Period));
    }

    /// <summary>
    /// Reads a public field from the entry for id in the private quests dictionary, or, when a
    /// stage is given, from that stage in the entry's questStages dictionary.
    /// </summary>
    static object Quest(string id, string field, string stage = null)
    {
        var quests = (IDictionary)typeof(QuestlogManagerService).GetField("quests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Engine.GetService<QuestlogManagerService>());
        object entry = quests[id];
        if (stage != null) entry = ((IDictionary)entry.GetType().GetField("questStages").GetValue(entry))[stage];
        return entry.GetType().GetField(field).GetValue(entry);
    }

    [Fact]
    public void QuestLogIsBuiltFromManagedTextAndKeepsProgressThroughASave()
    {
        // A QUEST line gives the display name and description, and the test expects the category
        // main from the id QUEST_main_1; a STAGE line names its quest after the colon and before
        // the bar.
        Write("Text/questLog.txt", "QUEST_main_1: Display Name=Find the cat, Description=It ran off.\n" +
                                   "STAGE_1: QUEST_main_1| New Quest Description:Look outside, Stage Description:Check the yard.\n");
        StartEngine();
        Assert.Equal("Find the cat", Quest("QUEST_main_1", "displayName"));
        Assert.Equal("It ran off.", Quest("QUEST_main_1", "defaultDescription"));
        Assert.Equal("main", Quest("QUEST_main_1", "category"));
        Assert.Equal("Check the yard.", Quest("QUEST_main_1", "stageDescription", "1"));
        Assert.Equal("Look outside", Quest("QUEST_main_1", "newQuestDescription", "1"));

        var log = Engine.GetService<QuestlogManagerService>();
        log.addNewQuest("QUEST_side_2", "Water plants", "side", "They are dry.");
        log.addNewQuestStage("QUEST_side_2", "2", "Fill the can", "Go to the tap.");
        Assert.Equal("Go to the tap.", Quest("QUEST_side_2", "stageDescription", "2"));

        Save();
        var slot = Path.Combine(data, "Saves", "Slot.json");
        // Every "active": false in the slot becomes true, for quests and stages alike, so the
        // asserts show that Load takes the active flags from the save.
        File.WriteAllText(slot, File.ReadAllText(slot).Replace("\"active\": false", "\"active\": true"));
        Load();
        Assert.Equal(true, Quest("QUEST_main_1", "active"));
        Assert.Equal(true, Quest("QUEST_side_2", "active", "2"));
    }

    [Fact]
    public void QuestStagesMustFollowTheirQuest()
    {
        // The stage line comes before its quest, and initialisation fails with
        // KeyNotFoundException.
        Write("Text/questLog.txt", "STAGE_1: QUEST_main_1| Stage Description:Check the yard.\n" +
                                   "QUEST_main_1: Display Name=Find the cat, Description=It ran off.\n");
        Assert.Throws<KeyNotFoundException>(() => Run(Engine.InitializeAsync()));
    }

    [Fact]
    public void SavedPlayModeControlsComeBackAfterLoadingAndInitialization()
    {
        var controls = Controls();
        // Runs after initialisation to assign the input asset and Adventure mode, so the adventure
        // map is enabled once InitializeAsync completes.
        Engine.AddPostInitializationTask(async () =>
        {
            Engine.GetService<IInputManager>().Configuration.InputActions = controls;
            Engine.GetService<ControlHandlerService>().playState = "Adventure";
        });
        Run(Engine.InitializeAsync());
        var handler = Engine.GetService<ControlHandlerService>();
        Assert.True(controls.FindAction("adventurePlayer/Move").enabled);

        Save();
        // Novel disables the adventure map; Load then restores the saved Adventure mode and, with
        // it, the adventure map while the Naninovel map stays off.
        handler.Novel();
        Assert.False(controls.FindAction("adventurePlayer/Move").enabled);
        Load();
        Assert.True(controls.FindAction("adventurePlayer/Move").enabled);
        Assert.False(controls.FindAction("Naninovel/Pause").enabled);
    }

    [Fact]
    public void MenuControlsKeepThePlayModeToRestore()
    {
        var controls = StartEngine();
        var handler = Engine.GetService<ControlHandlerService>();
        handler.Novel();
        // UI enables the UI map and disables the others but keeps Novel as the mode to return to,
        // which restoreControls re-enables.
        handler.UI();
        Assert.True(controls.FindAction("UI/Submit").enabled);
        Assert.False(controls.FindAction("Naninovel/Pause").enabled);
        Assert.False(controls.FindAction("adventurePlayer/Move").enabled);

        handler.restoreControls();
        Assert.True(controls.FindAction("Naninovel/Pause").enabled);
    }

    /// <summary>
    /// Finds the names file path by scanning the IL bytes of generateNamesFromFile for a string
    /// load, opcode 0x72 followed by a four-byte token whose top byte is 0x70. It returns the first
    /// resolved string ending in ".txt", or null.
    /// </summary>
    static string NamesFile()
    {
        var method = typeof(NamingService).GetMethod("generateNamesFromFile", BindingFlags.NonPublic | BindingFlags.Instance);
        var il = method.GetMethodBody().GetILAsByteArray();
        for (var i = 0; i + 4 < il.Length; i++)
            if (il[i] == 0x72 && il[i + 4] == 0x70 && method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)) is var s && s.EndsWith(".txt")) return s;
        return null;
    }

    [Fact]
    public void CharacterNamesBecomeCustomVariables()
    {
        Write("StreamingAssets/" + NamesFile(), "[Characters]\nMain Hero: Alex Smith\n");
        StartEngine();
        // Variable names resolve regardless of case, and each word of the value gets its own
        // numbered variable, named from the section and the key with its spaces removed.
        Play("Hello, {G_NAME_CHARACTERS_MAINHERO_1} {g_name_characters_mainhero_2}.");
        Assert.Contains("Hello, Alex Smith.", log.ToString());
    }

    [Fact]
    public void NameLinesWithTheWrongWordCountOrNoColonAreSkipped()
    {
        // "Jo Anne Lee" has three words and is rejected, the line without a colon is logged as an
        // entry error, and the single-word "Pet: Rex" is accepted.
        Write("StreamingAssets/" + NamesFile(), "[Characters]\nSidekick: Jo Anne Lee\nMain Hero Alex Smith\nPet: Rex\n");
        StartEngine();
        var variables = Engine.GetService<ICustomVariableManager>();
        Assert.Equal("Rex", variables.GetVariableValue("G_NAME_CHARACTERS_PET_1"));
        Assert.Null(variables.GetVariableValue("G_NAME_CHARACTERS_SIDEKICK_1"));
        Assert.Contains("Wrong number of words: Sidekick", log.ToString());
        Assert.Contains("Custom name entry error; Are you stupid or something?: Main Hero Alex Smith", log.ToString());
    }
}
