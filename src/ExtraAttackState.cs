using System.Collections.Generic;
using DiskCardGame;
using HarmonyLib;

namespace GALROVIA.Combat
{
    /// <summary>
    /// Temporary extra attacks per card. The card's next attack sequence uses them all up, so none
    /// carry into a later one.
    /// </summary>
    public static class ExtraAttackState
    {
        private static readonly Dictionary<PlayableCard, int> TemporaryAttacks = new Dictionary<PlayableCard, int>();

        public static void AddTemporary(PlayableCard card, int count)
        {
            if (card == null || count <= 0)
                return;

            TemporaryAttacks.TryGetValue(card, out int current);
            TemporaryAttacks[card] = current + count;
        }

        /// <summary>
        /// Returns the card's temporary extra attacks and forgets them.
        /// </summary>
        public static int TakeTemporary(PlayableCard card)
        {
            if (card == null || !TemporaryAttacks.TryGetValue(card, out int count))
                return 0;

            TemporaryAttacks.Remove(card);
            return count;
        }
    }

    /// <summary>
    /// Postfix on the slots an attack sequence walks: the first opposing slot is listed once more
    /// per extra attack, so each extra strike goes through SlotAttackSlot and its prefixes.
    /// </summary>
    [HarmonyPatch(typeof(PlayableCard), "GetOpposingSlots")]
    public static class ExtraAttackPatch
    {
        [HarmonyPostfix]
        public static void Postfix(PlayableCard __instance, List<CardSlot> __result)
        {
            int extraAttackCount = ExtraAttackState.TakeTemporary(__instance);

            if (__result == null || __result.Count == 0)
                return;

            for (int i = 0; i < extraAttackCount; i++)
                __result.Add(__result[0]);
        }
    }
}
