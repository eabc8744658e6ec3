/*
 * The Durak table's 3D view (006), as the prefab asset would hold it on top of DurakPrefab: the
 * table and chair placeholders, the seat figures (a placeholder body with the bones and rig parts
 * the avatar components drive, an animator controller with the "Reach" layer and its clips "Xod"
 * and "Vziat", and the eye point BodyYaw/CameraPitch), the card presenter over a pool of card
 * views, the camera rig, look mode, the table's controls, the avatars' presenter, the standings
 * panel and the seat labels. Components come in the order their lookups need: each finds the ones
 * before it.
 */
using System;
using System.Reflection;
using Durak.View.Table;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace ClubPlayer
{
    public static class DurakView
    {
        /// <summary>The top of the placeholder table, in metres above the table's origin.</summary>
        public const float TableHeight = 0.75f;

        public static void AddTo(GameObject durakTablePrefab)
        {
            var material = new Material { name = "Placeholder" };
            GameObject table = Child(durakTablePrefab, "TableModel");
            table.transform.localPosition = new Vector3(0f, TableHeight / 2f, 0f);
            AddMesh(table, Mesh("Table", new Vector3(2.2f, TableHeight, 2.2f)), material);
            var chair = new GameObject("Chair");
            chair.SetActive(false);
            AddMesh(Bone("Seat", chair.transform, 0f, 0.45f, 0f).gameObject, Mesh("Chair", new Vector3(0.5f, 0.9f, 0.5f)), material);
            durakTablePrefab.AddComponent<DurakTableView>().Set("_chairModel", chair).Set("_tableModel", table.transform);

            durakTablePrefab.AddComponent<DurakSeatFigures>().Set("_characterPrefab", Figure(material));
            CardPool cards = Child(durakTablePrefab, "Cards").AddComponent<CardPool>().Set("_prefab", Card(material));
            durakTablePrefab.AddComponent<DurakCardPresenter>().Set("_pool", cards);
            durakTablePrefab.AddComponent<DurakCameraRig>();
            durakTablePrefab.AddComponent<DurakLookMode>();
            durakTablePrefab.AddComponent<DurakTableControls>().Set("_font", Boot.Font);
            durakTablePrefab.AddComponent<DurakAvatarPresenter>();
            durakTablePrefab.AddComponent<DurakGameOverPanel>().Set("_font", Boot.Font);
            durakTablePrefab.AddComponent<DurakSeatLabels>().Set("_font", Boot.Font);
        }

        /// <summary>The seated figure, facing +z: a body, the bones the arm, blink, gaze and card
        /// hold drive, its gestures on an Animator, and the eye point the camera rig mounts.</summary>
        private static GameObject Figure(Material material)
        {
            var figure = new GameObject("Figure");
            figure.SetActive(false);
            AddMesh(Bone("Body", figure.transform, 0f, 0.65f, 0f).gameObject, Mesh("Figure", new Vector3(0.45f, 1.3f, 0.3f)), material);
            Transform spine = Bone("Spine", Bone("Hips", figure.transform, 0f, 0.45f, 0f), 0f, 0.6f, 0f);
            Transform chest = Bone("Chest", spine, 0f, 0.78f, 0f);
            Transform upperChest = Bone("UpperChest", chest, 0f, 0.93f, 0f);
            Transform head = Bone("Head", upperChest, 0f, 1.08f, 0.02f);
            Transform shoulder = Bone("Shoulder_R", upperChest, 0.18f, 0.93f, 0f);
            Transform elbow = Bone("Elbow_R", shoulder, 0.2f, 0.68f, 0.1f);
            Transform wrist = Bone("Wrist_R", elbow, 0.18f, 0.72f, 0.35f);
            Transform indexRoot = Bone("Index_R", wrist, 0.17f, 0.72f, 0.4f);
            Transform thumbRoot = Bone("Thumb_R", wrist, 0.15f, 0.71f, 0.37f);

            figure.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "Seated",
                layers = new[] { "Base Layer", "Reach" },
                defaultState = "Idle",
                animationClips = new[]
                {
                    new AnimationClip { name = "Xod", length = 1.2f },
                    new AnimationClip { name = "Vziat", length = 1.5f },
                },
            };
            figure.AddComponent<AnimatorSeatAvatar>();

            // The gaze's eye and head targets, and the head's aim constraint.
            Transform eyeTarget = Bone("EyeLookTarget", figure.transform, 0f, 1.17f, 2f);
            Transform headTarget = Bone("HeadLookTarget", figure.transform, 0f, 1.17f, 2f);
            MultiAimConstraint headAim = Bone("HeadAim", figure.transform, 0f, 0f, 0f).gameObject.AddComponent<MultiAimConstraint>();
            headAim.data = new MultiAimConstraintData { constrainedObject = head };
            figure.AddComponent<AvatarGaze>()
                .Set("_eyeLookTarget", eyeTarget).Set("_headLookTarget", headTarget).Set("_headAim", headAim);

            // The left hand's rig: its target, the two pose marks beside it, the two fan anchors
            // (z toward the owner: before the chest, and raised before the eyes).
            Rig holdRig = Bone("HoldRig", figure.transform, 0f, 0f, 0f).gameObject.AddComponent<Rig>();
            Transform hand = Bone("Hand_L", figure.transform, 0f, 0f, 0f);
            Transform fanAnchor = Bone("FanAnchor", hand, -0.08f, 0.9f, 0.3f);
            fanAnchor.localRotation = Quaternion.Euler(-20f, 180f, 0f);
            Transform viewFanAnchor = Bone("ViewFanAnchor", hand, 0f, 0.95f, 0.32f);
            viewFanAnchor.localRotation = Quaternion.LookRotation(new Vector3(0f, 1.17f, 0f) - viewFanAnchor.localPosition, Vector3.up);
            figure.AddComponent<CardHoldPose>()
                .Set("_rig", holdRig).Set("_target", Bone("HandTarget_L", hand, -0.12f, 0.75f, 0.3f))
                .Set("_holdPose", Bone("HoldPose_L", hand, -0.1f, 0.85f, 0.28f))
                .Set("_viewPose", Bone("ViewPose_L", hand, -0.05f, 0.92f, 0.3f))
                .Set("_fanAnchor", fanAnchor).Set("_viewFanAnchor", viewFanAnchor);

            // The look the camera rig steers: the body's yaw and, under it, the eyes' pitch.
            Transform bodyYaw = Bone("BodyYaw", figure.transform, 0f, 0f, 0f);
            Transform cameraPitch = Bone("CameraPitch", bodyYaw, -0.011f, 1.169f, 0.009f);
            figure.AddComponent<SeatLookInput>()
                .Set("_bodyYaw", bodyYaw).Set("_cameraPitch", cameraPitch)
                .Set("_eyeLookTarget", eyeTarget).Set("_headLookTarget", headTarget).Set("_headAim", headAim);

            figure.AddComponent<SeatReach>()
                .Set("_shoulder", shoulder).Set("_elbow", elbow).Set("_wrist", wrist)
                .Set("_indexRoot", indexRoot).Set("_indexTip", Bone("IndexTip_R", indexRoot, 0.17f, 0.72f, 0.45f))
                .Set("_thumbRoot", thumbRoot).Set("_thumbTip", Bone("ThumbTip_R", thumbRoot, 0.15f, 0.72f, 0.42f))
                .Set("_spine", new[] { spine, chest, upperChest });
            figure.AddComponent<EyeBlink>()
                .Set("_leftEye", Bone("Eye_L", head, -0.03f, 1.17f, 0.09f))
                .Set("_rightEye", Bone("Eye_R", head, 0.03f, 1.17f, 0.09f))
                .Set("_leftLids", Lids(Bone("UpperLid_L", head, -0.03f, 1.18f, 0.1f), Bone("LowerLid_L", head, -0.03f, 1.16f, 0.1f)))
                .Set("_rightLids", Lids(Bone("UpperLid_R", head, 0.03f, 1.18f, 0.1f), Bone("LowerLid_R", head, 0.03f, 1.16f, 0.1f)));
            figure.AddComponent<HeadMountedEye>()
                .Set("_mount", Bone("EyeMount", head, -0.011f, 1.169f, 0.009f)).Set("_eye", cameraPitch);
            figure.AddComponent<HandRestPose>()
                .Set("_rig", Bone("RestRig", figure.transform, 0f, 0f, 0f).gameObject.AddComponent<Rig>());
            return figure;
        }

        /// <summary>EyeBlink's serialized lid pairs: one pair, of a struct private to EyeBlink.</summary>
        internal static Array Lids(Transform upper, Transform lower)
        {
            Type pairType = typeof(EyeBlink).GetNestedType("LidPair", BindingFlags.NonPublic);
            object pair = Activator.CreateInstance(pairType);
            pairType.GetField("Upper").SetValue(pair, upper);
            pairType.GetField("Lower").SetValue(pair, lower);
            Array lids = Array.CreateInstance(pairType, 1);
            lids.SetValue(pair, 0);
            return lids;
        }

        /// <summary>The card the pool clones: a real card's size at scale 2, as the table shows it.</summary>
        private static CardView Card(Material material)
        {
            var card = new GameObject("Card");
            card.SetActive(false);
            card.transform.localScale = Vector3.one * 2f;
            AddMesh(card, Mesh("Card", new Vector3(0.063f, 0.0005f, 0.09f)), material);
            return card.AddComponent<CardView>();
        }

        /// <summary>A bone under its parent, placed at a point given from the figure's origin (the
        /// prefab's figure stands at the world origin).</summary>
        private static Transform Bone(string name, Transform parent, float x, float y, float z)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            bone.position = new Vector3(x, y, z);
            return bone;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static void AddMesh(GameObject target, Mesh mesh, Material material)
        {
            target.AddComponent<MeshFilter>().sharedMesh = mesh;
            target.AddComponent<MeshRenderer>().sharedMaterial = material;
        }

        private static Mesh Mesh(string name, Vector3 size) =>
            new Mesh { name = name, bounds = new Bounds(Vector3.zero, size) };
    }
}
