// Stand-in for the game server's DI annotations: marks a type for the host to register.
namespace SPTarkov.DI.Annotations;

public enum InjectionType
{
    Singleton,
    Transient,
    Scoped,
}

[AttributeUsage(AttributeTargets.Class)]
public class InjectableAttribute(InjectionType injectionType = InjectionType.Scoped, int typePriority = int.MaxValue) : Attribute
{
    public InjectionType InjectionType { get; } = injectionType;

    /// <summary>IOnLoad types run in ascending TypePriority.</summary>
    public int TypePriority { get; set; } = typePriority;
}
