/*
 * Widens the build radius of five kinds of crafting station and the workbench spawn-blocking
 * radius, and lets each kind drop its roof need, all driven by config values. Awake binds the
 * settings and applies the nested Harmony patches. The Start postfix records each workbench's base
 * ranges, and the GetStationBuildRange postfix scales build range on every read. Base values are
 * kept in static dictionaries keyed by station instance, so a changed multiplier is applied to the
 * base and never on top of an earlier result. Every setting change reruns UpdateAllStations, and
 * the marker patches redraw the radius circle from the scaled range.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

[BepInPlugin("jalribex.extendedcraftingrange", "Extended Crafting Range", "1.0.0")]
public class ExtendedCraftingRange : BaseUnityPlugin
{
    // Configuration options
    private static ConfigEntry<float> workbenchRangeMultiplier;
    /// <summary>
    /// Unlike the build multipliers, which are applied on read, this one is multiplied straight
    /// into the workbench's discover range field, so it depends on the stored base in
    /// originalWorkbenchDiscover.
    /// </summary>
    private static ConfigEntry<float> workbenchDiscoverRangeMultiplier;
    private static ConfigEntry<float> stonecutterRangeMultiplier;
    private static ConfigEntry<float> forgeRangeMultiplier;
    private static ConfigEntry<float> artisanTableRangeMultiplier;
    private static ConfigEntry<float> blackForgeRangeMultiplier;
    /// <summary>
    /// When false, which is the default, the matching station is made usable without a roof; when
    /// true it keeps the roof need it had when first checked.
    /// </summary>
    private static ConfigEntry<bool> workbenchRoofRequirement;
    private static ConfigEntry<bool> stonecutterRoofRequirement;
    private static ConfigEntry<bool> forgeRoofRequirement;
    private static ConfigEntry<bool> artisanTableRoofRequirement;
    private static ConfigEntry<bool> blackForgeRoofRequirement;

    /// <summary>
    /// Entries are bound before PatchAll, so the patches never run while the static entries are
    /// still null.
    /// </summary>
    void Awake()
    {
        // Initialize configuration
        workbenchRangeMultiplier = Config.Bind("Workbench Settings", "Build Range Multiplier", 2.0f, 
            new ConfigDescription("Multiplier for workbench build radius (1x - 5x)", 
            new AcceptableValueRange<float>(1.0f, 5.0f)));
        
        // Shares the "Workbench Settings" section with the build multiplier under a different key;
        // the range limits values to 1.0–5.0, with 2.0 as the default.
        workbenchDiscoverRangeMultiplier = Config.Bind("Workbench Settings", "Spawnblock Range Multiplier", 2.0f, 
            new ConfigDescription("Multiplier for the spawn blocking radius (1x - 5x)", 
            new AcceptableValueRange<float>(1.0f, 5.0f)));
        
        stonecutterRangeMultiplier = Config.Bind("Stonecutter Settings", "Build Range Multiplier", 2.0f, 
            new ConfigDescription("Multiplier for stonecutter build radius (1x - 5x)", 
            new AcceptableValueRange<float>(1.0f, 5.0f)));
        
        forgeRangeMultiplier = Config.Bind("Forge Settings", "Build Range Multiplier", 2.0f, 
            new ConfigDescription("Multiplier for forge build radius (1x - 5x)", 
            new AcceptableValueRange<float>(1.0f, 5.0f)));
        
        artisanTableRangeMultiplier = Config.Bind("Artisan Table Settings", "Build Range Multiplier", 2.0f, 
            new ConfigDescription("Multiplier for artisan table build radius (1x - 5x)", 
            new AcceptableValueRange<float>(1.0f, 5.0f)));
        
        blackForgeRangeMultiplier = Config.Bind("Black Forge Settings", "Build Range Multiplier", 2.0f, 
            new ConfigDescription("Multiplier for black forge build radius (1x - 5x)", 
            new AcceptableValueRange<float>(1.0f, 5.0f)));

        workbenchRoofRequirement = Config.Bind("Workbench Settings", "Roof Requirement", false,
            "Disable to allow the workbench to function without a roof");
        
        stonecutterRoofRequirement = Config.Bind("Stonecutter Settings", "Roof Requirement", false,
            "Disable to allow the stonecutter to function without a roof");
        
        forgeRoofRequirement = Config.Bind("Forge Settings", "Roof Requirement", false,
            "Disable to allow the forge to function without a roof");
        
        artisanTableRoofRequirement = Config.Bind("Artisan Table Settings", "Roof Requirement", false,
            "Disable to allow the artisan table to function without a roof");
        
        blackForgeRoofRequirement = Config.Bind("Black Forge Settings", "Roof Requirement", false,
            "Disable to allow the black forge to function without a roof");

        // Force reload of all crafting stations when config changes
        workbenchRangeMultiplier.SettingChanged += OnConfigChanged;
        // All eleven entries get the same handler, so any one change refreshes every station at
        // once.
        workbenchDiscoverRangeMultiplier.SettingChanged += OnConfigChanged;
        stonecutterRangeMultiplier.SettingChanged += OnConfigChanged;
        forgeRangeMultiplier.SettingChanged += OnConfigChanged;
        artisanTableRangeMultiplier.SettingChanged += OnConfigChanged;
        blackForgeRangeMultiplier.SettingChanged += OnConfigChanged;

        workbenchRoofRequirement.SettingChanged += OnConfigChanged;
        stonecutterRoofRequirement.SettingChanged += OnConfigChanged;
        forgeRoofRequirement.SettingChanged += OnConfigChanged;
        artisanTableRoofRequirement.SettingChanged += OnConfigChanged;
        blackForgeRoofRequirement.SettingChanged += OnConfigChanged;

        // Apply Harmony patches
        var harmony = new Harmony("jalribex.extendedcraftingradius");
        // PatchAll picks up the nested classes marked HarmonyPatch; their static hooks read the
        // static config entries above.
        harmony.PatchAll();
    }

    /// <summary>
    /// BepInEx raises SettingChanged whenever an entry's value changes while the game runs.
    /// </summary>
    private void OnConfigChanged(object sender, System.EventArgs e)
    {
        UpdateAllStations();
    }

    /// <summary>
    /// Applies the current settings to stations that are already running, since Start ran only once
    /// for them.
    /// </summary>
    private void UpdateAllStations()
    {
        // Instances holds IMonoUpdater values, so each one is cast, and anything that is not a
        // CraftingStation is skipped.
        foreach (IMonoUpdater updater in CraftingStation.Instances)
        {
            CraftingStation station = updater as CraftingStation;
            if (station == null) continue;

            // Only workbenches have stored bases; the other kinds need no field change because
            // their multiplier is applied on read.
            if (station.m_name == "$piece_workbench")
            {
                // Update build radius
                if (originalWorkbenchBuild.TryGetValue(station, out float origBuild))
                {
                    // Keep the base, as Start does: the GetStationBuildRange postfix applies the
                    // multiplier on read.
                    station.m_rangeBuild = origBuild;
                }
                
                // Update discover radius
                if (originalWorkbenchDiscover.TryGetValue(station, out float origDiscover))
                {
                    // Computed from the stored base, not the current field: with a base of 10,
                    // going from 2x to 3x gives 30, not 20 × 3 = 60.
                    station.m_discoverRange = origDiscover * workbenchDiscoverRangeMultiplier.Value;
                }
            }

            // Refresh visual radius indicator
            if (station.m_areaMarker)
            {
                // Covers every station kind, since GetStationBuildRange already returns the scaled
                // radius for each of the five names.
                var circleProjector = station.m_areaMarker.GetComponent<CircleProjector>();
                if (circleProjector) circleProjector.m_radius = station.GetStationBuildRange();
            }
        }
    }

    // Store original range values
    private static Dictionary<CraftingStation, float> originalWorkbenchBuild = new Dictionary<CraftingStation, float>();
    /// <summary>
    /// Keyed by station instance and filled once per workbench in the Start postfix, then read back
    /// by UpdateAllStations.
    /// </summary>
    private static Dictionary<CraftingStation, float> originalWorkbenchDiscover = new Dictionary<CraftingStation, float>();
    /// <summary>
    /// Filled lazily by the CheckUsable prefix for any station, so that switching a setting back on
    /// can restore the station's own need.
    /// </summary>
    private static Dictionary<CraftingStation, bool> originalRoofRequirement = new Dictionary<CraftingStation, bool>();

    [HarmonyPatch(typeof(CraftingStation), "Start")]
    public static class Patch_CraftingStationStart
    {
        /// <summary>
        /// Runs after the game's Start, so the fields hold the station's own values when they are
        /// first read.
        /// </summary>
        static void Postfix(CraftingStation __instance)
        {
            if (__instance.m_name == "$piece_workbench")
            {
                // The ContainsKey guards record only the first value seen, so if Start runs again
                // on the same instance, an already scaled discover range is not stored as the
                // base.
                if (!originalWorkbenchBuild.ContainsKey(__instance))
                {
                    originalWorkbenchBuild[__instance] = __instance.m_rangeBuild;
                }
                if (!originalWorkbenchDiscover.ContainsKey(__instance))
                {
                    originalWorkbenchDiscover[__instance] = __instance.m_discoverRange;
                }

                // Apply initial values
                __instance.m_rangeBuild = originalWorkbenchBuild[__instance];
                // Example: a stored discover range of 10 with the default 2.0 leaves the field at
                // 20.
                __instance.m_discoverRange = originalWorkbenchDiscover[__instance] * workbenchDiscoverRangeMultiplier.Value;
            }
        }
    }

    [HarmonyPatch(typeof(CraftingStation), "GetStationBuildRange")]
    public static class Patch_GetStationBuildRange
    {
        /// <summary>
        /// Scales whatever the original method returned, so the field stays at its base and the
        /// multiplier never compounds: a result of 20 with the default 2.0 becomes 40. Stations
        /// with other names are returned unchanged.
        /// </summary>
        static void Postfix(CraftingStation __instance, ref float __result)
        {
            if (__instance.m_name == "$piece_workbench")
            {
                __result *= workbenchRangeMultiplier.Value;
            }
            else if (__instance.m_name == "$piece_stonecutter")
            {
                __result *= stonecutterRangeMultiplier.Value;
            }
            else if (__instance.m_name == "$piece_forge")
            {
                __result *= forgeRangeMultiplier.Value;
            }
            else if (__instance.m_name == "$piece_artisanstation")
            {
                __result *= artisanTableRangeMultiplier.Value;
            }
            else if (__instance.m_name == "$piece_blackforge")
            {
                __result *= blackForgeRangeMultiplier.Value;
            }
        }
    }

    // Patch to disable the roof requirement of crafting stations
    [HarmonyPatch(typeof(CraftingStation), "CheckUsable")]
    public static class Patch_DisableRoofRequirement
    {
        /// <summary>
        /// Runs before the usability check so the roof flag is already set when it is read: cleared
        /// while the station's setting is off, and the station's own need, recorded the first time it
        /// is seen, while the setting is on.
        /// </summary>
        static void Prefix(CraftingStation __instance)
        {
            // Must run before the flag is overwritten below, or a cleared flag would be recorded
            // as the station's own need.
            if (!originalRoofRequirement.ContainsKey(__instance))
            {
                originalRoofRequirement[__instance] = __instance.m_craftRequireRoof;
            }

            // Names outside these five fall to the else branch and get back their own recorded
            // value, so they are left as they were.
            if ((__instance.m_name == "$piece_workbench" && !workbenchRoofRequirement.Value) ||
                (__instance.m_name == "$piece_stonecutter" && !stonecutterRoofRequirement.Value) ||
                (__instance.m_name == "$piece_forge" && !forgeRoofRequirement.Value) ||
                (__instance.m_name == "$piece_artisanstation" && !artisanTableRoofRequirement.Value) ||
                (__instance.m_name == "$piece_blackforge" && !blackForgeRoofRequirement.Value))
            {
                __instance.m_craftRequireRoof = false;
            }
            else
            {
                // Restores the recorded value, which undoes an earlier clearing once the setting
                // is switched back on.
                __instance.m_craftRequireRoof = originalRoofRequirement[__instance];
            }
        }
    }

    // Patch for UpdateKnownStationsInRange to refresh the radius indicators of nearby stations
    [HarmonyPatch(typeof(CraftingStation), "UpdateKnownStationsInRange")]
    public static class Patch_UpdateKnownStationsInRange
    {
        /// <summary>
        /// Harmony binds this player argument to the patched method's parameter of the same name.
        /// </summary>
        static void Postfix(Player player)
        {
            // This is called when the player's known stations are updated
            Vector3 playerPos = player.transform.position;
            // One list gathers all five kinds, and 999 is used as the search radius, so stations
            // well outside build range are included too.
            List<CraftingStation> stationsInRange = new List<CraftingStation>();
            
            // Find crafting stations in a large radius to update their visuals
            CraftingStation.FindStationsInRange("$piece_workbench", playerPos, 999f, stationsInRange);
            CraftingStation.FindStationsInRange("$piece_stonecutter", playerPos, 999f, stationsInRange);
            CraftingStation.FindStationsInRange("$piece_forge", playerPos, 999f, stationsInRange);
            CraftingStation.FindStationsInRange("$piece_artisanstation", playerPos, 999f, stationsInRange);
            CraftingStation.FindStationsInRange("$piece_blackforge", playerPos, 999f, stationsInRange);
            
            // Sets each circle to the scaled range; without this, markers could still show the
            // radius from before a setting change.
            foreach (var station in stationsInRange)
            {
                if (station.m_areaMarker)
                {
                    var circleProjector = station.m_areaMarker.GetComponent<CircleProjector>();
                    if (circleProjector) circleProjector.m_radius = station.GetStationBuildRange();
                }
            }
        }
    }

    // Patch to update when area marker is shown
    [HarmonyPatch(typeof(CraftingStation), "ShowAreaMarker")]
    public static class Patch_ShowAreaMarker
    {
        /// <summary>
        /// As a prefix it sets the radius before the marker is shown, so the circle appears at the
        /// scaled size from the start.
        /// </summary>
        static void Prefix(CraftingStation __instance)
        {
            // Update circle projector radius before showing
            if (__instance.m_areaMarker)
            {
                var circleProjector = __instance.m_areaMarker.GetComponent<CircleProjector>();
                if (circleProjector)
                {
                    circleProjector.m_radius = __instance.GetStationBuildRange();
                }
            }
        }
    }
}
