/*
 * Runs the server host with the LeaveItThereServerCore mod under a given JSON config and compares
 * the tables it ends with against one run with no mods at all. Each test turns on one switch and
 * checks only its effect: in-raid restrictions emptied, discard limits set to -1, or backpack
 * grids opened, while other templates stay equal to the unchanged run. An empty config must exit
 * with 0 and leave the global, template, bot and locale tables identical.
 */
using System.Text.Json.Nodes;

namespace Tests;

public class LeaveItThereServerCoreTests
{
    private const string Backpack = "63a000000000000000000001";
    private const string Pockets = "557ffd194bdc2d28148b457f";

    /// <summary>
    /// Every call starts a fresh server with only this mod and the given config, then picks one
    /// named table out of the tables text it answers.
    /// </summary>
    private static JsonNode Load(string table, string config) =>
        Hosts.Table(Hosts.Server([("LeaveItThereServerCore", config)]).Tables, table);

    /// <summary>The tables of one run without the mod, shared by every comparison.</summary>
    private static readonly Lazy<string> UnchangedTables = new(() => Hosts.Server([]).Tables);

    private static JsonNode Unchanged(string table) => Hosts.Table(UnchangedTables.Value, table);

    [Fact]
    public void RemovesInRaidRestrictions()
    {
        var globals = Load("global", """{ "RemoveInRaidRestrictions": true }""");

        Assert.Empty(globals["Configuration"]!["RestrictionsInRaid"]!.AsArray());
    }

    [Fact]
    public void MakesEveryItemTemplateWithPropertiesDiscardable()
    {
        var items = Load("template", """{ "EverythingIsDiscardable": true }""")["Items"]!;
        var before = Unchanged("template")["Items"]!;

        Assert.Equal(-1, (double)items[Backpack]!["Properties"]!["DiscardLimit"]!);
        Assert.Equal(-1, (double)items["63a000000000000000000003"]!["Properties"]!["DiscardLimit"]!);
        // A node keeps its limit, and an item without properties gets none.
        Assert.True(JsonNode.DeepEquals(before["557596e64bdc2dc2118b4571"], items["557596e64bdc2dc2118b4571"]));
        Assert.True(JsonNode.DeepEquals(before["63a000000000000000000005"], items["63a000000000000000000005"]));
        // The backpack's filters stay while their switch is off.
        Assert.True(JsonNode.DeepEquals(before[Backpack]!["Properties"]!["Grids"], items[Backpack]!["Properties"]!["Grids"]));
    }

    [Fact]
    public void LetsBackpackGridsHoldAnyItem()
    {
        var items = Load("template", """{ "RemoveBackpackRestrictions": true }""")["Items"]!;
        var before = Unchanged("template")["Items"]!;

        var grids = items[Backpack]!["Properties"]!["Grids"]!;
        // The first grid's filters are replaced by a single filter that admits one template id and
        // excludes nothing.
        Assert.Equal("""[{"Filter":["54009119af1c881c07000029"],"ExcludedFilter":[]}]""", grids[0]!["Properties"]!["Filters"]!.ToJsonString());
        // A grid that had no properties stays without them rather than gaining a filter.
        Assert.Null(grids[1]!["Properties"]);
        // The pockets template is not a backpack, so it must match the unchanged run exactly.
        Assert.True(JsonNode.DeepEquals(before[Pockets], items[Pockets]));
    }

    [Fact]
    public void SwitchedOffLeavesEveryTableUnchanged()
    {
        // An empty config leaves every switch off, and exit code 0 shows that the load still
        // finished.
        var (code, _, tables) = Hosts.Server([("LeaveItThereServerCore", "{}")]);

        Assert.Equal(0, code);
        foreach (var table in new[] { "global", "template", "bot", "locale" })
        {
            Assert.True(JsonNode.DeepEquals(Unchanged(table), Hosts.Table(tables, table)));
        }
    }
}
