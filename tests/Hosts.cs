using System.Diagnostics;
using System.Text.Json.Nodes;

namespace Tests;

/// <summary>Starts a host from its build output, as the README's commands do.</summary>
internal static class Hosts
{
    internal static readonly string Root = FindRoot(AppContext.BaseDirectory);

    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "Directory.Build.props")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);

    internal static string NewFolder()
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Copies a built mod or plug-in into a folder of its own, with the given config beside it.</summary>
    internal static string Copy(string folder, string project, string configFile, string config)
    {
        var copy = Path.Combine(folder, project);
        Directory.CreateDirectory(Path.Combine(copy, "config"));
        File.WriteAllText(Path.Combine(copy, "config", configFile), config);
        var assembly = Path.Combine(copy, project + ".dll");
        File.Copy(Path.Combine(Root, "bin", project, project + ".dll"), assembly);
        return assembly;
    }

    internal static (int Code, string Output) Run(string host, string input, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(Root, "bin", host, host + ".dll"));
        args.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start)!;
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd() + error.Result;
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    /// <summary>
    /// Runs the server host on a copy of the shipped database, changed by edit, with each mod beside
    /// its own config; answers the exit code, the output and the folder of the written tables.
    /// </summary>
    internal static (int Code, string Output, string Tables) Server((string Mod, string Config)[] mods, Action<JsonObject>? edit = null, params string[] roles)
    {
        var folder = NewFolder();
        var database = Path.Combine(folder, "database");
        Directory.CreateDirectory(database);
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs", "ServerHost", "database")))
        {
            var table = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
            edit?.Invoke(table);
            File.WriteAllText(Path.Combine(database, Path.GetFileName(file)), table.ToJsonString());
        }

        var tables = Path.Combine(folder, "out");
        var (code, output) = Run("ServerHost", "", [database, tables, .. mods.Select(mod => Copy(folder, mod.Mod, "config.json", mod.Config)), .. roles]);
        return (code, output, tables);
    }

    internal static JsonNode Table(string tables, string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(tables, name + ".json")))!;
}
