using System.Text.Json;
using SPTarkov.DI.Annotations;

namespace ZombieHorde;

[Injectable(InjectionType.Singleton)]
public class ZombieSpawnService
{
    /// <summary>Read once from the mod's own config/config.json, beside its assembly.</summary>
    public ZombieHordeConfig? Config { get; } = JsonSerializer.Deserialize<ZombieHordeConfig>(File.ReadAllText(
        Path.Combine(Path.GetDirectoryName(typeof(ZombieSpawnService).Assembly.Location)!, "config", "config.json")));
}
