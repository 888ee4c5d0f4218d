// The host's part: loads the plug-in as the mod loader does, places stations around a player,
// applies each "Section:Key=value" argument as a settings editor in the game would, and prints what
// the plug-in made of it.
using System;
using System.Collections.Generic;
using UnityEngine;

var plugin = new GameObject("BepInEx_Manager").AddComponent<ExtendedCraftingRange>();
var player = new GameObject("Player").AddComponent<Player>();
var stations = new List<CraftingStation>();
string[] names = { "$piece_workbench", "$piece_stonecutter", "$piece_forge", "$piece_artisanstation", "$piece_blackforge", "$piece_cauldron" };
for (int i = 0; i < names.Length; i++) stations.Add(Host.Place(names[i], new Vector3(4f * i, 0f, 6f)));
CraftingStation.UpdateKnownStationsInRange(player);
Print();

foreach (string arg in args)
{
    int colon = arg.IndexOf(':'), equals = arg.IndexOf('=');
    plugin.Config[arg.Substring(0, colon), arg.Substring(colon + 1, equals - colon - 1)].SetSerializedValue(arg.Substring(equals + 1));
    Console.WriteLine(arg);
    Print();
}

void Print()
{
    foreach (var station in stations)
    {
        Console.WriteLine($"{station.m_name}: build range {station.GetStationBuildRange()}, spawn block range {station.m_discoverRange}, " +
            $"marker {station.m_areaMarker.GetComponent<CircleProjector>().m_radius}, usable without roof {station.CheckUsable(player, false)}");
    }
}

public static class Host
{
    /// <summary>Places a station at base build range 20 and spawn-block range 10, needing a roof, with an
    /// area marker, and starts it as the engine does before the first frame.</summary>
    public static CraftingStation Place(string name, Vector3 position = default)
    {
        var station = new GameObject(name).AddComponent<CraftingStation>();
        station.transform.position = position;
        station.m_name = name;
        station.m_rangeBuild = 20f;
        station.m_discoverRange = 10f;
        station.m_craftRequireRoof = true;
        station.m_areaMarker = new GameObject("AreaMarker");
        station.m_areaMarker.AddComponent<CircleProjector>();
        station.Start();
        return station;
    }
}
