// Stand-in for the game client's patch base class (SPT.Reflection.Patching): Enable() patches the
// target method with the type's [PatchPostfix] method through Harmony.
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace SPT.Reflection.Patching
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PatchPostfixAttribute : Attribute
    {
    }

    public abstract class ModulePatch
    {
        protected abstract MethodBase GetTargetMethod();

        /// <summary>The postfix's own Harmony attributes, such as HarmonyPriority, are honoured.</summary>
        public void Enable()
        {
            MethodBase target = GetTargetMethod() ?? throw new InvalidOperationException($"{GetType().Name} has no target method");
            MethodInfo postfix = GetType().GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(method => method.IsDefined(typeof(PatchPostfixAttribute)));
            new Harmony(GetType().FullName).Patch(target, postfix: new HarmonyMethod(postfix));
        }
    }
}
