// Stand-in for the game server's base class ids of the item tree.
using SPTarkov.Server.Core.Models.Common;

namespace SPTarkov.Server.Core.Models.Enums.BaseClasses;

public static class BaseClasses
{
    public static readonly MongoId ITEM = "54009119af1c881c07000029";
    public static readonly MongoId BACKPACK = "5448e53e4bdc2d60728b4567";
}
