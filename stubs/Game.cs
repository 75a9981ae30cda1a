// Stand-in for the game itself: its own classes, in the global namespace as the mod calls them, and World,
// which builds what the game's scene holds: the host's wallet, the local player, bait vendors and the
// Controls menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class Interactable : NetworkBehaviour
{
    public virtual void Interact(Player player) { }
}

public class Purchasable : Interactable
{
    /// <summary>The hover text the game shows.</summary>
    public static string HoverText;

    protected string _item;
    protected int _customCost;
    protected bool _isFree;
    protected string _hoverString;

    internal void Describe() { _hoverString = _item + (_isFree ? " (free)" : " $" + _customCost); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hover() { HoverText = _hoverString; }
}

public class BaitPurchasable : Purchasable
{
    BaitInfo _bait;

    internal void Sell(BaitInfo bait, int cost, bool free)
    {
        _bait = bait;
        _item = bait.name;
        _customCost = cost;
        _isFree = free;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Interact(Player player)
    {
        if (_isFree) player.Inventory._ownedBaits[GameInfo.GetIndexOfBait(_bait) - 1]++;
        else if (MoneyManager.Money < _customCost) Console.WriteLine("[Game] Not enough money");
        else Server.Instance.BuyBait(player, _bait, _customCost);
    }
}

public class Server : NetworkBehaviour
{
    public static Server Instance;

    /// <summary>A client's call; it reaches the host's RPC logic.</summary>
    public void BuyBait(Player player, BaitInfo bait, int cost) { RpcLogic___BuyBait_2971340718(player, bait, cost); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void RpcLogic___BuyBait_2971340718(Player player, BaitInfo bait, int cost)
    {
        MoneyManager.Instance.Set(MoneyManager.Instance._money.Value - cost);
        player.Inventory._ownedBaits[GameInfo.GetIndexOfBait(bait) - 1]++;
    }
}

public class MoneyManager : NetworkBehaviour
{
    public static MoneyManager Instance;
    /// <summary>The wallet as this client last saw it.</summary>
    public static int Money;
    public readonly SyncVar<int> _money = new SyncVar<int>();

    /// <summary>The server sets the wallet, and it syncs to the client.</summary>
    internal void Set(int value) { _money.Value = value; Money = value; }
}

public class Player : NetworkBehaviour
{
    public static Player LocalPlayer;
    public readonly Inventory Inventory = new Inventory();
}

public class Inventory
{
    /// <summary>A count per bait, by the bait's index.</summary>
    public readonly List<int> _ownedBaits = new List<int>();
}

public class PlayerHolding : MonoBehaviour
{
    /// <summary>What the player looks at.</summary>
    internal Interactable _interactable;

    void Update()
    {
        var purchasable = _interactable as Purchasable;
        if (purchasable != null) { purchasable.Describe(); purchasable.Hover(); }
        else Purchasable.HoverText = null;
        if (_interactable != null && GameInfo.Input.actions.FindAction("PlayerPickUp").WasPerformedThisFrame())
            _interactable.Interact(GetComponent<Player>());
    }
}

public class BaitInfo : ScriptableObject { }

public static class GameInfo
{
    public static PlayerInput Input;
    public static readonly List<BaitInfo> Baits = new List<BaitInfo>();

    public static int GetIndexOfBait(BaitInfo bait) { return Baits.IndexOf(bait) + 1; }
}

public enum InputSchemeSelection { Switch }

public static class SpriteManager
{
    /// <summary>A sprite tag naming the control of the action's binding for the device last used.</summary>
    public static string InputToSpriteName(InputAction action, InputSchemeSelection scheme)
    {
        var path = action.bindings.Select(b => b.effectivePath).First(p => p.StartsWith(InputSystem.LastDevice));
        return "<sprite=\"" + scheme + "\" name=\"" + path.Substring(path.IndexOf('/') + 1) + "\">";
    }
}

public static class World
{
    /// <summary>The game's actions: name, English and German label, keyboard and gamepad control.</summary>
    static readonly string[][] Actions =
    {
        new[] { "PlayerPickUp", "Pick Up", "Aufheben", "e", "buttonSouth" },
        new[] { "Cast", "Cast", "Auswerfen", "f", "rightTrigger" },
        new[] { "ChangeBait", "Change Bait", "Köder wechseln", "q", "dpad/right" },
        new[] { "Jump", "Jump", "Springen", "space", "buttonNorth" },
        new[] { "Inventory", "Inventory", "Inventar", "tab", "start" },
    };

    static readonly Dictionary<int, (BaitPurchasable Vendor, BaitInfo Bait)> Vendors = new Dictionary<int, (BaitPurchasable, BaitInfo)>();

    /// <summary>The Controls menu, inactive until opened.</summary>
    public static GameObject Menu { get; private set; }

