// Stand-in for the game server's enums: the storage slots of a bot and the loot rarities.
using System.Text.Json.Serialization;

namespace SPTarkov.Server.Core.Models.Enums;

public enum EquipmentSlots
{
    Pockets,
    TacticalVest,
    Backpack,
}

[JsonConverter(typeof(JsonStringEnumConverter<LootRarity>))]
public enum LootRarity
{
    None,
    Common,
    Rare,
    Superrare,
}
