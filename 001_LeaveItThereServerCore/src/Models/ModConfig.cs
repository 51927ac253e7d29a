/*
 * Holds three on/off switches, each false until something sets it.
 */
namespace LeaveItThereServer.Models;

public class ModConfig
{
    public bool RemoveInRaidRestrictions { get; set; }
    public bool EverythingIsDiscardable { get; set; }
    public bool RemoveBackpackRestrictions { get; set; }
}
