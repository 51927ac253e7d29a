// Stand-in for the game server's logger: prints each line to the console.
using SPTarkov.DI.Annotations;

namespace SPTarkov.Common.Models.Logging;

public interface ISptLogger<T>
{
    void Info(string message);

    void Error(string message);
}

[Injectable(InjectionType.Singleton)]
public class SptLogger<T> : ISptLogger<T>
{
    public void Info(string message) => Console.WriteLine($"[Info] {message}");

    public void Error(string message) => Console.WriteLine($"[Error] {message}");
}
