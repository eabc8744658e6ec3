/*
 * The Durak table prefab, as the prefab asset would hold it: an inactive object the room host
 * clones for each Durak room: the table, its feed and its HUD (F2) with the placeholder font, the
 * follower that keeps it on the club's table spot, and its 3D view (DurakView).
 */
using Durak.Net.Table;
using FishNet.Object;
using Platform.Net.Seats;
using Platform.View;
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
            prefab.AddComponent<TableSpotFollower>();
            DurakView.AddTo(prefab);
            return prefab;
        }
    }
}
