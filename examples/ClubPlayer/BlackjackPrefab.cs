/*
 * The Blackjack table prefab, as the prefab asset would hold it: an inactive object the room host
 * clones for each Blackjack room.
 */
using FishNet.Object;
using Platform.Net.Seats;
using UnityEngine;

namespace ClubPlayer
{
    public static class BlackjackPrefab
    {
        public static GameObject Build()
        {
            var prefab = new GameObject("BlackjackTable");
            prefab.SetActive(false);
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<TableNetwork>();
            return prefab;
        }
    }
}
