// Stand-in for the game server's item helper: looks templates up in the loaded template table.
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;
using SPTarkov.Server.Core.Models.Spt.Tables;

namespace SPTarkov.Server.Core.Helpers.Items;

[Injectable(InjectionType.Singleton)]
public class ItemHelper(TemplateTable templates)
{
    public (bool, TemplateItem?) GetItem(MongoId template) => templates.Items.TryGetValue(template, out var item) ? (true, item) : (false, null);
}
