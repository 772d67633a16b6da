/*
 * Before a slot attacks, turns every full 3 Speed stacks on its card into temporary extra attacks.
 * Example: 7 stacks give 2 extra attacks, remove 6 and leave 1.
 */
using HarmonyLib;
using DiskCardGame;
using GALROVIA.Combat;

namespace GALROVIA.SmallSigils
{
    [HarmonyPatch(typeof(CombatPhaseManager), "SlotAttackSequence")]
    public static class SpeedAttackPatch
    {
        /// <summary>
        /// Runs ahead of other prefixes on the same method.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        public static void Prefix(CardSlot slot)
        {
            if (slot == null || slot.Card == null)
            {              
                return;
            }

            PlayableCard card = slot.Card;
            int speed = SmallSigilManager.GetStacks(card, SmallSigilType.Speed);
            int extraAttackCount = speed / 3;

            if (extraAttackCount <= 0)
            {
                return;
            }

            SmallSigilManager.RemoveStacks(card, SmallSigilType.Speed, extraAttackCount * 3);
            ExtraAttackState.AddTemporary(card, extraAttackCount);
        }
    }
}
