/*
 * Runs the server host with the ZombieHorde mod under a Loot config, optionally editing a database
 * table first and naming bot roles to generate, and reads back the exit code, the printed log and
 * the tables. The tests check that a 3x3 loot container is cloned and named, and placed into the
 * pocket pools of both infected bot types with a 100 percent chance, and that a taken id or a
 * failed clone ends the load with exit code 1. They also trace each generated bot's pocket loot
 * through the item pool, the rarity filter and the master switch.
 */
using System.Text.Json.Nodes;

namespace Tests;

public class ZombieHordeTests
{
    private const string Container = "6abc90000000000000000001";
    private const string Bandage = "63a000000000000000000002";
    private const string Painkillers = "63a000000000000000000003";

    /// <summary>
    /// The loot JSON is wrapped under a Loot key; the doubled dollar sign makes single braces
    /// literal and leaves the double braces to insert the value.
    /// </summary>
    private static (int Code, string Output, string Tables) Run(string loot, Action<JsonObject>? edit = null, params string[] roles) =>
        Hosts.Server([("ZombieHorde", $$"""{ "Loot": {{loot}} }""")], edit, roles);

    /// <summary>The templates of the loot that the bot of this role got in its pockets' grid.</summary>
    private static string[] Loot(string output, string role) =>
        output.Split('\n').Single(line => line.StartsWith($"bot {role}:")).Split(' ', ',')
            .Where(item => item.StartsWith("zombieLoot=")).Select(item => item["zombieLoot=".Length..]).ToArray();

    /// <summary>
    /// Switched on with a 100 percent chance, so every infected bot draws three items from the
    /// bandage and the painkillers.
    /// </summary>
    private const string Always = $$"""{ "Enabled": true, "ChancePercent": 100, "ItemCount": 3, "Items": ["{{Bandage}}", "{{Painkillers}}"] }""";

    [Fact]
    public void RegistersTheLootPocketsForEveryInfectedType()
    {
        var (code, output, tables) = Run(Always);

        Assert.Equal(0, code);
        Assert.Contains("Registered native 3x3 loot pockets for 2 infected bot types", output);
        // The first grid of the cloned container carries the new name and three horizontal cells.
        var grid = Hosts.Table(tables, "template")["Items"]![Container]!["Properties"]!["Grids"]![0]!;
        Assert.Equal("zombieLoot", (string)grid["Name"]!);
        Assert.Equal(3, (int)grid["Properties"]!["CellsH"]!);
        var locales = Hosts.Table(tables, "locale")["Global"]!;
        Assert.Equal("Zombie loot", (string)locales["en"]![$"{Container} Name"]!);
        Assert.Equal("Botín de zombi", (string)locales["es"]![$"{Container} Name"]!);
        var types = Hosts.Table(tables, "bot")["Types"]!;
        foreach (var infected in new[] { "infectedassault", "infectedpmc" })
        {
            // Each infected type's pocket pool holds only the container, at weight 1, and always
            // equips it.
            Assert.Equal($$"""{"{{Container}}":1}""", types[infected]!["BotInventory"]!["Equipment"]!["Pockets"]!.ToJsonString());
            Assert.Equal(100, (double)types[infected]!["BotChances"]!["EquipmentChances"]!["Pockets"]!);
        }

        // A role that is not infected keeps a pool holding only the other pockets template.
        Assert.Equal("""{"557ffd194bdc2d28148b457f":1}""", types["assault"]!["BotInventory"]!["Equipment"]!["Pockets"]!.ToJsonString());
    }

    [Fact]
    public void ATakenIdOrAFailedCloneStopsTheLoad()
    {
        // Adding the container's id before the load makes it taken, while removing template
        // 557ffd194bdc2d28148b457f makes the clone fail.
        var taken = Run(Always, table => table["Items"]?.AsObject().Add(Container, new JsonObject()));
        var failed = Run(Always, table => table["Items"]?.AsObject().Remove("557ffd194bdc2d28148b457f"));

        Assert.Equal(1, taken.Code);
        Assert.Contains($"Load stopped: Zombie loot template ID collision: {Container}", taken.Output);
        Assert.Equal(1, failed.Code);
        Assert.Contains("Load stopped: Cannot register zombie loot container: ", failed.Output);
    }

    [Fact]
    public void InfectedBotsGetTheConfiguredLootInTheirPockets()
    {
        var (_, output, _) = Run(Always, null, "infectedassault", "assault");

        var loot = Loot(output, "infectedassault");
        // ItemCount 3 gives three draws, each of which must come from the pool.
        Assert.Equal(3, loot.Length);
        Assert.All(loot, item => Assert.Contains(item, new[] { Bandage, Painkillers }));
        // The assault role is not infected, so its line has no zombieLoot entry.
        Assert.Empty(Loot(output, "assault"));
    }

    [Fact]
    public void EmptyUnknownAndOtherRarityIdsAreDropped()
    {
        var (_, output, _) = Run($$"""
            { "Enabled": true, "ChancePercent": 100, "ItemCount": 4, "Rarity": "Common", "Items": ["", "63a0000000000000000000aa", "{{Painkillers}}", "{{Bandage}}"] }
            """, null, "infectedpmc");

        // The empty id and the unknown 63a0000000000000000000aa are dropped, and the painkillers
        // go because their rarity is not Common, so all four draws give the bandage.
        Assert.Equal([Bandage, Bandage, Bandage, Bandage], Loot(output, "infectedpmc"));
    }

    [Fact]
    public void NothingIsAddedWhenSwitchedOffOrThePoolEndsEmpty()
    {
        // Always has only one true, so Replace switches off just Enabled.
        var off = Run(Always.Replace("true", "false"), null, "infectedpmc");
        // The pool's only id is unknown, so nothing is left after filtering.
        var empty = Run("""{ "Enabled": true, "ChancePercent": 100, "ItemCount": 3, "Items": ["63a0000000000000000000aa"] }""", null, "infectedpmc");

        Assert.Empty(Loot(off.Output, "infectedpmc"));
        Assert.Empty(Loot(empty.Output, "infectedpmc"));
    }

    [Fact]
    public void AFailureIsLoggedAndTheBotIsStillMade()
    {
        // The pool's only id is a node of the item tree, which no container can hold.
        var (code, output, _) = Run("""{ "Enabled": true, "ChancePercent": 100, "ItemCount": 1, "Items": ["54009119af1c881c07000029"] }""", null, "infectedpmc");

        Assert.Equal(0, code);
        Assert.Contains("[Error] [RoamingZombies] Failed to add optional zombie loot: ", output);
        // The bot line holds only the container in its Pockets slot, with no zombieLoot entry
        // after it.
        Assert.Equal($"Pockets={Container}", output.Split('\n').Single(line => line.StartsWith("bot infectedpmc:"))["bot infectedpmc: ".Length..]);
    }
}
