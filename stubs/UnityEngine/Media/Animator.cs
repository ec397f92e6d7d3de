// Stand-in for Unity's UnityEngine.Animator (engine not available here): it keeps its parameters;
// no animation plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => m_Bools[name] = value;

        // A trigger is a bool that stays set (nothing here consumes it).
        public void SetTrigger(string name) => m_Bools[name] = true;
    }
}
