/*
 * The stand-alone Blackjack scene (`-- blackjack`), as its scene file would hold it: the object
 * "NetworkManager" with the transports, the transport router and the player's identity, a main
 * camera, and TableSpawner with the Blackjack table prefab, which it spawns when the server starts.
 * No lobby: the one table is in the scene every client joins.
 */
using Blackjack.Net.Launch;
using Blackjack.Net.Table;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting.Bayou;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using Platform.Net;
using UnityEngine;

namespace ClubPlayer
{
    public static class BlackjackScene
    {
        /// <summary>Builds the scene; the server starts on launch and the client connects from
        /// TransportRouter.Start, as in the boot scene.</summary>
        public static void Build()
        {
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var managerObject = new GameObject("NetworkManager");
            managerObject.SetActive(false);
            managerObject.AddComponent<NetworkManager>().ServerManager.StartOnHeadless = true;
            var multipass = managerObject.AddComponent<Multipass>();
            multipass.Transports.Add(managerObject.AddComponent<Tugboat>());
            multipass.Transports.Add(managerObject.AddComponent<Bayou>());
            managerObject.AddComponent<TransportRouter>()
                .Set("_multipass", multipass)
                .Set("_publicHost", "localhost")
                .Set("_font", Boot.Font);
            managerObject.AddComponent<LocalPlayer>();
            managerObject.SetActive(true);

            var spawner = new GameObject("TableSpawner");
            spawner.SetActive(false);
            spawner.AddComponent<TableSpawner>().Set("_tablePrefab", BlackjackPrefab.Build().GetComponent<NetworkObject>());
            spawner.SetActive(true);
        }
    }
}
