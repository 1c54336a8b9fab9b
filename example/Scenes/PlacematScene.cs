// The host's part of the placemat test scene ("Placemat"): the village placemat as the collection
// scene holds it (a scroll view over the map with pinch to zoom, the characters' layer, the bounds,
// the HUD over it), the PlacematTester with a model, and the character prefabs that
// the loaders fetch (blank art).
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class PlacematScene
    {
        public const string Name = "Placemat";

        /// <summary>The map's size in canvas units; the screen shows 1080 x 1920 of it.</summary>
        public static readonly Vector2 MapSize = new Vector2(3000f, 3000f);

        public static void Register()
        {
            foreach (string npcId in new[] { "Papa", "Smurfette", "Brainy", "Hefty", "Clumsy", "Mushroom", "Fountain", "GoldenGiftBox" })
            {
                CollectionNpcAnimationData? data = MivilinDatabase.Instance.GetAnimData(npcId);
                if (!data.HasValue) continue;
                string id = npcId;
                EngineHost.RegisterPrefab(data.Value.animResourcePath, EngineHost.Asset(() => Character(id).gameObject));
                EngineHost.RegisterPrefab(data.Value.graphicResourcePath, EngineHost.Asset(() => CharacterGraphic(id).gameObject));
            }
            EngineHost.RegisterScene(Name, () =>
            {
                Build.Camera();
                Transform canvas = Canvas();
                PlacematPresenter presenter = Placemat(canvas);
                // The HUD over the map (play, coins, hearts): pinch to zoom and the recentre on leaving for a level hang on it.
                Transform popupCanvas = PopupPrefabs.PopupCanvas();
                GameObject services = Build.Object("PlacematServices");
                CollectionHudManager hud = CollectionScene.Hud(canvas, services.transform, services.AddComponent<QuameVio.ExampleProject.HeartService>(), services.AddComponent<MivilinInventory>(),
                    services.AddComponent<MissionService>().Set("m_missionDatabase", Resources.Load<MissionDatabase>("MissionDatabase")), Resources.Load<IconDatabase>("IconDatabase"), presenter);
                CollectionScene.ZoomAndRecentre(presenter, hud);
                Build.Object("PlacematTester").AddComponent<PlacematTester>()
                    .Set("m_presenter", presenter)
                    .Set("m_model", Model());
            });
        }

        /// <summary>The tester's model: four characters and a decoration in the village, one in the forest, one put away.</summary>
        public static PlacematModel Model()
        {
            return new PlacematModel
            {
                npcs = new[]
                {
                    new NpcPlacematData("papa-1", "Papa", true, new Vector2(0f, 0f), "villageLocation"),
                    new NpcPlacematData("brainy-1", "Brainy", true, new Vector2(400f, 300f), "villageLocation"),
                    new NpcPlacematData("hefty-1", "Hefty", true, new Vector2(-500f, -400f), "villageLocation"),
                    new NpcPlacematData("clumsy-1", "Clumsy", true, new Vector2(1000f, -900f), "villageLocation"),
                    new NpcPlacematData("mushroom-1", "Mushroom", false, new Vector2(-900f, 800f), "villageLocation"),
                    new NpcPlacematData("smurfette-1", "Smurfette", true, new Vector2(200f, 200f), "forestLocation"),
                    new NpcPlacematData("fountain-1", "Fountain", false, new Vector2(0f, 0f), "INVENTORY"),
                },
            };
        }

        /// <summary>A screen-space canvas: 1920 canvas units fill the camera's height.</summary>
        public static Transform Canvas()
        {
            RectTransform canvas = Rect("Canvas", null, new Vector2(1080f, 1920f), Vector2.zero);
            canvas.localScale = Vector3.one * (20f / 1920f);
            canvas.gameObject.AddComponent<Canvas>();
            return canvas;
        }

        /// <summary>
        /// The placemat under the canvas: the scroll view, the map it scrolls (the scaler), the
        /// characters' layer and the four bounds, the view and the presenter; the village is shown.
        /// </summary>
        public static PlacematPresenter Placemat(Transform canvas)
        {
            RectTransform scroll = Rect("Placemat", canvas, new Vector2(1080f, 1920f), Vector2.zero);
            scroll.gameObject.SetActive(false);
            RectTransform scaler = Rect("Scaler", scroll, MapSize, Vector2.zero);
            RectTransform npcs = Rect("Npcs", scaler, MapSize, Vector2.zero);
            ScrollRect scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
            scrollRect.content = scaler;
            GameObject events = Build.Object("EventSystem", scroll);
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            PlacematView view = scroll.gameObject.AddComponent<PlacematView>()
                .Set("m_placematNpcPrefab", EngineHost.Asset(NpcPrefab))
                .Set("m_npcsParent", npcs)
                .Set("m_scalerParent", scaler)
                .Set("m_scrollRect", scrollRect)
                .Set("m_inputModule", events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>())
                .Set("m_missionGiverParent", Rect("MissionGiver", scroll, Vector2.zero, Vector2.zero))
                .Set("m_missionGiverScrim", Build.Object("MissionGiverScrim", scroll).AddComponent<Animator>());
            float halfWidth = MapSize.x / 2f - 150f, halfHeight = MapSize.y / 2f - 150f;
            PlacematPresenter presenter = scroll.gameObject.AddComponent<PlacematPresenter>()
                .Set("m_view", view)
                .Set("m_mivilinDatabase", MivilinDatabase.Instance)
                .Set("scaler", scaler)
                .Set("m_rightBoundary", Rect("RightBound", scaler, Vector2.zero, new Vector2(halfWidth, 0f)))
                .Set("m_leftBoundary", Rect("LeftBound", scaler, Vector2.zero, new Vector2(-halfWidth, 0f)))
                .Set("m_topBoundary", Rect("TopBound", scaler, Vector2.zero, new Vector2(0f, halfHeight)))
                .Set("m_bottomBoundary", Rect("BottomBound", scaler, Vector2.zero, new Vector2(0f, -halfHeight)))
                .Set("m_sfxNpcPickedUp", Build.Clip("NpcPickedUp"))
                .Set("m_sfxNpcDropped", Build.Clip("NpcDropped"))
                .Set("m_thoughtBubbleSfx", Build.Clip("ThoughtBubble"));
            presenter.UpdateCurrentLocation("villageLocation");
            scroll.gameObject.SetActive(true);
            return presenter;
        }

        /// <summary>The placemat character prefab: its pick-up handler and the mission-giver mark.</summary>
        static PlacematNpc NpcPrefab()
        {
            RectTransform npc = Rect("PlacematNpc", null, new Vector2(200f, 260f), Vector2.zero);
            npc.gameObject.AddComponent<Image>();
            return npc.gameObject.AddComponent<PlacematNpc>()
                .Set("m_giftPlacement", Rect("GiftPlacement", npc, Vector2.zero, new Vector2(0f, 200f)))
                .Set("m_missionGiverMarker", Rect("MissionGiverMarker", npc, Vector2.zero, new Vector2(0f, 300f)).gameObject);
        }

        /// <summary>A character on the map (Resources "Npcs/..."): its animator (idle, carried) and a Spine skeleton.</summary>
        static CollectNpcAnimController Character(string npcId)
        {
            RectTransform root = Rect(npcId, null, new Vector2(200f, 260f), Vector2.zero);
            GameObject skeleton = Build.Object("Skeleton", root);
            skeleton.AddComponent<MeshRenderer>();
            var spine = skeleton.AddComponent<Spine.Unity.SkeletonAnimator>();
            spine.skeletonDataAsset = Clips("Idle", "Idle2", "Wave", "Carried");
            Animator animator = skeleton.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { name = npcId + "Controller", defaultState = "Idle", transitions = new Dictionary<string, string>() };
            return root.gameObject.AddComponent<CollectNpcAnimController>()
                .Set("m_skeletonAnimator", spine)
                .Set("m_animator", animator)
                .Set("m_clickTarget", root.gameObject.AddComponent<Image>());
        }

        /// <summary>A character in the collection window (Resources "NpcGraphics/..."): a Spine UI skeleton with two idles and a wave.</summary>
        static CollectNpcGraphicController CharacterGraphic(string npcId)
        {
            RectTransform root = Rect(npcId, null, new Vector2(200f, 260f), Vector2.zero);
            var skeleton = root.gameObject.AddComponent<Spine.Unity.SkeletonGraphic>();
            skeleton.skeletonDataAsset = Clips("Idle", "Idle2", "Wave", "Carried");
            return root.gameObject.AddComponent<CollectNpcGraphicController>()
                .Set("m_skeletonGraphic", skeleton)
                .Set("m_idleClips", new[] { new IdleClip { name = "Idle", weight = 3f }, new IdleClip { name = "Idle2", weight = 1f } })
                .Set("m_hitClip", new SometimesClip { name = "Wave", chance = 1f })
                .Set("m_missClip", new SometimesClip { name = "Wave", chance = 0.5f });
        }

        static Spine.Unity.SkeletonDataAsset Clips(params string[] names)
        {
            var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            data.animationNames = names;
            data.animationDurations = new[] { 2f, 1.5f, 1f, 0.5f };
            return data;
        }

        public static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 position)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            if (parent != null) rect.SetParent(parent, false);
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
            return rect;
        }
    }
}
