// Stand-in for the game client's host program, the part the plug-in works in: it starts each
// [BepInPlugin] of the assemblies named on its command line as the plug-in loader does, reads a
// profile, opens the trader screen (a portrait and a task list per trader, with another mod's
// hand-in icons beside them), runs a frame and prints what shows. Then each line of standard input
// is a command, followed by a frame and a new print:
//   add <template> <Equipment|Pockets|Stash|SortingTable>   remove <template>
//   set <config key>=<value>   progress <condition id> <value>   update (redraws every row and portrait)
using System.Reflection;
using System.Text.Json.Nodes;
using BepInEx;
using EFT.InventoryLogic;
using EFT.Profile;
using EFT.Quests;
using EFT.UI;
using UnityEngine;
using UnityEngine.UI;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: ClientHost <profile.json> <config folder> [plugin.dll]...");
    return 2;
}

Paths.ConfigPath = args[1];
GameObject manager = new GameObject("BepInEx_Manager");
// Plug-ins start in the order their types are found, with no dependency sort and no BepInProcess
// check, unlike BepInEx's loader.
List<BaseUnityPlugin> plugins = args[2..].SelectMany(path => Assembly.LoadFrom(Path.GetFullPath(path)).GetTypes())
    .Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin)))
    .Select(type => (BaseUnityPlugin)manager.AddComponent(type)).ToList();

JsonNode profile = JsonNode.Parse(File.ReadAllText(args[0]))!;
LocalizationManager.Instance.Culture = (string)profile["culture"]!;
foreach ((string key, JsonNode? text) in profile["locale"]?.AsObject() ?? [])
{
    LocalizationManager.Instance.Strings[key] = (string)text!;
}

Inventory inventory = new Inventory();
foreach (JsonNode? item in profile["items"]!.AsArray())
{
    inventory.Items.Add(new Item { TemplateId = (string)item!["template"]!, Area = Enum.Parse<EPlayerItems>((string)item["area"]!), StackObjectsCount = (int?)item["count"] ?? 1 });
}

QuestController controller = new QuestController
{
    Quests = new QuestCollection(),
    FromServer = (bool?)profile["fromServer"] ?? false,
    Profile = new Profile { Inventory = inventory },
    InventoryController = new InventoryController { Inventory = inventory },
};
Dictionary<string, ConditionProgressChecker> checkers = new Dictionary<string, ConditionProgressChecker>();
foreach (JsonNode? node in profile["quests"]!.AsArray())
{
    Quest quest = new Quest { Id = (string)node!["id"]!, TraderId = (string)node["trader"]!, QuestStatus = Enum.Parse<EQuestStatus>((string)node["status"]!) };
    foreach (JsonNode? conditionNode in node["conditions"]!.AsArray())
    {
        ConditionItem condition = (string?)conditionNode!["type"] switch
        {
            "HandoverItem" => new ConditionHandoverItem(),
            "WeaponAssembly" => new ConditionWeaponAssembly(),
            _ => new ConditionItem(),
        };
        condition.id = (string)conditionNode["id"]!;
        condition.value = (double)conditionNode["value"]!;
        condition.target = conditionNode["target"]?.AsArray().Select(id => (string)id!).ToArray();
        condition.visibilityConditions = conditionNode["visibleAfter"]?.AsArray().Select(id => (string)id!).ToArray() ?? [];
        quest.ProgressCheckers[condition] = checkers[condition.id] = new ConditionProgressChecker { CurrentValue = (double?)conditionNode["progress"] ?? 0 };
    }

    controller.Quests.Add(quest);
}

// The trader screen: a portrait and a task list per trader.
Sprite blank = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
GameObject Child(GameObject parent, string name, params Type[] components)
{
    GameObject child = new GameObject(name, components);
    child.transform.SetParent(parent.transform, false);
    return child;
}

