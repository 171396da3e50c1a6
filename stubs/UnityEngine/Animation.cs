// Stand-in for UnityEngine's Animator: no clips play; the parameters set on it are kept for the host to read
// (Parameters, TriggerLog, GetBool/GetInteger/GetFloat). GetCurrentAnimatorClipInfo returns none.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object
    {
        public float length;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
        public float weight;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        /// <summary>Every parameter set (bool, int, float; triggers as bool true until reset).</summary>
        [NonSerialized] public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        /// <summary>Every trigger set, in order.</summary>
        [NonSerialized] public readonly List<string> TriggerLog = new List<string>();
        /// <summary>Last state passed to Play.</summary>
        [NonSerialized] public string CurrentState;

        public void SetTrigger(string name) { Parameters[name] = true; TriggerLog.Add(name); }
        public void ResetTrigger(string name) => Parameters[name] = false;
        public void SetBool(string name, bool value) => Parameters[name] = value;
        public void SetInteger(string name, int value) => Parameters[name] = value;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public bool GetBool(string name) => Parameters.TryGetValue(name, out var v) && v is bool b && b;
        public int GetInteger(string name) => Parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public float GetFloat(string name) => Parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => CurrentState = stateName;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
    }
}
