/*
 * Cancels a card's attack when it holds three or more Slow stacks, spending three of them and
 * playing a negation animation; otherwise the attack runs unchanged.
 */
using DiskCardGame;
using HarmonyLib;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    [HarmonyPatch(typeof(CombatPhaseManager), "SlotAttackSlot")]
    public static class SlowAttackPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(ref CardSlot attackingSlot)
        {
            if (attackingSlot == null)
                return true;

            PlayableCard card = attackingSlot.Card;

            if (card == null)
                return true;

            int stacks = SmallSigilManager.GetStacks(
                card,
                SmallSigilType.Slow
            );

            if (stacks < 3)
                return true;

            SmallSigilManager.RemoveStacks(
                card,
                SmallSigilType.Slow,
                3
            );

            card.Anim.StrongNegationEffect();

            // Returning false tells Harmony to skip the original attack. With 5 stacks, the card
            // skips this attack and keeps 2, so its next attack proceeds.
            return false;
        }
    }
}
