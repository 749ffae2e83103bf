// Stand-in for the game engine: animators. Nothing moves; triggers and parameters are remembered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public List<string> triggers;              // every trigger set, in order
        public Dictionary<string, bool> bools;

        public void SetTrigger(string name) => (triggers ??= new List<string>()).Add(name);
        public void SetBool(string name, bool value) => (bools ??= new Dictionary<string, bool>())[name] = value;
    }
}
