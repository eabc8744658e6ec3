/*
 * The "Club" scene, built in code as the scene file would hold it: the room's placeholder meshes,
 * of which the walls and the lamps cast no real-time shadow (RealtimeShadowExclusion); the view
 * points ClubViewpoints steps through; the spot the tables stand on (TableSpot); and what is shown
 * only when the scene is opened on its own (PreviewOnly): a camera and a table at the spot.
 * AddTo puts the boot scene's side of the club on its objects: ClubSceneLoader, which loads this
 * scene over the boot scene and makes it active, and FlyCamera on the main camera.
 */
using Platform.View;
using Platform.View.Viewpoints;
using UnityEngine;
using Player = UnityEngine.StandIn.Player;

namespace ClubPlayer
{
    public static class ClubScene
    {
        /// <summary>Registers the scene under the name ClubSceneLoader loads.</summary>
        public static void Register() => Player.AddScene("Club", Build);

        public static void AddTo(GameObject networkManager, Camera mainCamera)
        {
            networkManager.AddComponent<ClubSceneLoader>();
            mainCamera.gameObject.AddComponent<FlyCamera>();
        }

        private static void Build()
        {
            Mesh("Floor");
            Mesh("Bar").transform.position = new Vector3(-4f, 0f, 5f);
            var shadows = new GameObject("ShadowExclusion");
            shadows.SetActive(false);
            shadows.AddComponent<RealtimeShadowExclusion>().Set("_renderers", new Renderer[] { Mesh("Walls"), Mesh("Lamps") });
            shadows.SetActive(true);

            var spot = new GameObject("TableSpot");
            spot.transform.SetPositionAndRotation(new Vector3(2f, 0f, 3f), Quaternion.Euler(0f, 30f, 0f));
            spot.AddComponent<TableSpot>();
            MeshRenderer previewTable = Mesh("Preview Table");
            previewTable.transform.SetParent(spot.transform, false);
            previewTable.gameObject.AddComponent<PreviewOnly>();

            var previewCamera = new GameObject("Preview Camera");
            previewCamera.tag = "MainCamera";
            previewCamera.AddComponent<Camera>();
            previewCamera.AddComponent<PreviewOnly>();

            var viewpoints = new GameObject("Viewpoints");
            viewpoints.SetActive(false);
            viewpoints.AddComponent<ClubViewpoints>().Set("_points", new[]
            {
                Point("Entrance", viewpoints, new Vector3(0f, 1.7f, -6f), 0f, 10f),
                Point("Bar", viewpoints, new Vector3(-2f, 1.6f, 2f), -60f, 5f),
                Point("Tables", viewpoints, new Vector3(2f, 2.4f, 0.5f), 0f, 35f),
            });
            viewpoints.SetActive(true);
        }

        /// <summary>A placeholder piece of the room: a renderer with nothing to draw.</summary>
        private static MeshRenderer Mesh(string name) => new GameObject(name).AddComponent<MeshRenderer>();

        private static Transform Point(string name, GameObject parent, Vector3 position, float yaw, float pitch)
        {
            Transform point = new GameObject(name).transform;
            point.SetParent(parent.transform, false);
            point.SetPositionAndRotation(position, Quaternion.Euler(pitch, yaw, 0f));
            return point;
        }
    }
}
