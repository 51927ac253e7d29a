using System.Text.Json;
using LeaveItThereServer.Models;
using SPTarkov.DI.Annotations;

namespace LeaveItThereServer.Utils;

[Injectable(InjectionType.Singleton)]
public class ModUtils
{
    /// <summary>Read once from the mod's own config/config.json, beside its assembly.</summary>
    public ModConfig ModConfig { get; } = JsonSerializer.Deserialize<ModConfig>(File.ReadAllText(
        Path.Combine(Path.GetDirectoryName(typeof(ModUtils).Assembly.Location)!, "config", "config.json")))!;
}
