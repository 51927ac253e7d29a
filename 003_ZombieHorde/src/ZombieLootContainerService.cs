/*
 * On load, clones a pockets item into a new template that has one grid, with the ID, name and size
 * taken from ZombieLootContainer. It then makes that template the only pockets choice for every
 * bot type that BotHelper.IsBotZombie flags. The steps run in a fixed order: check for an ID
 * clash, register the item, and only then edit the bot tables. This way no bot type is pointed at
 * a template whose registration failed. A failure at any step throws InvalidOperationException and
 * stops the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.DI;
using SPTarkov.Server.Core.Helpers.Bot;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;
using SPTarkov.Server.Core.Models.Enums;
using SPTarkov.Server.Core.Models.Enums.BaseClasses;
using SPTarkov.Server.Core.Models.Spt.Mod;
using SPTarkov.Server.Core.Models.Spt.Tables;
using SPTarkov.Server.Core.Services.Modding.Custom;
using SPTarkov.Common.Models.Logging;
using ZombieHorde.Shared;

namespace ZombieHorde;

/// <summary>
/// Registers the zombie loot container and assigns it as the pockets of every infected bot type.
/// </summary>
[Injectable(
    InjectionType.Scoped,
    TypePriority = 100_001
)]
public class ZombieLootContainerService(
    CustomItemService customItemService,
    TemplateTable templateTable,
    BotTable botTable,
    BotHelper botHelper,
    ISptLogger<ZombieLootContainerService> logger
) : IOnLoad
{
    /// <summary>
    /// All work is synchronous, so the method returns a completed task.
    /// </summary>
    public Task OnLoadAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only once, before anything has changed.
        cancellationToken.ThrowIfCancellationRequested();
        // An existing item with this ID would clash with the clone, so loading stops before the
        // item table is touched.
        if (templateTable.Items.ContainsKey(ZombieLootContainer.TemplateId))
        {
            throw new InvalidOperationException(
                $"Zombie loot template ID collision: {ZombieLootContainer.TemplateId}"
            );
        }

        // The Errors from a failed registration are joined into the exception message below.
        var registered = customItemService.CreateItemFromClone(CreateDefinition());
        if (!registered.Success)
        {
            throw new InvalidOperationException(
                "Cannot register zombie loot container: " + string.Join(", ", registered.Errors)
            );
        }

        // Counts patched bot types; it is used only in the log line.
        var patched = 0;
        foreach (var (botType, botConfig) in botTable.Types)
        {
            // Null entries and non-zombie bot types are skipped without error.
            if (botConfig is null || !botHelper.IsBotZombie(botType))
            {
                continue;
            }

            // A zombie type with no BotInventory or Equipment is treated as fatal rather than
            // skipped.
            var inventory = botConfig.BotInventory?.Equipment ?? throw new InvalidOperationException(
                $"Missing inventory for infected bot type {botType}"
            );
            // Replaces any earlier pockets weights. With a single entry, its weight of 1 makes it
            // the only candidate.
            inventory[EquipmentSlots.Pockets] = new Dictionary<MongoId, double>
            {
                [ZombieLootContainer.TemplateId] = 1,
            };
            // Sets the pockets chance to 100 so the new pockets are always rolled for these bot
            // types.
            botConfig.BotChances.EquipmentChances["Pockets"] = 100;
            patched++;
        }

        // The count can be 0 if no bot type is flagged as a zombie, and loading still succeeds.
        logger.Info($"[RoamingZombies] Registered native 3x3 loot pockets for {patched} infected bot types");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a new definition on each call. It is static and public, so it can be used without the
    /// injected services.
    /// </summary>
    public static NewItemFromCloneDetails CreateDefinition() => new()
    {
        ItemTplToClone = "557ffd194bdc2d28148b457f", // Pockets.
        NewId = ZombieLootContainer.TemplateId,
        NewItemName = "Roaming Zombies loot",
        ParentId = "557596e64bdc2dc2118b4571",
        AddToHandbook = false,
        AddToFleaPriceDb = false,
        AddToWeaponShelf = false,
        OverrideProperties = new TemplateItemProperties
        {
            CanSellOnRagfair = false,
            Grids =
            [
                new Grid
                {
                    // The grid's Parent is the new template ID, which links the grid to the cloned
                    // item. CellsH and CellsV of 3 and 3 give 9 cells.
                    Id = ZombieLootContainer.GridId,
                    Parent = ZombieLootContainer.TemplateId,
                    Name = ZombieLootContainer.GridName,
                    Prototype = "55d329c24bdc2d892f8b4567",
                    Properties = new GridProperties
                    {
                        CellsH = ZombieLootContainer.Width,
                        CellsV = ZombieLootContainer.Height,
                        MinCount = 0,
                        MaxCount = 0,
                        MaxWeight = 0,
                        IsSortingTable = false,
                        Filters =
                        [
                            new GridFilter
                            {
                                // Allows anything under the ITEM base class except the one
                                // excluded ID.
                                Filter = [BaseClasses.ITEM],
                                ExcludedFilter = ["5448bf274bdc2dfc2f8b456a"], // Secure containers
                            },
                        ],
                    },
                },
            ],
        },
        Locales = new Dictionary<string, LocaleDetails>
        {
            ["en"] = new()
            {
                Name = "Zombie loot",
                ShortName = "Zombie loot",
                Description = "Items found on an infected corpse.",
            },
            ["es"] = new()
            {
                Name = "Botín de zombi",
                ShortName = "Botín de zombi",
                Description = "Objetos encontrados en un cadáver infectado.",
            },
        },
    };
}
