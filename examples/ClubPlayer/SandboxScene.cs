/*
 * The reach stand's scene (003), built in code as its scene file would hold it: a seated figure
 * with the bones SeatReach and EyeBlink drive and an animator controller with the "Reach" layer and
 * its clips "Xod" (play) and "Vziat" (take); a card pool over a placeholder card; the table's
 * centre; the main camera and an inset camera, each with ReachStandCamera; the object "Stand" with
 * ReachStand and its panel. The table's centre is the world origin at the height of the cloth.
 */
using Durak.Sandbox;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace ClubPlayer
{
    public static class SandboxScene
    {
        private const float TableHeight = 0.75f;
        /// <summary>Where the figure sits: on the near side of the table, facing it (+z).</summary>
        private static readonly Vector3 Seat = new Vector3(0f, 0f, -0.75f);

        public static void Build()
        {
            var table = new GameObject("Table");
            table.transform.position = new Vector3(0f, TableHeight, 0f);

            var figure = new GameObject("Figure");
            figure.SetActive(false);
            figure.transform.position = Seat;
            Transform spine = Bone("Spine", Bone("Hips", figure.transform, 0f, 0.55f, 0f), 0f, 0.7f, 0f);
            Transform chest = Bone("Chest", spine, 0f, 0.9f, 0f);
            Transform upperChest = Bone("UpperChest", chest, 0f, 1.05f, 0f);
            Transform head = Bone("Head", upperChest, 0f, 1.2f, 0.02f);
            Transform eyes = Bone("Eyes", head, 0f, 1.23f, 0.1f);
            Transform shoulder = Bone("Shoulder_R", upperChest, 0.18f, 1.05f, 0f);
            Transform elbow = Bone("Elbow_R", shoulder, 0.2f, 0.8f, 0.1f);
            Transform wrist = Bone("Wrist_R", elbow, 0.18f, 0.85f, 0.35f);
            Transform indexRoot = Bone("Index_R", wrist, 0.17f, 0.85f, 0.4f);
            Transform thumbRoot = Bone("Thumb_R", wrist, 0.15f, 0.84f, 0.37f);
            Transform hand = Bone("Hand_L", Bone("Shoulder_L", upperChest, -0.18f, 1.05f, 0f), -0.12f, 0.95f, 0.3f);
            // The fan in the left hand faces the eyes.
            hand.rotation = Quaternion.LookRotation(eyes.position - hand.position);

            figure.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                layers = new[] { "Base Layer", "Reach" },
                animationClips = new[] { new AnimationClip { name = "Xod", length = 1.2f }, new AnimationClip { name = "Vziat", length = 1.5f } },
            };
            SeatReach reach = figure.AddComponent<SeatReach>()
                .Set("_shoulder", shoulder).Set("_elbow", elbow).Set("_wrist", wrist)
                .Set("_indexRoot", indexRoot).Set("_indexTip", Bone("IndexTip_R", indexRoot, 0.17f, 0.85f, 0.45f))
                .Set("_thumbRoot", thumbRoot).Set("_thumbTip", Bone("ThumbTip_R", thumbRoot, 0.15f, 0.85f, 0.42f))
                .Set("_spine", new[] { spine, chest, upperChest });
            EyeBlink blink = figure.AddComponent<EyeBlink>()
                .Set("_leftEye", Bone("Eye_L", head, -0.03f, 1.23f, 0.09f))
                .Set("_rightEye", Bone("Eye_R", head, 0.03f, 1.23f, 0.09f))
                .Set("_leftLids", DurakView.Lids(Bone("UpperLid_L", head, -0.03f, 1.24f, 0.1f), Bone("LowerLid_L", head, -0.03f, 1.22f, 0.1f)))
                .Set("_rightLids", DurakView.Lids(Bone("UpperLid_R", head, 0.03f, 1.24f, 0.1f), Bone("LowerLid_R", head, 0.03f, 1.22f, 0.1f)));
            figure.SetActive(true);

            var pool = new GameObject("CardPool");
            pool.SetActive(false);
            CardPool cards = pool.AddComponent<CardPool>().Set("_prefab", CardPrefab());
            pool.SetActive(true);

            ReachStandCamera main = StandCamera("Main Camera", figure.transform, eyes, table.transform);
            main.gameObject.tag = "MainCamera";
            ReachStandCamera inset = StandCamera("Inset Camera", figure.transform, eyes, table.transform);

            var stand = new GameObject("Stand");
            stand.SetActive(false);
            stand.AddComponent<ReachStand>()
                .Set("_reach", reach).Set("_blink", blink).Set("_pool", cards)
                .Set("_camera", main.GetComponent<Camera>()).Set("_hand", hand).Set("_tableHeight", TableHeight);
            stand.AddComponent<ReachStandPanel>().Set("_font", Boot.Font).Set("_camera", main).Set("_inset", inset);
            stand.SetActive(true);
        }

        /// <summary>A bone under its parent, placed at a point given from the figure's origin.</summary>
        private static Transform Bone(string name, Transform parent, float x, float y, float z)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            bone.position = Seat + new Vector3(x, y, z);
            return bone;
        }

        /// <summary>The card prefab: an inactive placeholder the pool clones.</summary>
        private static CardView CardPrefab()
        {
            var card = new GameObject("Card");
            card.SetActive(false);
            card.AddComponent<MeshRenderer>();
            return card.AddComponent<CardView>();
        }

        private static ReachStandCamera StandCamera(string name, Transform figure, Transform eyes, Transform table)
        {
            var camera = new GameObject(name);
            camera.SetActive(false);
            ReachStandCamera view = camera.AddComponent<ReachStandCamera>()
                .Set("_figure", figure).Set("_eyes", eyes).Set("_table", table);
            camera.SetActive(true);
            return view;
        }
    }
}
