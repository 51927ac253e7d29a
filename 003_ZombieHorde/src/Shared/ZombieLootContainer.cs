/*
 * Holds the fixed template ID, grid ID, grid name and 3x3 size shared by the zombie loot container
 * code.
 */
namespace ZombieHorde.Shared;

public static class ZombieLootContainer
{
    public const string TemplateId = "6abc90000000000000000001";
    public const string GridId = "6abc90000000000000000002";
    public const string GridName = "zombieLoot";
    public const int Width = 3;
    public const int Height = 3;
}
