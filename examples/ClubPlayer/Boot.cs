/*
 * The boot scene, built in code as the scene file would hold it: the object "NetworkManager" with
 * the transports, the transport router, the room host with the game catalog, the player's identity
 * and its HUDs, the club scene's loader; the object "Lobby" with the room registry, its HUD and
 * the invite joiner; a main camera with the fly camera. The scene "Club" is registered to load.
 * Objects are built inactive, their serialized fields set, then switched on, so each component
 * wakes with its fields in place as it does when the engine loads a scene.
 */
using Blackjack.Net.Launch;
using FishNet.Managing;
using FishNet.Transporting;
using FishNet.Transporting.Bayou;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using FishNet.Object;
using Platform.Net;
using Platform.Runtime.Rooms;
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
            GameCatalog catalog = Catalog();
            managerObject.AddComponent<TransportRouter>()
                .Set("_multipass", multipass)
                .Set("_publicHost", "localhost")
                .Set("_font", Font);
            managerObject.AddComponent<RoomHost>().Set("_catalog", catalog);
            managerObject.AddComponent<LocalPlayer>();
            managerObject.AddComponent<IdentityHud>().Set("_font", Font);
            managerObject.AddComponent<FrameRateHud>();
            managerObject.SetActive(true);
            ClubScene.Register();
            ClubScene.AddTo(managerObject, camera.GetComponent<Camera>());

            var lobby = new GameObject("Lobby");
            lobby.SetActive(false);
            lobby.AddComponent<NetworkObject>();
            lobby.AddComponent<RoomRegistry>();
            lobby.AddComponent<LobbyHud>().Set("_font", Font).Set("_catalog", catalog);
            lobby.AddComponent<InviteJoiner>();
            lobby.SetActive(true);
            return manager;
        }

        /// <summary>The games of the club: Durak with its options, Blackjack with none.</summary>
        public static GameCatalog Catalog()
        {
            var durak = new GameEntry { Id = "durak", DisplayName = "Дурак", Seats = new SeatRange { Min = 2, Max = 6 }, TablePrefab = DurakPrefab.Build() };
            durak.Options.Add(Option("deck", "Колода", ("36", "Small36"), ("52", "Full52")));
            durak.Options.Add(Option("trump", "Козырь", ("Нижняя карта", "Single"), ("Без козыря", "None")));
            durak.Options.Add(Option("throwin", "Подкидывают", ("Все", "Everyone"), ("Соседи", "Neighbors")));
            durak.Options.Add(Option("transfer", "Перевод", ("Да", "true"), ("Нет", "false")));
            var blackjack = new GameEntry { Id = "blackjack", DisplayName = "Блэкджек", Seats = new SeatRange { Min = 1, Max = 5 }, TablePrefab = BlackjackPrefab.Build() };
            var catalog = ScriptableObject.CreateInstance<GameCatalog>();
            catalog.Set("_games", new System.Collections.Generic.List<GameEntry> { durak, blackjack });
            return catalog;
        }

        private static GameOptionDefinition Option(string key, string label, params (string Label, string Value)[] choices)
        {
            var option = new GameOptionDefinition { Key = key, Label = label };
            foreach (var choice in choices)
                option.Choices.Add(new GameOptionChoice { Label = choice.Label, Value = choice.Value });
            return option;
        }
    }
}
