// Stand-in for the game server's bot loot generator: adds no loot of its own, and keeps the private
// helpers that mods bind by name and signature.
using System.Runtime.CompilerServices;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.Helpers.Items;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;
using SPTarkov.Server.Core.Models.Enums;
using SPTarkov.Server.Core.Models.Spt.Bots;
using SPTarkov.Server.Core.Utils;

namespace SPTarkov.Server.Core.Generators.Loot;

[Injectable(InjectionType.Singleton)]
public class BotLootGenerator(ItemHelper itemHelper, RandomUtil randomUtil)
{
    /// <summary>Not inlined, so a patch on it always runs.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateLoot(MongoId botId, BotGenerationDetails botGenerationDetails, BotBaseInventory botInventory)
    {
    }

    private HashSet<EquipmentSlots> GetAvailableContainersBotCanStoreItemsIn(BotBaseInventory botInventory) =>
        Enum.GetValues<EquipmentSlots>().Where(slot => botInventory.Items?.Any(item => item.SlotId == slot.ToString()) == true).ToHashSet();

    private ItemSpawnLimitSettings GetItemSpawnLimitsForBot(string botRole) => new();

    private void AddLootFromPool(MongoId botId, Dictionary<MongoId, double> pool, HashSet<EquipmentSlots> equipmentSlots, double totalItemCount,
        BotBaseInventory inventoryToAddItemsTo, string botRole, ItemSpawnLimitSettings itemSpawnLimits, double totalValueLimitRub, bool isPmc)
    {
        var containers = (inventoryToAddItemsTo.Items ?? []).Where(item => equipmentSlots.Any(slot => item.SlotId == slot.ToString())).ToList();
        for (var added = 0; added < totalItemCount && pool.Count > 0 && containers.Count > 0; added++)
        {
            var template = randomUtil.GetWeighted(pool);
            if (itemHelper.GetItem(template).Item2?.Type != "Item")
            {
                throw new InvalidOperationException($"{template} is not an item template");
            }

            // Each item goes into the first grid of a container drawn at random.
            var container = containers[Random.Shared.Next(containers.Count)];
            inventoryToAddItemsTo.Items!.Add(new Item
            {
                Id = MongoId.Generate(),
                Template = template,
                ParentId = container.Id,
                SlotId = itemHelper.GetItem(container.Template).Item2?.Properties?.Grids?.FirstOrDefault()?.Name ?? "main",
            });
        }
    }
}
