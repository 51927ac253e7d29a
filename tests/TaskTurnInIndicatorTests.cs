/*
 * Drives the client host with the TaskTurnInIndicator plug-in, typing console commands such as
 * update, set, progress, add and remove, and reads back the printed log cut into frames together
 * with the plug-in's .cfg as the run leaves it. Index 0 holds the start-up log and each later
 * index holds one frame's print, so a test traces how the icons on task rows and trader portraits
 * change after each command. The tests cover the bound settings, the master switch, hand-in rules,
 * runtime setting changes, tooltip language fallback, server-side quests and warnings that must
 * appear only once.
 */
using System.Reflection;
using BepInEx.Logging;
using TaskTurnInIndicator;

namespace Tests;

public class TaskTurnInIndicatorTests
{
    /// <summary>
    /// Read once and never written; Run writes each test's copy, changed by its edit, into a fresh
    /// folder.
    /// </summary>
    private static readonly string Profile = File.ReadAllText(Path.Combine(Hosts.Root, "stubs", "ClientHost", "profile.json"));

    /// <summary>
    /// Starts the client host with the plug-in beside a .cfg of its own, on the shipped profile changed
    /// by edit, and types the commands; answers the log before the first frame, then each frame's print,
    /// and the .cfg as the run leaves it.
    /// </summary>
    private static (string[] Frames, string Config) Run(string commands, string config = "", Func<string, string>? edit = null)
    {
        var folder = Hosts.NewFolder();
        var profile = Path.Combine(folder, "profile.json");
        File.WriteAllText(profile, edit?.Invoke(Profile) ?? Profile);
        // The given .cfg text is placed beside the copied plug-in, so an empty string starts it
        // with no saved settings.
        var plugin = Hosts.Copy(folder, "TaskTurnInIndicator", "com.hj.taskturninindicator.cfg", config);
        // The host is handed this config folder, which lets the .cfg it saves be read back after
        // the run.
        var configs = Path.Combine(Path.GetDirectoryName(plugin)!, "config");
        var (code, output) = Hosts.Run("ClientHost", commands, profile, configs, plugin);
        Assert.Equal(0, code);
        // Splitting on the frame marker leaves the start-up log at index 0 and the first frame's
        // print at index 1; the .cfg is read only after the host has exited, so it holds values
        // changed by set commands.
        return (output.Split("--- frame"), File.ReadAllText(Path.Combine(configs, "com.hj.taskturninindicator.cfg")));
    }

    [Fact]
    public void StartsWithItsSettingsBoundAndItsPatchesOn()
    {
        // Even with no commands the host prints a first frame, which frames[1] checks.
        var (frames, config) = Run("");

        Assert.Contains("[1. General]", config);
        Assert.Contains("Enabled = True", config);
        Assert.Contains("Show on Trader Task Rows = True", config);
        Assert.Contains("Show on Trader Portraits = True", config);
        Assert.Contains("Task Turn in Indicator is ready (SPT 4.1)", frames[0]);
        Assert.DoesNotContain("patch failed", frames[0]);
        Assert.Contains("portrait prapor: icon on", frames[1]);
        Assert.Contains("row handover: icon on", frames[1]);
    }

    [Fact]
    public void SwitchedOffNeverShowsAnIcon()
    {
        // The .cfg starts with Enabled false, and turning it on at run time followed by an update
        // must still bring no icon in any frame.
        var (frames, _) = Run("update\nset Enabled=true\nupdate\n", "[1. General]\nEnabled = false\n");

        Assert.Contains("[TaskTurnInIndicator] Switched off in the config", frames[0]);
        Assert.DoesNotContain(frames, frame => frame.Contains(": icon on"));
    }

    [Fact]
    public void TaskRowsShowTheIconWhereAHandInCanBeMadeNow()
    {
        // Each command is followed by one frame: frames[2] and frames[3] come after progress 2 and
        // then 1, frames[4] after the ak74 is added to Pockets, and frames[5] after the update.
        var (frames, _) = Run("progress c_assembly 2\nprogress c_assembly 1\nadd ak74 Pockets\nupdate\n");

        // One item is enough for a hand-in; done, hidden and not started conditions never count.
        Assert.Contains("row handover: icon on \"Hand-in ready\"; status off 'Started'; other icon off", frames[1]);
        // Each of these rows must keep its status text and hide its icon in the first frame.
        foreach (var row in new[] { "missing", "done", "hidden", "notstarted", "broken" })
        {
            Assert.Contains($"row {row}: icon off; status on", frames[1]);
        }

        // An assembly counts only what is equipped, pocketed or stashed, against value less progress.
        Assert.Contains("row assembly: icon off", frames[1]);
        // With progress 2 the amount still needed is small enough for the items already held, so
        // the icon turns on.
        Assert.Contains("row assembly: icon on", frames[2]);
        // Dropping progress back to 1 raises the amount still needed above what is held, and the
        // icon turns off again.
        Assert.Contains("row assembly: icon off", frames[3]);
        // A row follows its UpdateView, not the inventory.
        Assert.Contains("row assembly: icon off", frames[4]);
        Assert.Contains("row assembly: icon on", frames[5]);
    }

