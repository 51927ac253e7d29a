// Stand-in for the game server's database models: item templates, bot types and bot inventories.
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Enums;

namespace SPTarkov.Server.Core.Models.Eft.Common.Tables;

public record RestrictionsInRaid(MongoId TemplateId, double MaxInLobby, double MaxInRaid);

public class TemplateItem
{
    public MongoId Id { get; set; }
    public string? Name { get; set; }
    public MongoId Parent { get; set; }
    public string? Type { get; set; }
    public TemplateItemProperties? Properties { get; set; }
}

/// <summary>Every property is nullable, so a clone's overrides lay only the values that are set.</summary>
public class TemplateItemProperties
{
    /// <summary>
    /// Only four of the game server's many item properties exist here, so a clone or an override
    /// carries no other property.
    /// </summary>
    public double? DiscardLimit { get; set; }
    public bool? CanSellOnRagfair { get; set; }
    public LootRarity? Rarity { get; set; }
    public List<Grid>? Grids { get; set; }
}

public class Grid
{
    public MongoId Id { get; set; }
    public string? Name { get; set; }
    public MongoId Parent { get; set; }
    public string? Prototype { get; set; }
    public GridProperties? Properties { get; set; }
}

public class GridProperties
{
    public int CellsH { get; set; }
    public int CellsV { get; set; }
    public int MinCount { get; set; }
    public int MaxCount { get; set; }
    public double MaxWeight { get; set; }
    public bool IsSortingTable { get; set; }
    public List<GridFilter>? Filters { get; set; }
}

public class GridFilter
{
    public HashSet<MongoId>? Filter { get; set; }
    public HashSet<MongoId>? ExcludedFilter { get; set; }
}

public class BotType
{
    public BotTypeInventory? BotInventory { get; set; }
    public BotChances BotChances { get; set; } = new();
}

public class BotTypeInventory
{
    /// <summary>Weighted template pools by slot.</summary>
    public Dictionary<EquipmentSlots, Dictionary<MongoId, double>> Equipment { get; set; } = [];
}

public class BotChances
{
    /// <summary>Percent chance by slot name.</summary>
    public Dictionary<string, double> EquipmentChances { get; set; } = [];
}

public class BotBaseInventory
{
    public List<Item>? Items { get; set; }
}

public class Item
{
    public MongoId Id { get; set; }
    public MongoId Template { get; set; }
    public MongoId? ParentId { get; set; }
    public string? SlotId { get; set; }
}
