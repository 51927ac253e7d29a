/*
 * Adds configured extra items to zombie bots after the server's normal bot loot generation has
 * run. Enable installs a Harmony postfix on BotLootGenerator.GenerateLoot and stores this instance
 * in a static field, because the static postfix can reach instance services only through it. The
 * postfix hands each generated bot to AddConfiguredZombieLoot. That method checks the config, the
 * zombie role, a chance roll and the special pockets, builds an item pool and fills only the
 * Pockets slot. It does this by calling private generator methods through delegates bound by
 * reflection.
 */
using System.Reflection;
using HarmonyLib;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.Generators.Loot;
using SPTarkov.Server.Core.Helpers.Bot;
using SPTarkov.Server.Core.Helpers.Items;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;
using SPTarkov.Server.Core.Models.Enums;
using SPTarkov.Server.Core.Models.Spt.Bots;
using SPTarkov.Server.Core.Utils;
using SPTarkov.Common.Models.Logging;
using ZombieHorde.Shared;

namespace ZombieHorde;

[Injectable(InjectionType.Singleton, int.MaxValue)]
public class ZombieHordeBotLootGenerator(
    ZombieSpawnService spawnService,
    BotHelper botHelper,
    ItemHelper itemHelper,
    RandomUtil randomUtil,
    ISptLogger<ZombieHordeBotLootGenerator> logger)
{
    /// <summary>
    /// Each delegate wraps a private BotLootGenerator method and is bound once. The generator
    /// instance is passed as the first argument on every call.
    /// </summary>
    private static readonly Func<BotLootGenerator, BotBaseInventory, HashSet<EquipmentSlots>> GetContainers =
        AccessTools.Method(typeof(BotLootGenerator), "GetAvailableContainersBotCanStoreItemsIn")
            .CreateDelegate<Func<BotLootGenerator, BotBaseInventory, HashSet<EquipmentSlots>>>();

    private static readonly Func<BotLootGenerator, string, ItemSpawnLimitSettings> GetSpawnLimits =
        AccessTools.Method(typeof(BotLootGenerator), "GetItemSpawnLimitsForBot")
            .CreateDelegate<Func<BotLootGenerator, string, ItemSpawnLimitSettings>>();

    private static readonly Action<BotLootGenerator, MongoId, Dictionary<MongoId, double>, HashSet<EquipmentSlots>, double, BotBaseInventory, string,
        ItemSpawnLimitSettings, double, bool> AddLoot =
        AccessTools.Method(typeof(BotLootGenerator), "AddLootFromPool")
            .CreateDelegate<Action<BotLootGenerator, MongoId, Dictionary<MongoId, double>, HashSet<EquipmentSlots>, double, BotBaseInventory, string,
                ItemSpawnLimitSettings, double, bool>>();

    private static ZombieHordeBotLootGenerator? _instance;
    private readonly ISptLogger<ZombieHordeBotLootGenerator> _logger = logger;
    private readonly Harmony _harmony = new("com.jalvira.roamingzombies.loot");

    public void Enable()
    {
        // A second call returns here without patching again, so the postfix is added only once
        // however many times Enable runs.
        if (_instance is not null)
        {
            return;
        }

        _instance = this;
        _harmony.Patch(AccessTools.Method(typeof(BotLootGenerator), nameof(BotLootGenerator.GenerateLoot)),
            postfix: new HarmonyMethod(typeof(ZombieHordeBotLootGenerator).GetMethod(nameof(AfterGenerateLoot),
                BindingFlags.Static | BindingFlags.NonPublic)));
    }

    /// <summary>
    /// Harmony fills these parameters by name: __instance is the patched generator and the rest
    /// match GenerateLoot's arguments. It runs after the original has finished.
    /// </summary>
    private static void AfterGenerateLoot(BotLootGenerator __instance, MongoId botId, BotGenerationDetails botGenerationDetails, BotBaseInventory botInventory)
    {
        if (_instance is null)
        {
            return;
        }

        try
        {
            // Any exception from the extra loot step is logged and dropped, so the bot keeps the
            // loot it already has.
            _instance.AddConfiguredZombieLoot(__instance, botId, botGenerationDetails, botInventory);
        }
        catch (Exception ex)
        {
            // Generation patches must never stop vanilla/mod bot generation from continuing.
            _instance._logger.Error($"[RoamingZombies] Failed to add optional zombie loot: {ex.Message}");
        }
    }

    private void AddConfiguredZombieLoot(BotLootGenerator generator, MongoId botId, BotGenerationDetails details, BotBaseInventory inventory)
    {
        var config = spawnService.Config?.Loot;
        // With ChancePercent at 100 or more no roll is made. At 30, GetChance100 decides each bot,
        // roughly 30 in 100. The zombie test uses the lowercase role.
        if (config is null || !config.Enabled || config.ItemCount <= 0 || config.ChancePercent <= 0
            || !botHelper.IsBotZombie(details.RoleLowercase)
            || config.ChancePercent < 100 && !randomUtil.GetChance100(config.ChancePercent))
        {
            return;
        }

        // The optional Rarity filter limits the configured item IDs to one rarity.
        var pool = (config.Items ?? [])
            .Where(id => !id.IsEmpty)
            .Distinct()
            .Where(id => itemHelper.GetItem(id) is var (found, item)
                && found
                && item is not null
                && (config.Rarity is null || (item.Properties?.Rarity).GetValueOrDefault() == config.Rarity.Value))
            .ToDictionary(id => id, _ => 1d);
        // The pool is empty when every ID is blank, unknown or of the wrong rarity.
        if (pool.Count == 0)
        {
            return;
        }

        // Only zombies wearing the zombie loot pockets receive the extra loot.
        if (inventory.Items?.Any(item => item.SlotId == "Pockets" && item.Template == new MongoId(ZombieLootContainer.TemplateId)) != true)
        {
            return;
        }

        var containers = GetContainers(generator, inventory);
        // Keeps only Pockets from the containers the generator offers, so the items never go into
        // a rig or backpack.
        containers.IntersectWith([EquipmentSlots.Pockets]);
        if (containers.Count == 0)
        {
            return;
        }

        // ItemCount and the role's own spawn limits go to the generator's pool routine, which
        // places the items.
        AddLoot(generator, botId, pool, containers, config.ItemCount, inventory, details.RoleLowercase, GetSpawnLimits(generator, details.RoleLowercase), 0, false);
    }
}
