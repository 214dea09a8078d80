// Stand-in for UnityEngine.Animator, Animation and animation assets (Unity engine, not rebuilt): parameters and play state are kept and readable back; nothing is animated.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();

        public int overridesCount => overrides.Count;

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overridesList)
        {
            overridesList.Clear();
            overridesList.AddRange(overrides);
        }
    }

    public struct AnimatorStateInfo
    {
        internal int shortHash;
        internal int fullHash;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash != 0 && (hash == shortHash || hash == fullHash);
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private string stateName;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // Unity's parameter and state hash: CRC-32 of the UTF-8 name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return (int)~crc;
        }

        // A trigger stays set until a transition would consume it; no state machine runs here, so it stays set.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => parameters[id] = true;

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out object v) && v is bool b && b;

        // No state machine is played: the current state is the one last asked for by Play, none before.
        public void Play(string name) => stateName = name;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (string.IsNullOrEmpty(stateName))
            {
                return default;
            }
            return new AnimatorStateInfo { shortHash = StringToHash(stateName), fullHash = StringToHash("Base Layer." + stateName) };
        }

        public bool IsInTransition(int layerIndex) => false;

        // Bones belong to a humanoid avatar, which is art; like Unity without one, there is none.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
    }

    // Legacy Animation component: playing lasts the clip's length in game time (a placeholder clip has none, so it ends after
    // one frame). The engine loop only drives scripts, so the clock is read off Time when asked.
    public class Animation : Behaviour
    {
        private bool playing;
        private float startTime;
        private int startFrame;

        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            get
            {
                if (playing && (!isActiveAndEnabled || (Time.frameCount > startFrame && Time.time - startTime >= (clip != null ? clip.length : 0f))))
                {
                    playing = false;
                }
                return playing;
            }
        }

        public bool Play()
        {
            playing = true;
            startTime = Time.time;
            startFrame = Time.frameCount;
            return true;
        }
    }
}
