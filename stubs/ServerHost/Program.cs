// Stand-in for the game server's host program, the part that serves the mods: loads the database
// folder, loads each mod assembly named on the command line, registers every [Injectable] type,
// runs every IOnLoad in ascending TypePriority, writes the tables as they stand to the output
// folder, then makes one bot for each role named on the command line and prints its items.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.DI;
using SPTarkov.Server.Core.Generators.Loot;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Models.Eft.Common.Tables;
using SPTarkov.Server.Core.Models.Spt.Bots;
using SPTarkov.Server.Core.Models.Spt.Tables;
using SPTarkov.Server.Core.Utils;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: ServerHost <database folder> <output folder> [mod.dll | bot role]...");
    return 2;
}

var json = new JsonSerializerOptions
{
    WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
};
Type[] tables = [typeof(GlobalTable), typeof(TemplateTable), typeof(BotTable), typeof(LocaleTable)];
string TableFile(string folder, Type table) => Path.Combine(folder, table.Name.Replace("Table", "").ToLowerInvariant() + ".json");

IServiceCollection services = new ServiceCollection();
foreach (var table in tables)
{
    services.AddSingleton(table, JsonSerializer.Deserialize(File.ReadAllText(TableFile(args[0], table)), table, json)!);
}

var mods = args[2..].Where(arg => arg.EndsWith(".dll")).Select(path => Assembly.LoadFrom(Path.GetFullPath(path)));
foreach (var type in mods.Append(typeof(IOnLoad).Assembly).SelectMany(assembly => assembly.GetTypes()))
{
    if (type.GetCustomAttribute<InjectableAttribute>() is not { } injectable)
    {
        continue;
    }

    var lifetime = injectable.InjectionType switch
    {
        InjectionType.Singleton => ServiceLifetime.Singleton,
        InjectionType.Scoped => ServiceLifetime.Scoped,
        _ => ServiceLifetime.Transient,
    };
    if (type.IsGenericTypeDefinition)
    {
        foreach (var service in type.GetInterfaces())
        {
            services.Add(new ServiceDescriptor(service.GetGenericTypeDefinition(), type, lifetime));
        }

        continue;
    }

    // Each interface resolves to the type's own registration, so a singleton stays one instance.
    services.Add(new ServiceDescriptor(type, type, lifetime));
    foreach (var service in type.GetInterfaces())
    {
        services.Add(new ServiceDescriptor(service, provider => provider.GetRequiredService(type), lifetime));
    }
}

using var scope = services.BuildServiceProvider().CreateScope();
var provider = scope.ServiceProvider;
try
{
    foreach (var onLoad in provider.GetServices<IOnLoad>().OrderBy(onLoad => onLoad.GetType().GetCustomAttribute<InjectableAttribute>()!.TypePriority))
    {
        await onLoad.OnLoadAsync(CancellationToken.None);
    }
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Load stopped: {ex.Message}");
    return 1;
}

Directory.CreateDirectory(args[1]);
foreach (var table in tables)
{
    File.WriteAllText(TableFile(args[1], table), JsonSerializer.Serialize(provider.GetRequiredService(table), table, json));
}

var bots = provider.GetRequiredService<BotTable>();
var random = provider.GetRequiredService<RandomUtil>();
var lootGenerator = provider.GetRequiredService<BotLootGenerator>();
foreach (var role in args[2..].Where(arg => !arg.EndsWith(".dll")))
{
    // Each slot's item is drawn from its pool when the slot's chance roll passes; loot comes after.
    var botType = bots.Types[role]!;
    var inventory = new BotBaseInventory { Items = [] };
    foreach (var (slot, pool) in botType.BotInventory?.Equipment ?? [])
    {
        if (pool.Count > 0 && random.GetChance100(botType.BotChances.EquipmentChances.GetValueOrDefault(slot.ToString())))
        {
            inventory.Items.Add(new Item { Id = MongoId.Generate(), Template = random.GetWeighted(pool), SlotId = slot.ToString() });
        }
    }

    lootGenerator.GenerateLoot(MongoId.Generate(), new BotGenerationDetails { RoleLowercase = role.ToLowerInvariant() }, inventory);
    Console.WriteLine($"bot {role}: {string.Join(", ", inventory.Items.Select(item => $"{item.SlotId}={item.Template}"))}");
}

return 0;
