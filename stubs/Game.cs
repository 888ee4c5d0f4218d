// Stand-in for the game's classes that the plug-in patches and reads; the game itself is not rebuilt.
// Harmony patches this CraftingStation for real.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IMonoUpdater { }

public class Player : MonoBehaviour { }

public class CircleProjector : MonoBehaviour
{
    public float m_radius;
}

// The patched methods are kept out of line so that a caller never skips Harmony's patch.
public class CraftingStation : MonoBehaviour, IMonoUpdater
{
    public static List<IMonoUpdater> Instances = new List<IMonoUpdater>();

    public string m_name = "";
    public float m_rangeBuild = 10f;
    public float m_discoverRange = 4f;
    public bool m_craftRequireRoof = true;
    public GameObject m_areaMarker;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (!Instances.Contains(this)) Instances.Add(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetStationBuildRange()
    {
        return m_rangeBuild;
    }

    // No station of the stand-in world stands under a roof.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckUsable(Player player, bool showMessage)
    {
        return !m_craftRequireRoof;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowAreaMarker() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateKnownStationsInRange(Player player) { }

    public static void FindStationsInRange(string name, Vector3 point, float range, List<CraftingStation> stations)
    {
        foreach (IMonoUpdater updater in Instances)
        {
            if (updater is CraftingStation station && station.m_name == name &&
                Vector3.Distance(station.transform.position, point) < range)
            {
                stations.Add(station);
            }
        }
    }
}
