/*
 * The Blackjack table prefab, as the prefab asset would hold it: an inactive object the room host
 * clones for each Blackjack room (and TableSpawner in the stand-alone scene): the seats, the round,
 * the table view with its figures, cards and chips (placeholder art), the score labels, the seat
 * camera, the HUD with the placeholder font, and the follower that keeps the table on the club's
 * table spot. Components come in the order their lookups need:
 * each finds the ones before it.
 */
using Blackjack.Net.Round;
using Blackjack.View.Avatars;
using Blackjack.View.Chips;
using Blackjack.View.Table;
using FishNet.Object;
using Platform.Net.Seats;
using Platform.View;
using Platform.View.Avatars;
using Platform.View.Cards;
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
            prefab.AddComponent<TableRound>();

            var material = new Material { name = "Placeholder" };
            var figures = new TableFigures()
                .Set("_characterPrefab", Figure(material))
                .Set("_playerMesh", Mesh("Player", new Vector3(0.5f, 1.3f, 0.4f)))
                .Set("_dealerMesh", Mesh("Dealer", new Vector3(0.5f, 1.7f, 0.4f)))
                .Set("_chairMesh", Mesh("Chair", new Vector3(0.5f, 0.9f, 0.5f)))
                .Set("_material", material)
                .Set("_chairMaterial", material);
            prefab.AddComponent<TableView>().Set("_figures", figures);

            CardPool cards = Child(prefab, "Cards").AddComponent<CardPool>().Set("_prefab", Card(material));
            ChipPool chips = Child(prefab, "Chips").AddComponent<ChipPool>()
                .Set("_mesh", Mesh("Chip", new Vector3(0.04f, 0.005f, 0.04f)))
                .Set("_material", material);
            prefab.AddComponent<TableCardPresenter>().Set("_pool", cards).Set("_chips", chips);
            prefab.AddComponent<SeatScoreBoard>().Set("_font", Boot.Font);
            prefab.AddComponent<SeatCameraRig>();
            prefab.AddComponent<TableDebugHud>().Set("_font", Boot.Font);
            prefab.AddComponent<TableSpotFollower>();
            return prefab;
        }

        /// <summary>The seated figure: a placeholder body, its gestures on an Animator, and the eye
        /// point BodyYaw/CameraPitch the seat camera mounts.</summary>
        private static GameObject Figure(Material material)
        {
            var figure = new GameObject("Figure");
            figure.SetActive(false);
            figure.AddComponent<AnimatorSeatAvatar>();
            Mesh body = Mesh("Figure", new Vector3(0.5f, 1.3f, 0.4f));
            GameObject bodyObject = Child(figure, "Body");
            bodyObject.transform.localPosition = new Vector3(0f, 0.65f, 0f);
            bodyObject.AddComponent<MeshFilter>().sharedMesh = body;
            bodyObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            GameObject eyes = Child(Child(figure, "BodyYaw"), "CameraPitch");
            eyes.transform.localPosition = new Vector3(0f, 1.2f, 0f);
            return figure;
        }

        private static CardView Card(Material material)
        {
            var card = new GameObject("Card");
            card.SetActive(false);
            card.AddComponent<MeshFilter>().sharedMesh = Mesh("Card", new Vector3(0.063f, 0.001f, 0.088f));
            card.AddComponent<MeshRenderer>().sharedMaterial = material;
            return card.AddComponent<CardView>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static Mesh Mesh(string name, Vector3 size) =>
            new Mesh { name = name, bounds = new Bounds(Vector3.zero, size) };
    }
}
