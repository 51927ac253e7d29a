// Stand-in for the game server's custom item service: registers a template cloned from another.
using System.Text.Json;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;
using SPTarkov.Server.Core.Models.Spt.Mod;
using SPTarkov.Server.Core.Models.Spt.Tables;

namespace SPTarkov.Server.Core.Services.Modding.Custom;

[Injectable(InjectionType.Singleton)]
public class CustomItemService(TemplateTable templates, LocaleTable locales)
{
    public CreateItemResult CreateItemFromClone(NewItemFromCloneDetails details)
    {
        if (!templates.Items.TryGetValue(details.ItemTplToClone, out var original))
        {
            return new() { Errors = [$"Item to clone {details.ItemTplToClone} does not exist"] };
        }

        if (templates.Items.ContainsKey(details.NewId))
        {
            return new() { Errors = [$"Item id {details.NewId} is already taken"] };
        }

        var clone = JsonSerializer.Deserialize<TemplateItem>(JsonSerializer.Serialize(original))!;
        clone.Id = details.NewId;
        clone.Parent = details.ParentId;
        clone.Name = details.NewItemName;
        clone.Properties ??= new();
        if (details.OverrideProperties is { } overrides)
        {
            foreach (var property in typeof(TemplateItemProperties).GetProperties())
            {
                if (property.GetValue(overrides) is { } value)
                {
                    property.SetValue(clone.Properties, value);
                }
            }
        }

        // The three Add flags of the details are never read, so only the template and its locale
        // strings are stored; the game server's service also writes handbook and flea price
        // entries for the new item.
        templates.Items[details.NewId] = clone;
        foreach (var (language, locale) in details.Locales ?? [])
        {
            if (!locales.Global.TryGetValue(language, out var strings))
            {
                locales.Global[language] = strings = [];
            }

            strings[$"{details.NewId} Name"] = locale.Name ?? "";
            strings[$"{details.NewId} ShortName"] = locale.ShortName ?? "";
            strings[$"{details.NewId} Description"] = locale.Description ?? "";
        }

        return new() { Success = true, ItemId = details.NewId };
    }
}
