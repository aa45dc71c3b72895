// Stands in for Unity's engine animation and audio types (Animator, Animation, AnimationCurve, AudioSource...): state kept, nothing played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public class AnimationState
    {
        public float speed { get; set; } = 1f;
        internal AnimationClip m_Clip;
    }

    /// <summary>Clips are not shipped: asking for a state by name makes a blank clip of that name.</summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        private string m_Playing;

        public AnimationClip clip { get; set; } = new AnimationClip { name = "Idle" };

        public AnimationState this[string name]
        {
            get
            {
                if (!m_States.TryGetValue(name, out AnimationState s))
                {
                    s = new AnimationState { m_Clip = clip != null && clip.name == name ? clip : new AnimationClip { name = name } };
                    m_States[name] = s;
                }
                return s;
            }
        }

        public AnimationClip GetClip(string name)
        {
            // Once the indexer or CrossFade has made a state for a name, this gives that state's
            // blank clip; Unity gives null for a name that no clip has.
            if (m_States.TryGetValue(name, out AnimationState s)) return s.m_Clip;
            return clip != null && clip.name == name ? clip : null;
        }

        public void CrossFade(string animation, float fadeLength)
        {
            m_Playing = this[animation].m_Clip.name;
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, string> m_States = new Dictionary<int, string>();
        private readonly Dictionary<int, AnimatorStateInfo> m_Infos = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void Play(string stateName) { Play(stateName, 0, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            // A negative layer becomes layer 0 and a negative time becomes 0; in Unity layer -1
            // plays the first state of that name on any layer, and a time of negative infinity
            // keeps the state's current time if it is already playing.
            if (layer < 0) layer = 0;
            m_States[layer] = stateName;
            m_Infos[layer] = new AnimatorStateInfo { normalizedTime = normalizedTime < 0f ? 0f : normalizedTime };
        }

        /// <summary>
        /// Both overloads jump straight to the state at time 0 and ignore the duration; Unity
        /// blends over that share of the state's length.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, 0, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }

        /// <summary>
        /// normalizedTime stays at the value Play set, because nothing advances it; in Unity it
        /// grows as the state plays (1 after one full pass).
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return m_Infos.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : new AnimatorStateInfo();
        }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    /// <summary>Keys added by AddKey get smooth tangents; Evaluate interpolates (Hermite) and holds the end values outside the keys.</summary>
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == time) return -1;
            m_Keys.Insert(i, new Keyframe(time, value));
            for (int k = Mathf.Max(0, i - 1); k <= Mathf.Min(m_Keys.Count - 1, i + 1); k++) Smooth(k);
            return i;
        }

        private void Smooth(int i)
        {
            Keyframe k = m_Keys[i];
            float t = 0f;
            if (i > 0 && i < m_Keys.Count - 1)
            {
                Keyframe a = m_Keys[i - 1], b = m_Keys[i + 1];
                t = (b.value - a.value) / (b.time - a.time);
            }
            k.inTangent = t;
            k.outTangent = t;
            m_Keys[i] = k;
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[m_Keys.Count - 1].time) return m_Keys[m_Keys.Count - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            float s = (time - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop or Pause, even for a clip that does not loop; in Unity
        /// it turns false once such a clip has played to its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
    }
}
