// Stand-in for the game server's load hook: the host runs every IOnLoad once the database is loaded.
namespace SPTarkov.Server.Core.DI;

public interface IOnLoad
{
    Task OnLoadAsync(CancellationToken cancellationToken);
}
