// Replacement for the part of HarmonyX that the plug-in uses, handing on to Lib.Harmony: HarmonyX isn't served.
using System;
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyX
{
    extension(Harmony)
    {
        public static Harmony CreateAndPatchAll(Type type)
        {
            Harmony harmony = new Harmony(type.FullName);
            foreach (MethodInfo method in AccessTools.GetDeclaredMethods(type))
            {
                HarmonyMethod patch = new HarmonyMethod(method);
                // Reads only the method's attributes, each as a whole target; HarmonyX merges a
                // method's attributes with its class's.
                foreach (HarmonyPatch target in method.GetCustomAttributes<HarmonyPatch>())
                {
                    harmony.Patch(
                        AccessTools.Method(target.info.declaringType, target.info.methodName),
                        method.IsDefined(typeof(HarmonyPrefix)) ? patch : null,
                        method.IsDefined(typeof(HarmonyPostfix)) ? patch : null,
                        method.IsDefined(typeof(HarmonyTranspiler)) ? patch : null);
                }
            }

            return harmony;
        }
    }
}