    [Fact]
    public void TraderPortraitsFollowTheInventoryWithinAFrameAndEveryStatusUpdate()
    {
        // frames[2] follows the progress change, frames[3] the update and frames[4] the removal of
        // the ak74.
        var (frames, _) = Run("progress c_assembly 2\nupdate\nremove ak74\n");

        // The portrait shows the same tooltip text as the row, with its other icon hidden.
        Assert.Contains("portrait prapor: icon on \"Hand-in ready\"; other icon off", frames[1]);
        // Never for an unavailable trader, though its row can hand in.
        Assert.Contains("portrait therapist: icon off", frames[1]);
        Assert.Contains("row unavailable: icon on", frames[1]);
        Assert.Contains("portrait mechanic: icon off", frames[1]);
        // A portrait does not follow progress, but follows its status update and the inventory.
        Assert.Contains("portrait mechanic: icon off", frames[2]);
        Assert.Contains("portrait mechanic: icon on", frames[3]);
        Assert.Contains("portrait mechanic: icon off", frames[4]);
    }

    [Fact]
    public void SettingsHideAndShowTheIconsAtOnce()
    {
        // Each set command is followed by one frame, so frames[2] to frames[5] show each setting's
        // effect with no update in between.
        var (frames, config) = Run("set Show on Trader Task Rows=false\nset Show on Trader Task Rows=true\nset Show on Trader Portraits=false\nset Show on Trader Portraits=true\n");

        // Hiding row icons brings the status text back while portraits are unaffected.
        Assert.Contains("row handover: icon off; status on", frames[2]);
        Assert.Contains("portrait prapor: icon on", frames[2]);
        Assert.Contains("row handover: icon on", frames[3]);
        Assert.Contains("portrait prapor: icon off", frames[4]);
        Assert.Contains("row handover: icon on", frames[4]);
        Assert.Contains("portrait prapor: icon on", frames[5]);
        // Settings changed by set are saved into the .cfg, whose last value for portraits is True.
        Assert.Contains("Show on Trader Portraits = True", config);
    }

    [Fact]
    public void TheTooltipTakesTheLocaleThenRussianThenEnglish()
    {
        // Removes the profile's text for the hand-in key, so the tooltip has to fall back.
        static string Without(string profile) => profile.Replace("\"Trading/QuestStatus/HandoverAvailable\": \"Hand-in ready\"", "");

        Assert.Contains("row handover: icon on \"Hand-in ready\"", Run("").Frames[1]);
        // With the key removed and the language switched from en to ru-RU, the tooltip becomes a
        // Russian text that the profile no longer holds.
        Assert.Contains("row handover: icon on \"Можно передать\"", Run("", "", profile => Without(profile).Replace("\"en\"", "\"ru-RU\"")).Frames[1]);
        // With the key removed and the language left as en, the tooltip falls back to a different
        // English text.
        Assert.Contains("portrait prapor: icon on \"Turn-in available\"", Run("", "", Without).Frames[1]);
    }

    [Fact]
    public void NothingShowsWhileTheQuestsComeFromTheServer()
    {
        // Only the profile flag changes, and every icon must stay off even after an update.
        var (frames, _) = Run("update\n", "", profile => profile.Replace("\"fromServer\": false", "\"fromServer\": true"));

        Assert.DoesNotContain(frames, frame => frame.Contains(": icon on"));
    }

    [Fact]
    public void AFailingCheckIsWarnedOncePerQuestAndTrader()
    {
        // The checks run again in several frames, including after bolts are added to the stash, so
        // a repeated warning would show up in the joined log.
        var (frames, _) = Run("update\nadd bolts Stash\nupdate\n");
        var log = string.Concat(frames);

        Assert.Single(log.Split('\n'), line => line.Contains("Checking turn-ins for quest 'broken' failed"));
        Assert.Single(log.Split('\n'), line => line.Contains("Checking turn-ins for trader 'ragman' failed"));
        // A trader whose check failed shows no icon, even in the last frame.
        Assert.Contains("portrait ragman: icon off", frames[^1]);
    }

    [Fact]
    public void AMissingIconIsWarnedOnceAndNotShown()
    {
        // TurnInSprite and its Get method are not public, so they are reached by reflection.
        var get = typeof(Plugin).Assembly.GetType("TaskTurnInIndicator.UI.TurnInSprite")!.GetMethod("Get", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Plugin.Log is given a log source before Get is called, and Console.Out is swapped for a
        // StringWriter so that the warning Get logs can be read back.
        typeof(Plugin).GetField("Log", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, new ManualLogSource("test"));
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // Asking twice for the same missing file must answer null both times but warn only
            // once.
            Assert.Null(get.Invoke(null, ["missing.png"]));
            Assert.Null(get.Invoke(null, ["missing.png"]));
        }
        finally
        {
            // Restored in finally so that a failing assertion does not leave later tests writing
            // into the StringWriter.
            Console.SetOut(console);
        }

        Assert.Single(log.ToString().Split('\n'), line => line.Contains("The turn-in icon 'missing.png' is missing from the plugin"));
    }
}
