// Stand-in for the Spine runtime (an outside skeletal-animation library): skeletons keep their
// animations' names and lengths and their tracks; an animation completes after its length and raises Complete.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string name;
        public float duration;
    }

    public class TrackEntry
    {
        public Animation animation;
        public bool loop;
        internal float time;

        public Animation Animation { get { return animation; } }
    }

    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class SkeletonData
    {
        internal readonly List<Animation> animations = new List<Animation>();

        public Animation FindAnimation(string animationName) { return animations.Find(a => a.name == animationName); }
    }

    public class Skeleton
    {
        public float a = 1f;

        /// <summary>
        /// Does nothing here, unlike Spine, which sets the skeleton's skin of that name.
        /// </summary>
        public void SetSkin(string skinName) { }
    }

    public class AnimationState
    {
        readonly SkeletonData m_data;
        readonly Dictionary<int, TrackEntry> m_current = new Dictionary<int, TrackEntry>();
        readonly Dictionary<int, Queue<TrackEntry>> m_queued = new Dictionary<int, Queue<TrackEntry>>();

        /// <summary>Every animation started, in order, for the host to show.</summary>
        public readonly List<string> played = new List<string>();

        public event TrackEntryDelegate Complete;

        public AnimationState(SkeletonData data) { m_data = data; }

        TrackEntry Entry(string animationName, bool loop)
        {
            // An unknown name gets a made-up one-second animation here, where Spine throws because
            // the animation is not found.
            Animation animation = m_data.FindAnimation(animationName) ?? new Animation { name = animationName, duration = 1f };
            return new TrackEntry { animation = animation, loop = loop };
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Queue(trackIndex).Clear();
            TrackEntry entry = Entry(animationName, loop);
            Start(trackIndex, entry);
            return entry;
        }

        /// <summary>Queues the animation to start when the current one completes (at once on an empty track).</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            // The delay is ignored here, so a queued entry starts only when the current one
            // completes, unlike Spine, which uses the delay to time the start.
            TrackEntry entry = Entry(animationName, loop);
            if (GetCurrent(trackIndex) == null) Start(trackIndex, entry);
            else Queue(trackIndex).Enqueue(entry);
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            m_current.Remove(trackIndex);
            Queue(trackIndex).Clear();
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            return m_current.TryGetValue(trackIndex, out entry) ? entry : null;
        }

        /// <summary>Moves every track on by delta seconds.</summary>
        public void Update(float delta)
        {
            foreach (int track in new List<int>(m_current.Keys))
            {
                TrackEntry entry = GetCurrent(track);
                if (entry == null) continue;
                float before = entry.time;
                entry.time += delta;
                float length = Mathf.Max(entry.animation.duration, 0.0001f);
                bool completed = entry.loop ? (int)(entry.time / length) > (int)(before / length) : before < length && entry.time >= length;
                if (!completed) continue;
                Complete?.Invoke(entry);
                if (!entry.loop && GetCurrent(track) == entry && Queue(track).Count > 0) Start(track, Queue(track).Dequeue());
            }
        }

        void Start(int trackIndex, TrackEntry entry)
        {
            m_current[trackIndex] = entry;
            played.Add(entry.animation.name);
        }

        Queue<TrackEntry> Queue(int trackIndex)
        {
            Queue<TrackEntry> queue;
            if (!m_queued.TryGetValue(trackIndex, out queue)) m_queued[trackIndex] = queue = new Queue<TrackEntry>();
            return queue;
        }
    }
}

namespace Spine.Unity
{
    /// <summary>The skeleton asset: here the names and lengths of its animations, as the host built them.</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        public string[] animationNames = new string[0];
        public float[] animationDurations = new float[0];

        /// <summary>
        /// Builds the data from the two name and length arrays, not from exported skeleton data as
        /// Spine does, and quiet is ignored.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            var data = new SkeletonData();
            for (int i = 0; i < animationNames.Length; i++)
                data.animations.Add(new Animation { name = animationNames[i], duration = i < animationDurations.Length ? animationDurations[i] : 1f });
            return data;
        }
    }

    /// <summary>A skeleton asset brought to life: its data, animation state and skeleton.</summary>
    internal class SkeletonInstance
    {
        internal SkeletonData data;
        internal AnimationState state;
        internal Skeleton skeleton;

        internal static SkeletonInstance Of(SkeletonDataAsset asset, ref SkeletonInstance instance)
        {
            if (instance == null && asset != null)
            {
                SkeletonData data = asset.GetSkeletonData(true);
                instance = new SkeletonInstance { data = data, state = new AnimationState(data), skeleton = new Skeleton() };
            }
            return instance;
        }
    }

    /// <summary>A skeleton in the world, animated by the player loop.</summary>
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        [System.NonSerialized] SkeletonInstance m_instance;

        public AnimationState AnimationState { get { return SkeletonInstance.Of(skeletonDataAsset, ref m_instance)?.state; } }
        public Skeleton skeleton { get { return SkeletonInstance.Of(skeletonDataAsset, ref m_instance)?.skeleton; } }

        void Update()
        {
            if (AnimationState != null) AnimationState.Update(Time.deltaTime);
        }
    }

    /// <summary>A skeleton drawn in the UI, animated by the player loop unless frozen.</summary>
    public class SkeletonGraphic : UnityEngine.UI.Graphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool freeze;
        [System.NonSerialized] SkeletonInstance m_instance;

        public AnimationState AnimationState { get { return SkeletonInstance.Of(skeletonDataAsset, ref m_instance)?.state; } }
        public SkeletonData SkeletonData { get { return SkeletonInstance.Of(skeletonDataAsset, ref m_instance)?.data; } }
        public Skeleton Skeleton { get { return SkeletonInstance.Of(skeletonDataAsset, ref m_instance)?.skeleton; } }

        void Update()
        {
            if (!freeze && AnimationState != null) AnimationState.Update(Time.deltaTime);
        }
    }

    /// <summary>A skeleton whose animations the Animator drives; it draws through its mesh renderer.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimator : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        [System.NonSerialized] SkeletonInstance m_instance;

        public Skeleton skeleton { get { return SkeletonInstance.Of(skeletonDataAsset, ref m_instance)?.skeleton; } }
    }
}
