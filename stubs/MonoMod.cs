// Stand-in for MonoMod's HookGen: hooks added for a method, which the hooked stand-in methods
// run through, the last added outermost, each handed the next as orig.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        /// <summary>
        /// Only stores the hook for the stub methods that call Chain, while MonoMod detours the
        /// method itself when the hook is added.
        /// </summary>
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out List<Delegate> list)) hooks[method] = list = new List<Delegate>();
            list.Add(hookDelegate);
        }

        static IEnumerable<Delegate> For(MethodBase method) => hooks.TryGetValue(method, out List<Delegate> list) ? list.ToArray() : new Delegate[0];

        internal static Action<T> Chain<T>(MethodBase method, Action<T> orig)
        {
            foreach (var hook in For(method).Cast<Action<Action<T>, T>>())
            {
                Action<T> next = orig;
                orig = self => hook(next, self);
            }
            return orig;
        }

        internal static Action<T1, T2> Chain<T1, T2>(MethodBase method, Action<T1, T2> orig)
        {
            foreach (var hook in For(method).Cast<Action<Action<T1, T2>, T1, T2>>())
            {
                Action<T1, T2> next = orig;
                orig = (self, arg) => hook(next, self, arg);
            }
            return orig;
        }
    }
}
