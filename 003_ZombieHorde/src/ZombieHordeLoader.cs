using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.DI;

namespace ZombieHorde;

/// <summary>Turns the zombie loot patch on at load, before any bot is made.</summary>
[Injectable(InjectionType.Singleton, TypePriority = 100_001)]
public class ZombieHordeLoader(ZombieHordeBotLootGenerator lootGenerator) : IOnLoad
{
    public Task OnLoadAsync(CancellationToken cancellationToken)
    {
        lootGenerator.Enable();
        return Task.CompletedTask;
    }
}
