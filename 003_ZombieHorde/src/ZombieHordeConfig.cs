/*
 * Settings with one part, Loot, which may be null and holds a switch, two whole numbers, and an
 * item list and a rarity that may each be null.
 */
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Enums;

namespace ZombieHorde;

public class ZombieHordeConfig
{
    public ZombieLootConfig? Loot { get; set; }
}

public class ZombieLootConfig
{
    public bool Enabled { get; set; }
    public int ChancePercent { get; set; }
    public int ItemCount { get; set; }
    public List<MongoId>? Items { get; set; }
    public LootRarity? Rarity { get; set; }
}
