/*
 * Checks that loading the plug-in binds settings for five stations and patches five
 * CraftingStation methods under one Harmony owner. Each test then places stations with Host.Place,
 * at base build range 20 and spawn-block range 10, and checks what the patches make of them.
 * Settings are changed through Set, the same text path a settings editor uses, so a change goes
 * through the entry's clamp and its SettingChanged event. Expected values are the base times the
 * multiplier, which defaults to 2; the cauldron, which has no section, keeps its base.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plug-in's settings and Harmony's patches are process-wide, so it is loaded once, here, as the
// mod loader does, and a test that changes a setting puts it back.
public class ExtendedCraftingRangeTests
{
    private static readonly ExtendedCraftingRange Plugin;
    private static readonly Player Player = new GameObject("Player").AddComponent<Player>();

    /// <summary>
    /// AddComponent runs the component's Awake, so the plug-in loads here once per process, before
    /// any test reads Plugin.
    /// </summary>
    static ExtendedCraftingRangeTests()
    {
        Plugin = new GameObject("BepInEx_Manager").AddComponent<ExtendedCraftingRange>();
    }

    private static readonly string[] Sections = { "Workbench Settings", "Stonecutter Settings", "Forge Settings", "Artisan Table Settings", "Black Forge Settings" };
    private static readonly string[] Names = { "$piece_workbench", "$piece_stonecutter", "$piece_forge", "$piece_artisanstation", "$piece_blackforge" };

    /// <summary>
    /// Parses value as the entry's type in the invariant culture; a section or key that was never
    /// bound throws KeyNotFoundException.
    /// </summary>
    private static void Set(string section, string key, string value) => Plugin.Config[section, key].SetSerializedValue(value);

    private static float Marker(CraftingStation station) => station.m_areaMarker.GetComponent<CircleProjector>().m_radius;

    [Fact]
    public void LoadingBindsTheSettingsAndAppliesThePatches()
    {
        foreach (string section in Sections)
        {
            // Each cast throws if the entry was bound with another type, so these lines also pin
            // the type of each setting.
            Assert.Equal(2f, ((ConfigEntry<float>)Plugin.Config[section, "Build Range Multiplier"]).Value);
            Assert.False(((ConfigEntry<bool>)Plugin.Config[section, "Roof Requirement"]).Value);
        }
        Assert.Equal(2f, ((ConfigEntry<float>)Plugin.Config["Workbench Settings", "Spawnblock Range Multiplier"]).Value);
        // One owner id on every patched method shows that all five patches come from this
        // plug-in's Harmony instance.
        foreach (string method in new[] { "Start", "GetStationBuildRange", "CheckUsable", "ShowAreaMarker", "UpdateKnownStationsInRange" })
        {
            Assert.Contains("jalribex.extendedcraftingradius", Harmony.GetPatchInfo(AccessTools.Method(typeof(CraftingStation), method)).Owners);
        }
    }

    [Fact]
    public void EachStationsBuildRangeIsScaledByItsOwnMultiplierOnly()
    {
        try
        {
            // Multipliers 1 to 5 in order, so station i expects 20 × (i + 1): 20 for the workbench
            // up to 100 for the black forge.
            for (int i = 0; i < Sections.Length; i++) Set(Sections[i], "Build Range Multiplier", (i + 1).ToString());
            for (int i = 0; i < Names.Length; i++) Assert.Equal(20f * (i + 1), Host.Place(Names[i]).GetStationBuildRange());
            // The cauldron has no section, so its range stays at the base of 20.
            Assert.Equal(20f, Host.Place("$piece_cauldron").GetStationBuildRange());
        }
        finally
        {
            // Puts back the default of 2 so that later tests see the defaults.
            foreach (string section in Sections) Set(section, "Build Range Multiplier", "2");
        }
    }

    [Fact]
    public void WorkbenchSpawnBlockRangeIsScaledFromTheBaseRecordedAtStart()
    {
        var workbench = Host.Place("$piece_workbench");
        // A second Start must not scale again: 20 is base 10 × 2, not 40, so the range is taken
        // from the base recorded at the first start.
        workbench.Start();
        Assert.Equal(20f, workbench.m_discoverRange);
        // Only the workbench has a spawn-block multiplier, so the forge keeps its 10.
        Assert.Equal(10f, Host.Place("$piece_forge").m_discoverRange);
    }

    [Fact]
    public void SettingsChangeRescalesAStartedWorkbenchFromItsBase()
    {
        var workbench = Host.Place("$piece_workbench");
        try
        {
            // The change must reach a station that was already started, without a new Start: 20 ×
            // 3 = 60 for both the range and the marker radius.
            Set("Workbench Settings", "Build Range Multiplier", "3");
            Assert.Equal(60f, workbench.GetStationBuildRange());
            Assert.Equal(60f, Marker(workbench));
            // 10 × 3 = 30, worked out from the recorded base and not from the 20 already scaled.
            Set("Workbench Settings", "Spawnblock Range Multiplier", "3");
            Assert.Equal(30f, workbench.m_discoverRange);
        }
        finally
        {
            Set("Workbench Settings", "Build Range Multiplier", "2");
            Set("Workbench Settings", "Spawnblock Range Multiplier", "2");
        }
    }

    [Fact]
    public void RoofNeedIsDroppedWhileTheSettingIsOffAndComesBackWhileItIsOn()
    {
        // Roof Requirement defaults to false, and the stub's CheckUsable returns true only when no
        // roof is needed.
        foreach (string name in Names) Assert.True(Host.Place(name).CheckUsable(Player, false));
        // The cauldron is not covered by the patch, so it still needs the roof that the stub world
        // never provides.
        Assert.False(Host.Place("$piece_cauldron").CheckUsable(Player, false));

        var forge = Host.Place("$piece_forge");
        try
        {
            Assert.True(forge.CheckUsable(Player, false));
            Set("Forge Settings", "Roof Requirement", "true");
            Assert.False(forge.CheckUsable(Player, false));
        }
        finally
        {
            Set("Forge Settings", "Roof Requirement", "false");
        }
        // Restoring the setting must drop the roof need again for this same station.
        Assert.True(forge.CheckUsable(Player, false));
    }

    [Fact]
    public void RangeCircleIsSizedOnShowAreaMarkerAndOnUpdateKnownStationsInRange()
    {
        var shown = Host.Place("$piece_forge");
        // ShowAreaMarker's stub body is empty, so the radius of 40 (20 × 2) can only come from the
        // patch.
        shown.ShowAreaMarker();
        Assert.Equal(40f, Marker(shown));

        var known = Host.Place("$piece_stonecutter");
        // Also an empty stub; the stonecutter placed at the origin must get its circle sized to 40
        // through the patch.
        CraftingStation.UpdateKnownStationsInRange(Player);
        Assert.Equal(40f, Marker(known));
    }
}