    public static void Build()
    {
        var map = new InputActionMap("Player");
        foreach (var a in Actions)
        {
            map.AddAction(a[0], InputActionType.Button);
            map.AddBinding(new InputBinding { id = Guid.NewGuid(), path = "<Keyboard>/" + a[3], groups = "Keyboard", action = a[0] });
            map.AddBinding(new InputBinding { id = Guid.NewGuid(), path = "<Gamepad>/" + a[4], groups = "Controller", action = a[0] });
        }
        map.Enable();
        var game = new GameObject("Game");
        GameInfo.Input = game.AddComponent<PlayerInput>();
        GameInfo.Input.actions = ScriptableObject.CreateInstance<InputActionAsset>();
        GameInfo.Input.actions.AddActionMap(map);
        MoneyManager.Instance = game.AddComponent<MoneyManager>();
        MoneyManager.Instance.IsServerInitialized = true;
        Server.Instance = game.AddComponent<Server>();
        var player = new GameObject("Player");
        Player.LocalPlayer = player.AddComponent<Player>();
        player.AddComponent<PlayerHolding>();
        Menu = BuildMenu(new[] { "PlayerPickUp", "Cast", "ChangeBait" }, new[] { "Jump", "Inventory" });
    }

    public static void SetMoney(int money) { MoneyManager.Instance.Set(money); }

    /// <summary>The vendor of that price (or the free one), made on first use.</summary>
    public static BaitPurchasable Vendor(int price, bool free = false)
    {
        var key = free ? -1 : price;
        if (!Vendors.ContainsKey(key))
        {
            var bait = ScriptableObject.CreateInstance<BaitInfo>();
            bait.name = "Bait " + (GameInfo.Baits.Count + 1);
            GameInfo.Baits.Add(bait);
            Player.LocalPlayer.Inventory._ownedBaits.Add(0);
            var vendor = new GameObject("Vendor " + bait.name).AddComponent<BaitPurchasable>();
            vendor.Sell(bait, price, free);
            Vendors[key] = (vendor, bait);
        }
        return Vendors[key].Vendor;
    }

    /// <summary>The local player looks at this, or at nothing.</summary>
    public static void LookAt(Interactable target) { Player.LocalPlayer.GetComponent<PlayerHolding>()._interactable = target; }

    /// <summary>Another client's purchase of the bait of that price, as it reaches the host.</summary>
    public static void Remote(int cost)
    {
        Vendor(cost);
        Server.Instance.BuyBait(Player.LocalPlayer, Vendors[cost].Bait, cost);
    }

    /// <summary>An inactive Controls menu: columns (each a LayoutGroup) of rows of the named actions.</summary>
    public static GameObject BuildMenu(params string[][] columns)
    {
        var menu = new GameObject("Controls");
        menu.SetActive(false);
        for (int c = 0; c < columns.Length; c++)
        {
            var column = Child(menu, "Column " + (c + 1));
            column.AddComponent<LayoutGroup>();
            var entries = columns[c].Select(name => AddRow(column, Actions.First(a => a[0] == name))).ToList();
            for (int r = 0; r < entries.Count; r++)
                for (int side = 0; side < 2; side++)
                    entries[r][side].navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnUp = entries[(r + entries.Count - 1) % entries.Count][side],
                        selectOnDown = entries[(r + 1) % entries.Count][side],
                        selectOnLeft = side == 1 ? entries[r][0] : null,
                        selectOnRight = side == 0 ? entries[r][1] : null,
                    };
        }
        return menu;
    }

    /// <summary>A row: a localized label, then a keyboard and a controller entry.</summary>
    static Selectable[] AddRow(GameObject column, string[] a)
    {
        var row = Child(column, a[0]);
        var label = Child(row, "Label").AddComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<LocalizeStringEvent>().Texts = new Dictionary<string, string> { { "en", a[1] }, { "de", a[2] } };
        var action = GameInfo.Input.actions.FindAction(a[0]);
        var reference = InputActionReference.Create(action);
        return new[] { "Keyboard", "Controller" }.Select(group =>
        {
            var entry = Child(row, group);
            var ui = entry.AddComponent<RebindActionUI>();
            ui.actionReference = reference;
            ui.bindingId = action.bindings.First(b => b.groups == group).id.ToString();
            ui.actionLabel = label;
            ui.bindingText = Child(entry, "Binding").AddComponent<TextMeshProUGUI>();
            ui.rebindOverlay = Child(entry, "Overlay");
            ui.rebindOverlay.SetActive(false);
            ui.rebindPrompt = Child(ui.rebindOverlay, "Prompt").AddComponent<TextMeshProUGUI>();
            return entry.AddComponent<Selectable>();
        }).ToArray();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
