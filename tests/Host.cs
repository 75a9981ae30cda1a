using System.IO;
using System.Linq;
using FastBuy;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The Harmony patches and the mod's statics are process-wide: tests run one at a time, and the world and
// the plugin are made once, in a folder of their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public const string E = "<Keyboard>/e", Shift = "<Keyboard>/leftShift";
    static readonly StringWriter Out = new StringWriter();
    public static readonly string LoadLog;

    static Host()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("fastbuy").FullName);
        System.Console.SetOut(Out);
        World.Build();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        LoadLog = Log();
    }

    public static GameObject Menu { get { return World.Menu; } }
    public static FastBuyer Buyer { get { return FastBuyer.Instance; } }
    public static int Owned { get { return Player.LocalPlayer.Inventory._ownedBaits.Sum(); } }

    /// <summary>A new press: the defaults, nothing owned, the wallet, and the vendor of that price looked at.</summary>
    public static BaitPurchasable Start(int money, int price, bool free = false)
    {
        World.LookAt(null);
        Time.Run(61);
        Buyer.Enabled.Value = true;
        Buyer.BulkAmount.Value = 10;
        Buyer.LogSteps.Value = false;
        MoneyManager.Instance.IsServerInitialized = true;
        World.SetMoney(money);
        var owned = Player.LocalPlayer.Inventory._ownedBaits;
        for (int i = 0; i < owned.Count; i++) owned[i] = 0;
        var vendor = World.Vendor(price, free);
        World.LookAt(vendor);
        Time.Run(1);
        Log();
        return vendor;
    }

    /// <summary>Holds the keys for that long, then lets go of them.</summary>
    public static void Hold(float seconds, params string[] keys)
    {
        foreach (var key in keys) InputSystem.Press(key);
        Time.Run((int)(seconds * 60));
        foreach (var key in keys) InputSystem.Release(key);
        Time.Run(1);
    }

    /// <summary>What was printed since the last call.</summary>
    public static string Log()
    {
        var text = Out.ToString();
        Out.GetStringBuilder().Clear();
        return text;
    }

    public static int Count(string text, string part) { return text.Split(part).Length - 1; }
}
