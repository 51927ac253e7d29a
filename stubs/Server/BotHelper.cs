// Stand-in for the game server's bot helper.
using SPTarkov.DI.Annotations;

namespace SPTarkov.Server.Core.Helpers.Bot;

[Injectable(InjectionType.Singleton)]
public class BotHelper
{
    /// <summary>Infected roles all start with "infected".</summary>
    public bool IsBotZombie(string botRole) => botRole.StartsWith("infected", StringComparison.OrdinalIgnoreCase);
}
