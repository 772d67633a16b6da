// Stand-in for the one call of the mod loader's Harmony fork that Lib.Harmony lacks; it hands on
// to Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>
        /// Removes the patches registered under this instance's id, and no others.
        /// </summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
