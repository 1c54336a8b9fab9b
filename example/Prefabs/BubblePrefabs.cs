// The host's part of the bubble prefabs: each bubble type with its art, effects and sounds (all
// blank), and the database that names them by type code.
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;
using BombBubble = QuameVio.BubbleShooter.BombBubble;
using SuperBombBubble = QuameVio.Lannodex.BombBubble;

namespace Example
{
    public static class BubblePrefabs
    {
        /// <summary>The physics layer of bubbles on the board.</summary>
        public const int BubblePhysicsLayer = 8;

        /// <summary>Codes for bubble types that BubbleType does not name; levels use them.</summary>
        public const int TripleDentGum = 21, Glass = 22, FreeFloating = 23, ThreeWayBlast = 24, ChainBomb = 25;

        /// <summary>
        /// The order of these colours is the order of the pop effects that PopEffects builds, one
        /// for each of the six.
        /// </summary>
        static readonly BubbleColorMask[] s_colors = { BubbleColorMask.Red, BubbleColorMask.Blue, BubbleColorMask.Green, BubbleColorMask.Yellow, BubbleColorMask.Teal, BubbleColorMask.Purple };

        /// <summary>The prefab of each bubble type the levels use.</summary>
        public static BubbleDatabase Database()
        {
            // A collection initializer adds through Dictionary.Add, so a repeated key throws
            // ArgumentException when the database is built. The custom codes 21 to 25 must
            // therefore not equal any BubbleType code used here.
            var entries = new Dictionary<int, GameObject>
            {
                { BubbleType.NormalColored, Bubble<ColoredBubble>("ColoredBubble", "m_artPrefab") },
                { BubbleType.ItemBubble, Bubble<ItemBubble>("ItemBubble", "m_artPrefab") },
                { BubbleType.NpcBubble, Bubble<NpcBubble>("NpcBubble", "m_artPrefab") },
                { BubbleType.RainbowBubble, Bubble<RainbowBubble>("RainbowBubble", "m_artPrefab") },
                { BubbleType.FreezeBall, Bubble<FreezeBallBubble>("FreezeBall", null, b => b.Set("m_isPoppable", false)) },
                { BubbleType.FoamBubble, Bubble<FoamBubble>("Foam") },
                { BubbleType.CoverBubble, Bubble<CoverBubble>("Cover", "artPrefab") },
                { ChainBomb, Bubble<BombBubble>("ChainBomb", "m_artPrefab") },
                { TripleDentGum, Bubble<TripleDentGumBubble>("TripleDentGum", "artPrefab") },
                { BubbleType.ChompyBubble, Bubble<SpikeBubble>("Spike", "m_artPrefab", b => b.Set("m_isPoppable", false)) },
                { BubbleType.StoneBubble, Bubble<WoodBubble>("Wood", "artPrefab", b => b.Set("m_isPoppable", false)) },
                { BubbleType.DoubleColorBubble, DoubleColor() },
                { BubbleType.ButterflyBubble, Bubble<ButterflyBubble>("Butterfly", "artPrefab") },
                { FreeFloating, Bubble<FreeFloatingBubble>("FreeFloating", "m_artPrefab", b => b
                    .Set("m_isAnchor", true)
                    .Set("popEffectPrefabPairs", PopEffects("FreeFloating"))
                    .Set("m_hoverAudioClip", Build.Clip("Hover"))
                    .Set("floatCurve", AnimationCurve.Linear(0, 0, 1, 1))) },
                { BubbleType.GhostBubble, Bubble<GhostBubble>("Ghost", "artPrefab") },
                { BubbleType.DuplicatorBubble, Bubble<LannodexDuplicatorBubble>("Duplicator", "m_artPrefab") },
                { Glass, Bubble<LannodexGlassBubble>("Glass", "m_artPrefab") },
                { BubbleType.IceBubble, Bubble<LannodexIceBubble>("Ice", "m_artPrefab", b => b
                    .Set("m_shiftEffectPrefab", Effect("IceShift"))
                    .Set("m_shiftDelay", 0.3f)
                    .Set("m_revealSFX", Build.Clip("IceReveal"))) },
                { BubbleType.CloudBubble, Bubble<LannodexMagicCauldronBubble>("Cauldron", "m_artPrefab", b => b
                    .Set("m_obstacleBehindCloudPrefab", Art("ObstacleBehindCloud"))
                    .Set("m_regularBubbleBehindCloudPrefab", Art("BubbleBehindCloud"))
                    .Set("m_editorAnimController", new RuntimeAnimatorController { name = "CauldronEditor" })) },
                { BubbleType.MorphBubble, Bubble<LannodexMagicMirrorBubble>("MagicMirror", null, b => b
                    .Set("m_artPrefab", Art("MagicMirrorArt", new[] { "Color", "Switch", "Swaping" }))
                    .Set("morphSfx", Build.Clip("Morph"))) },
                { BubbleType.PrimeExplodeBubble, Bubble<PrimeExplodeBubble>("PrimeExplode", "m_artPrefab", b => b
                    .Set("m_explosionEffectPrefab", Effect("PrimeExplosion"))
                    .Set("m_explodeSfx", Build.Clip("PrimeExplode"))) },
                { ThreeWayBlast, Bubble<ThreeWayBlastBubble>("ThreeWayBlast", null, b => b
                    .Set("m_artPrefab", ThreeWayBlastArt())
                    .Set("m_blastVFX", Effect("ThreeWayBlast"))
                    .Set("m_blastSFX", Build.Clip("Blast"))
                    .Set("m_obstacleRoateSFX", Build.Clip("BlastRotate"))) },
                { BubbleType.SuperBubble, Super<SuperBombBubble>("SuperBomb", b => b.Set("m_bombActivateSFX", Build.Clip("SuperBomb"))) },
                { BubbleType.NorthSuper, Super<NorthSuperBubble>("SuperNorth", b => b.Set("m_activateSFX", Build.Clip("SuperNorth"))) },
                { BubbleType.VSplit, Super<VeeSuperBubble>("SuperVee", b => b.Set("m_activateSFX", Build.Clip("SuperVee"))) },
                { BubbleType.BounceSuper, Super<BounceSuperBubble>("SuperBounce", b => b.Set("m_launchSfx", Build.Clip("SuperBounce"))) },
            };
            var database = ScriptableObject.CreateInstance<BubbleDatabase>();
            // Each dictionary entry becomes one database entry of type code and prefab, so type
            // codes in the database are never repeated.
            database.Set("m_bubbles", entries.Select(e => new BubbleDatabase.Entry { bubbleType = e.Key, prefab = e.Value }).ToArray());
            return database;
        }

