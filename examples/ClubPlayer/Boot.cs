/*
 * The boot scene, built in code as the scene file would hold it: the object "NetworkManager" with
 * the transports, the transport router, the player's identity and its HUDs, and a main camera.
 * Objects are built inactive, their serialized fields set, then switched on, so each component
 * wakes with its fields in place as it does when the engine loads a scene.
 */
using Blackjack.Net.Launch;
using FishNet.Managing;
using FishNet.Transporting;
using FishNet.Transporting.Bayou;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using Platform.Net;
using Platform.View;
using UnityEngine;

namespace ClubPlayer
{
    public static class Boot
    {
        /// <summary>The placeholder font the HUDs are given (the engine draws nothing here).</summary>
        public static readonly Font Font = new Font { name = "Placeholder" };

        /// <summary>Builds the boot scene. With startServer the server starts on launch, as a
        /// dedicated server does; the client connects from TransportRouter.Start.</summary>
        public static NetworkManager BuildScene(bool startServer)
        {
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var managerObject = new GameObject("NetworkManager");
            managerObject.SetActive(false);
            var manager = managerObject.AddComponent<NetworkManager>();
            manager.ServerManager.StartOnHeadless = startServer;
            var multipass = managerObject.AddComponent<Multipass>();
            multipass.Transports.Add(managerObject.AddComponent<Tugboat>());
            multipass.Transports.Add(managerObject.AddComponent<Bayou>());
            managerObject.AddComponent<TransportRouter>()
                .Set("_multipass", multipass)
                .Set("_publicHost", "localhost")
                .Set("_font", Font);
            managerObject.AddComponent<LocalPlayer>();
            managerObject.AddComponent<IdentityHud>().Set("_font", Font);
            managerObject.AddComponent<FrameRateHud>();
            managerObject.SetActive(true);
            return manager;
        }
    }
}
