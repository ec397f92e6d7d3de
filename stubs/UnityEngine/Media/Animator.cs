// Stand-in for Unity's UnityEngine.Animator (engine not available here): it keeps its parameters;
// no animation plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool b) && b;

        // A trigger is a bool that stays set until reset (nothing here consumes it).
        public void SetTrigger(string name) => m_Bools[name] = true;
        public void ResetTrigger(string name) => m_Bools[name] = false;

        public void SetInteger(string name, int value) => m_Ints[name] = value;
        public int GetInteger(string name) => m_Ints.TryGetValue(name, out int i) ? i : 0;

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;

        // No controller or states here: the request is accepted and nothing moves.
        public void Play(string stateName) { }
    }
}
