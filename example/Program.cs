// The start: does the host's part and no more. It builds the game's world from stubs/, loads the plugin
// as BepInEx would, then reads commands from standard input, one a line, and prints what the game shows.
using System;
using System.Globalization;
using System.Linq;
using FastBuy;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization.Settings;

World.Build();
// Adding the plugin to an active GameObject runs its Awake at once, so settings are bound and
// patches applied before the first frame. Time.Run(1) then lets every Update run once.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Time.Run(1);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Every command is one word and an optional argument. Further words are ignored, and blank
    // lines are skipped.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var arg = words.Length > 1 ? words[1] : "";
    // A bare key name gets the keyboard prefix: "e" becomes "<Keyboard>/e". An argument already
    // starting with "<", such as a gamepad path, is used as given.
    var path = arg.StartsWith("<") ? arg : "<Keyboard>/" + arg;
    // Each command runs one frame unless "wait" changes it. A press therefore counts as performed
    // in the frame that follows it.
    int frames = 1;
    switch (words[0])
    {
        case "money": World.SetMoney(int.Parse(arg)); break;
        case "vendor": World.LookAt(arg == "free" ? World.Vendor(0, true) : World.Vendor(int.Parse(arg))); break;
        case "away": World.LookAt(null); break;
        case "down": InputSystem.Press(path); break;
        case "up": InputSystem.Release(path); break;
        // Seconds become 60 frames each: "wait 0.5" runs 30 frames. The invariant culture makes
        // "0.5" parse the same whatever the system's number format.
        case "wait": frames = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) * 60); break;
        case "remote": World.Remote(int.Parse(arg)); break;
        case "menu": World.Menu.SetActive(true); break;
        case "close": World.Menu.SetActive(false); break;
        case "lang": LocalizationSettings.SelectedLocale = arg; break;
        case "hover": case "state": break;
        case "rebind":
            var row = World.Menu.transform.GetComponentInChildren<FastBuyRow>(true);
            // A null row means no FastBuyRow exists under the menu yet. Continue then skips both
            // the frame run and the printed state.
            if (row == null) { Console.WriteLine("Open the menu first"); continue; }
            // This arms the row's first entry, so the next "down" press is taken as its new
            // binding instead of being held.
            row.GetComponentsInChildren<RebindActionUI>(true)[0].StartInteractiveRebind();
            break;
        // Continue skips the frame run and the printed state, as for the missing row above.
        default: Console.WriteLine("Unknown command: " + words[0]); continue;
    }
    Time.Run(frames);
    if (words[0] == "hover") Console.WriteLine(Purchasable.HoverText ?? "(nothing hovered)");
    else if (words[0] == "menu")
        foreach (Transform column in World.Menu.transform)
        {
            Console.WriteLine(column.name + ":");
            foreach (Transform r in column)
                Console.WriteLine("  " + r.name + ": " + r.GetComponentInChildren<TextMeshProUGUI>(true).text + " | "
                    + string.Join(" | ", r.GetComponentsInChildren<RebindActionUI>(true).Select(u => u.bindingText.text)));
        }
    else Console.WriteLine("money " + MoneyManager.Money + string.Concat(GameInfo.Baits.Select((b, i) => " · " + b.name + " ×" + Player.LocalPlayer.Inventory._ownedBaits[i])));
}
