/*
 * Rewrites the loaded server tables in place, once per load, according to the mod config. It can
 * empty the in-raid restriction list, mark every "Item" template as having no discard limit, and
 * open backpack grids to any item. Each option is checked on its own, so any mix can be enabled.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LeaveItThereServer.Models;
using LeaveItThereServer.Utils;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.DI;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Enums.BaseClasses;
using SPTarkov.Server.Core.Models.Spt.Tables;

namespace LeaveItThereServer.Core;

[Injectable(InjectionType.Scoped, TypePriority = 1000001)]
public class PostDbLoad(GlobalTable globals, TemplateTable templates, ModUtils modUtils) : IOnLoad
{
    public Task OnLoadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var config = modUtils.ModConfig;

        // Set banned RestrictionsInRaid to none, so players can bring in anything
        if (config.RemoveInRaidRestrictions)
            globals.Configuration.RestrictionsInRaid = [];

        // Loop through all items
        foreach (var (_, item) in templates.Items.Where(i => i.Value.Type == "Item"))
        {
            // Set everything discardable
            if (config.EverythingIsDiscardable)
                if (item.Properties is not null)
                    item.Properties.DiscardLimit = -1;

            // Check if item is bag
            if (!config.RemoveBackpackRestrictions || item.Parent != BaseClasses.BACKPACK) continue;

            if (item.Properties?.Grids is null) continue;

            foreach (var grid in item.Properties.Grids)
            {
                if (grid.Properties is not null)
                    // Set filters to include all
                    grid.Properties.Filters =
                    [
                        new()
                        {
                            Filter = [BaseClasses.ITEM],
                            ExcludedFilter = []
                        }
                    ];
            }
        }

        // All work is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