        static GameObject Super<T>(string name, Action<T> configure) where T : BaseSuperBubble
        {
            return Bubble<T>(name, "m_artPrefab", b =>
            {
                // The bounce super bubble gets no super effect. Every other super bubble gets one
                // named after it, such as "SuperBombEffect".
                if (typeof(T) != typeof(BounceSuperBubble)) b.Set("m_superEffect", Effect(name + "Effect"));
                // Runs after the super effect is set, so a caller's configure can replace it.
                configure(b);
            });
        }

        /// <summary>The double-colour bubble: an animator prefab for each half, their places, and the random labels.</summary>
        static GameObject DoubleColor()
        {
            // There is no single art field: each half has its own animator prefab and its own
            // parent under the bubble root.
            return Bubble<DoubleColorBubble>("DoubleColor", null, b => b
                .Set("m_leftArtPrefab", Art("DoubleColorLeftArt").GetComponent<Animator>())
                .Set("m_rightArtPrefab", Art("DoubleColorRightArt").GetComponent<Animator>())
                .Set("m_leftArtParent", Build.Object("LeftArt", b.transform).transform)
                .Set("m_rightArtParent", Build.Object("RightArt", b.transform).transform)
                .Set("leftRandomText", Build.Object("LeftRandomText", b.transform).AddComponent<TextMesh>())
                .Set("rightRandomText", Build.Object("RightRandomText", b.transform).AddComponent<TextMesh>())
                .Set("m_rainbowBubblePopVfx", Effect("RainbowPop"))
                .Set("popEffectPrefabPairs", PopEffects("DoubleColor")));
        }

