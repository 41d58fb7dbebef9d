/*
 * Applies every Harmony patch in this assembly once at game startup, then logs a load message.
 */
using HarmonyLib;
using Verse;

namespace MoreTwistedMutations
{
    [StaticConstructorOnStartup]
    public static class MoreTwistedMutationsStartup
    {
        static MoreTwistedMutationsStartup()
        {
            new Harmony("vallalio.moretwistedmutations").PatchAll();

            Log.Message("[More Twisted Mutations] Loaded.");
        }
    }
}
