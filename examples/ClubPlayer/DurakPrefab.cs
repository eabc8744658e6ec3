/*
 * The Durak table prefab, as the prefab asset would hold it: an inactive object the room host
 * clones for each Durak room.
 */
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
            return prefab;
        }
    }
}
