// Stand-in for the game server's bot generation models.
namespace SPTarkov.Server.Core.Models.Spt.Bots;

public class BotGenerationDetails
{
    public string RoleLowercase { get; set; } = "";
}

/// <summary>The stand-in sets no spawn limits.</summary>
public class ItemSpawnLimitSettings;
