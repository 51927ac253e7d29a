// Stand-in for the game server's models of items that mods add by cloning.
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;

namespace SPTarkov.Server.Core.Models.Spt.Mod;

public class NewItemFromCloneDetails
{
    public MongoId ItemTplToClone { get; set; }
    public MongoId NewId { get; set; }
    public MongoId ParentId { get; set; }
    public string? NewItemName { get; set; }
    public bool AddToHandbook { get; set; }
    public bool AddToFleaPriceDb { get; set; }
    public bool AddToWeaponShelf { get; set; }
    public TemplateItemProperties? OverrideProperties { get; set; }
    public Dictionary<string, LocaleDetails>? Locales { get; set; }
}

public class LocaleDetails
{
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? Description { get; set; }
}

public class CreateItemResult
{
    public bool Success { get; set; }
    public MongoId ItemId { get; set; }
    public List<string> Errors { get; set; } = [];
}
