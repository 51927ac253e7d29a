// Stand-in for the game server's random helper.
using SPTarkov.DI.Annotations;

namespace SPTarkov.Server.Core.Utils;

[Injectable(InjectionType.Singleton)]
public class RandomUtil
{
    public bool GetChance100(double chancePercent) => Random.Shared.NextDouble() * 100 < chancePercent;

    /// <summary>Draws one key, each as likely as its weight.</summary>
    public T GetWeighted<T>(IReadOnlyDictionary<T, double> pool)
    {
        var roll = Random.Shared.NextDouble() * pool.Values.Sum();
        foreach (var (key, weight) in pool)
        {
            if ((roll -= weight) < 0)
            {
                return key;
            }
        }

        return pool.Keys.Last();
    }
}