GameObject screen = new GameObject("TradingScreen");
GameObject rowTemplate = new GameObject("QuestListItem");
QuestListItem rowItem = rowTemplate.AddComponent<QuestListItem>();
rowItem._status = Child(rowTemplate, "Status", typeof(Text)).GetComponent<Text>();
rowItem._lockedIcon = Child(rowTemplate, "LockedIcon", typeof(Image));
Child(rowTemplate, UiFixesIcons.Row, typeof(Image));
List<(TraderInfo Trader, TraderAvatar Avatar, QuestsListView List)> traders = new List<(TraderInfo, TraderAvatar, QuestsListView)>();
foreach (JsonNode? node in profile["traders"]!.AsArray())
{
    TraderInfo trader = new TraderInfo { Id = (string)node!["id"]!, Available = (bool)node["available"]! };
    TraderAvatar avatar = Child(screen, "TraderAvatar " + trader.Id).AddComponent<TraderAvatar>();
    GameObject icons = Child(avatar.gameObject, "Icons");
    avatar._availableToStartQuestsIcon = Child(icons, "AvailableToStartQuests", typeof(Image), typeof(HoverTooltipArea));
    avatar._availableToStartQuestsIcon.GetComponent<Image>().sprite = blank;
    avatar._availableToStartQuestsIcon.GetComponent<Image>().type = Image.Type.Sliced;
    Child(avatar._availableToStartQuestsIcon, "Checkmark", typeof(Image)).GetComponent<Image>().sprite = blank;
    Child(icons, UiFixesIcons.Portrait, typeof(Image));
    avatar.Show(trader, controller);
    QuestsListView list = Child(screen, "QuestsListView " + trader.Id).AddComponent<QuestsListView>();
    list.Show(controller, controller.Quests.GetQuests(trader.Id), rowItem);
    traders.Add((trader, avatar, list));
}

string Shows(Transform? icon) => icon is null ? "no icon" : icon.gameObject.activeSelf ? $"icon on \"{icon.GetComponent<HoverTooltipArea>()?.Text}\"" : "icon off";
string Other(Transform parent, string name) => parent.Find(name).gameObject.activeSelf ? "other icon on" : "other icon off";
void Frame()
{
    Engine.RunFrame();
    Console.WriteLine("--- frame");
    foreach ((TraderInfo trader, TraderAvatar avatar, QuestsListView list) in traders)
    {
        Transform icons = avatar.transform.Find("Icons");
        Console.WriteLine($"portrait {trader.Id}: {Shows(icons.Find("AvailableToHandoverQuests"))}; {Other(icons, UiFixesIcons.Portrait)}");
        foreach (QuestListItem row in list.GetComponentsInChildren<QuestListItem>(true))
        {
            Console.WriteLine($"row {row.Quest.Id}: {Shows(row._status.transform.Find("TurnInIcon"))}; status {(row._status.enabled ? "on" : "off")} '{row._status.text}'; {Other(row.transform, UiFixesIcons.Row)}");
        }
    }
}

Frame();
for (string? line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    string rest = words.Length > 1 ? words[1] : "";
    string[] arguments = rest.Split(' ');
    string[] setting = rest.Split('=');
    switch (words.FirstOrDefault())
    {
        case "add":
            controller.InventoryController.AddItem(arguments[0], Enum.Parse<EPlayerItems>(arguments[1]));
            break;
        case "remove":
            controller.InventoryController.RemoveItem(rest);
            break;
        case "set":
            plugins.SelectMany(plugin => plugin.Config.Entries).First(entry => entry.Key == setting[0].Trim()).SetSerialized(setting[1].Trim(), true);
            break;
        case "progress":
            checkers[arguments[0]].CurrentValue = double.Parse(arguments[1]);
            break;
        case "update":
            traders.ForEach(trader => trader.Avatar.UpdateConditionalStatus());
            screen.GetComponentsInChildren<QuestListItem>(true).ToList().ForEach(row => row.UpdateView());
            break;
        default:
            Console.WriteLine($"unknown command: {line}");
            continue;
    }

    Frame();
}

// Closing the screen destroys it, as the game does.
UnityEngine.Object.Destroy(screen);
return 0;

/// <summary>The names of another mod's own hand-in icons, which it places beside the game's.</summary>
internal static class UiFixesIcons
{
    internal const string Row = "AvailableHandInIcon";
    internal const string Portrait = "AvailableHandInQuests";
}
