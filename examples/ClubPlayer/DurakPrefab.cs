/*
 * The Durak table prefab, as the prefab asset would hold it: an inactive object the room host
 * clones for each Durak room: the table, its feed and its HUD (F2) with the placeholder font.
 */
using Durak.Net.Table;
using FishNet.Object;
using Platform.Net.Seats;
using UnityEngine;

namespace ClubPlayer
{
    public static class DurakPrefab
    {
        public static GameObject Build()
        {
            var prefab = new GameObject("DurakTable");
            prefab.SetActive(false);
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<TableNetwork>();
            prefab.AddComponent<DurakTable>();
            prefab.AddComponent<DurakTableFeed>();
            prefab.AddComponent<DurakTableHud>().Set("_font", Boot.Font);
            return prefab;
        }
    }
}
