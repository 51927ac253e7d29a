// Stand-in for the game server's database tables; the host loads each from its database folder.
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;

namespace SPTarkov.Server.Core.Models.Spt.Tables;

public class GlobalTable
{
    public GlobalConfiguration Configuration { get; set; } = new();
}

public class GlobalConfiguration
{
    public List<RestrictionsInRaid> RestrictionsInRaid { get; set; } = [];
}

public class TemplateTable
{
    public Dictionary<MongoId, TemplateItem> Items { get; set; } = [];
}

public class BotTable
{
    public Dictionary<string, BotType?> Types { get; set; } = [];
}

/// <summary>Locale strings by language, then by key.</summary>
public class LocaleTable
{
    public Dictionary<string, Dictionary<string, string>> Global { get; set; } = [];
}
