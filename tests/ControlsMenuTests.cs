/*
 * These tests check the mod's row in the game's controls menu: which column it joins and how it is
 * wired into up, down and right navigation. They check that reopening the menu adds no second row,
 * and that a rebind shows, takes effect, is saved and reloaded, touches no game row, and survives
 * a malformed file. They also check that the row's label follows the selected language, falling
 * back to English.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using FastBuy;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

public class ControlsMenuTests
{
    /// <summary>
    /// Opening the menu and running two frames lets the menu build its rows. The rows of the given
    /// column are then returned in order.
    /// </summary>
    static Transform[] Rows(GameObject menu, int column)
    {
        menu.SetActive(true);
        Time.Run(2);
        return menu.transform.Cast<Transform>().ElementAt(column).Cast<Transform>().ToArray();
    }

    static string Label(Transform row) { return row.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text; }

    [Fact]
    public void TheModsRowStandsLastInTheShorterColumnAndInItsNavigation()
    {
        var rows = Rows(Host.Menu, 1);
        // Column 1 has the fewest rows, so the mod's row goes last in it.
        Assert.Equal(new[] { "Jump", "Inventory", "FastBuy_BuyTimesTen" }, rows.Select(r => r.name));
        var above = rows[1].GetComponentsInChildren<Selectable>(true);
        var mod = rows[2].GetComponentsInChildren<Selectable>(true);
        var first = rows[0].GetComponentsInChildren<Selectable>(true);
        Assert.Equal("Buy in Bulk", Label(rows[2]));
        Assert.Equal(new[] { "leftShift", "dpad/down" }, rows[2].GetComponentsInChildren<RebindActionUI>(true).Select(u => u.bindingText.text));
        // Each of the row's two entries, keyboard and gamepad, links up to the row above. Down
        // from the mod's row wraps back to the first row.
        for (int i = 0; i < 2; i++)
        {
            Assert.Same(mod[i], above[i].navigation.selectOnDown);
            Assert.Same(above[i], mod[i].navigation.selectOnUp);
            Assert.Same(first[i], mod[i].navigation.selectOnDown);
            Assert.Same(mod[i], first[i].navigation.selectOnUp);
        }
        Assert.Same(mod[1], mod[0].navigation.selectOnRight);

        Host.Menu.SetActive(false);
        // Closing and reopening keeps three rows and a single FastBuyRow.
        Assert.Equal(3, Rows(Host.Menu, 1).Length);
        Assert.Single(Host.Menu.transform.GetComponentsInChildren<FastBuyRow>(true));
    }

    [Fact]
    public void OnATieTheRowStaysInItsOwnColumnAndAnEmptyColumnIsPassedOver()
    {
        // The columns have 2, 0 and 2 rows. The empty one is passed over, and on the tie the row
        // joins column 0, its own column.
        var menu = World.BuildMenu(new[] { "ChangeBait", "Cast" }, new string[0], new[] { "Jump", "Inventory" });
        Assert.Equal(new[] { "ChangeBait", "Cast", "FastBuy_BuyTimesTen" }, Rows(menu, 0).Select(r => r.name));
    }

    [Fact]
    public void ARebindIsShownUsedAndSavedAndOnlyTheModsOwn()
    {
        var entry = Rows(Host.Menu, 1)[2].GetComponentInChildren<RebindActionUI>(true);
        var config = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
        entry.StartInteractiveRebind();
        // The pending rebind consumes this press, so leftCtrl becomes the override and the config
        // file is written.
        InputSystem.Press("<Keyboard>/leftCtrl");
        Assert.Equal("leftCtrl", entry.bindingText.text);
        Assert.Contains("leftCtrl", File.ReadAllText(config));
        var saved = File.ReadAllText(config);
        // Rebinding the Jump row leaves the config file byte for byte the same.
        Rows(Host.Menu, 1)[0].GetComponentInChildren<RebindActionUI>(true).StartInteractiveRebind();
        InputSystem.Press("<Keyboard>/j");
        Assert.Equal(saved, File.ReadAllText(config));

        Host.Start(1000, 10);
        // Holding leftCtrl now buys 10, and the hover hint names that key.
        Host.Hold(0.1f, "<Keyboard>/leftCtrl", Host.E);
        Assert.Equal(10, Host.Owned);
        Assert.Contains("name=\"leftCtrl\"> ×10", Purchasable.HoverText);
        // A fresh ModInput built from the saved file shows the override again.
        var restarted = new ModInput(new ConfigFile(config).Bind("Controls", "BindingOverrides", "", ""));
        Assert.Equal("leftCtrl | dpad/down", restarted.Bulk.GetBindingDisplayString());
        // This rebinds the bulk entry back to leftShift.
        entry.StartInteractiveRebind();
        InputSystem.Press(Host.Shift);

        // The saved value here is not valid JSON. It is logged and skipped, and the default
        // bindings stay.
        File.WriteAllText(Path.Combine("BepInEx", "bad.cfg"), "[Controls]\nBindingOverrides = {oops\n");
        var bad = new ModInput(new ConfigFile(Path.Combine("BepInEx", "bad.cfg")).Bind("Controls", "BindingOverrides", "", ""));
        Assert.Contains("Ignoring invalid saved bindings", Host.Log());
        Assert.Equal("leftShift | dpad/down", bad.Bulk.GetBindingDisplayString());
    }

    [Fact]
    public void TheRowFollowsTheGamesLanguageAndFallsBackToEnglish()
    {
        var rows = Rows(Host.Menu, 1);
        LocalizationSettings.SelectedLocale = "de";
        Assert.Equal("Springen", Label(rows[0]));
        Assert.Equal("Mehrere kaufen", Label(rows[2]));
        // French has no text for the row, so the label falls back to English.
        LocalizationSettings.SelectedLocale = "fr";
        Assert.Equal("Buy in Bulk", Label(rows[2]));
        LocalizationSettings.SelectedLocale = "en";
        Assert.Equal("Jump", Label(rows[0]));
    }
}