        /// <summary>The blast art: where each blast starts, and the editor's direction arrow.</summary>
        static GameObject ThreeWayBlastArt()
        {
            GameObject art = Art("ThreeWayBlastArt");
            art.AddComponent<ThreeWayBubbleArtPoolable>()
                .Set("m_topPosition", Build.Object("Top", art.transform).transform)
                .Set("m_leftPosition", Build.Object("Left", art.transform).transform)
                .Set("m_rightPosition", Build.Object("Right", art.transform).transform);
            // The arrow must be made before the Find below. Find only sees existing direct
            // children, and a missing "Arrow" would make `.gameObject` throw.
            Build.Object("Arrow", art.transform);
            art.AddComponent<ThreeWayBlastEditorScript>().Set("m_arrow", art.transform.Find("Arrow").gameObject);
            return art;
        }

        /// <summary>A pop effect for each colour, whose particles can fly to the super meter.</summary>
        static ColorGameObjectPair[] PopEffects(string name)
        {
            // Effect names join the bubble name, the colour's enum name and "Pop", such as
            // "FreeFloatingRedPop".
            return s_colors.Select(color =>
            {
                // Passing the poolable type makes Effect add MivilinGenericPopEffectPoolable
                // instead of ParticleEffectPoolable. The GetComponent below depends on that.
                GameObject effect = Effect(name + color + "Pop", typeof(MivilinGenericPopEffectPoolable));
                effect.GetComponent<MivilinGenericPopEffectPoolable>()
                    .Set("m_parentParticleSystem", effect.GetComponent<ParticleSystem>())
                    .Set("m_particleTarget", effect.AddComponent<ParticleTarget2>());
                // The particle target starts disabled, so the particles do not head for the meter
                // until it is turned on.
                effect.GetComponent<ParticleTarget2>().enabled = false;
                return new ColorGameObjectPair { color = color, gameObject = effect };
            }).ToArray();
        }

        /// <summary>A blank effect: an animator and particles; it goes back to the pool when they stop.</summary>
        public static GameObject Effect(string name, Type poolable = null)
        {
            GameObject effect = Art(name);
            effect.AddComponent<ParticleSystem>();
            // With no poolable type given, the effect gets the plain ParticleEffectPoolable.
            effect.AddComponent(poolable ?? typeof(ParticleEffectPoolable));
            return effect;
        }
        /// <summary>A bubble: the component on a root with a circle collider on the bubble layer, its art placed under "Art".</summary>
        public static GameObject Bubble<T>(string name, string artField = null, Action<T> configure = null) where T : BaseBubble
        {
            GameObject bubble = Build.Object(name);
            bubble.layer = BubblePhysicsLayer;
            Transform artPlacement = Build.Object("Art", bubble.transform).transform;
            // The collider is added before the bubble component so it can be handed over as
            // m_collider in the same chain.
            CircleCollider2D collider = bubble.AddComponent<CircleCollider2D>();
            T component = bubble.AddComponent<T>()
                .Set("artPlacement", artPlacement)
                .Set("m_collider", collider);
            // A null art field leaves the art to configure, as with MagicMirror and ThreeWayBlast,
            // or builds none, as with Foam. Otherwise the art is named after the bubble, such as
            // "ColoredBubbleArt".
            if (artField != null) component.Set(artField, Art(name + "Art"));
            // Configure runs last, so it can override artPlacement, m_collider or the art field
            // set above.
            configure?.Invoke(component);
            return bubble;
        }

        /// <summary>Blank art: an animator (whose controller declares the parameters given) and a renderer.</summary>
        public static GameObject Art(string name, string[] parameters = null)
        {
            GameObject art = Build.Object(name);
            Animator animator = art.AddComponent<Animator>();
            // Without parameters the animator has no controller at all. With parameters it gets a
            // controller named after the art that declares them.
            if (parameters != null) animator.runtimeAnimatorController = new RuntimeAnimatorController { name = name, parameters = parameters };
            art.AddComponent<MeshRenderer>();
            return art;
        }
    }
}
