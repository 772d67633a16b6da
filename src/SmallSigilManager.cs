/*
 * Static facade over a card's sigil stacks. A card's count for a type lives as the EffectSeverity
 * of a component whose type the type's rule names. Only AddStacks and SetStacks add that component
 * when it is absent; reads and removals never create it and treat its absence as zero. Adding
 * stacks, or setting a positive amount, asks the rule manager to process the card. Clearing a
 * card, or everything, is forwarded to SmallSigilRuleManager.
 */
using System;
using DiskCardGame;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    public static class SmallSigilManager
    {
        /// <summary>
        /// Resolves the rule, then its BehaviourType, then the component. It returns null when the
        /// card, the rule or its BehaviourType is missing, or when the component is absent and
        /// create is false.
        /// </summary>
        private static SmallSigilStatusEffectBehaviour GetBehaviour(
            PlayableCard card,
            SmallSigilType type,
            bool create
        )
        {
            if (card == null)
                return null;

            SmallSigilRuleBase rule = SmallSigilRuleManager.GetRule(type);

            if (rule == null)
                return null;

            Type behaviourType = rule.BehaviourType;

            if (behaviourType == null)
                return null;

            SmallSigilStatusEffectBehaviour behaviour =
                card.GetComponent(behaviourType) as SmallSigilStatusEffectBehaviour;

            // Lookup is by exact type, so each call reuses the first such component and adds one
            // only when none exists.
            if (behaviour == null && create)
            {
                behaviour =
                    card.gameObject.AddComponent(behaviourType)
                        as SmallSigilStatusEffectBehaviour;
            }

            return behaviour;
        }

        public static SmallSigilStatusEffectBehaviour GetBehaviourForRule(
            PlayableCard card,
            SmallSigilType type
        )
        {
            return GetBehaviour(card, type, false);
        }

        public static void RegisterCard(PlayableCard card)
        {
        }

        public static int GetStacks(
            PlayableCard card,
            SmallSigilType type
        )
        {
            SmallSigilStatusEffectBehaviour behaviour =
                GetBehaviour(card, type, false);

            if (behaviour == null)
                return 0;

            return behaviour.EffectSeverity;
        }

        public static void AddStacks(
            PlayableCard card,
            SmallSigilType type,
            int amount
        )
        {
            if (card == null)
                return;

            if (amount <= 0)
                return;

            SmallSigilStatusEffectBehaviour behaviour =
                GetBehaviour(card, type, true);

            if (behaviour == null)
                return;

            // Only positive amounts reach this point, and a process request on the card follows.
            behaviour.AddSeverity(amount);

            SmallSigilRuleManager.RequestProcess(card);
        }

        public static bool RemoveStacks(
            PlayableCard card,
            SmallSigilType type,
            int amount
        )
        {
            if (card == null)
                return false;

            if (amount <= 0)
                return false;

            SmallSigilStatusEffectBehaviour behaviour =
                GetBehaviour(card, type, false);

            if (behaviour == null)
                return false;

            // Removal is all or nothing: with 2 stacks, removing 3 returns false and leaves 2.
            // Unlike adding, a removal requests no processing.
            if (behaviour.EffectSeverity < amount)
                return false;

            behaviour.SetSeverity(
                behaviour.EffectSeverity - amount
            );

            return true;
        }

        /// <summary>
        /// Creates the component even for zero or less and passes the amount to SetSeverity
        /// unchanged; only a positive amount requests processing.
        /// </summary>
        public static void SetStacks(
            PlayableCard card,
            SmallSigilType type,
            int amount
        )
        {
            if (card == null)
                return;

            SmallSigilStatusEffectBehaviour behaviour =
                GetBehaviour(card, type, true);

            if (behaviour == null)
                return;

            behaviour.SetSeverity(amount);

            if (amount > 0)
                SmallSigilRuleManager.RequestProcess(card);
        }

        /// <summary>
        /// Zeroes the severity but leaves the component on the card, so GetStacks then reports 0.
        /// </summary>
        public static void ClearStacks(
            PlayableCard card,
            SmallSigilType type
        )
        {
            if (card == null)
                return;

            SmallSigilStatusEffectBehaviour behaviour =
                GetBehaviour(card, type, false);

            if (behaviour == null)
                return;

            behaviour.SetSeverity(0);
        }

        public static void ClearCard(PlayableCard card)
        {
            if (card == null)
                return;

            SmallSigilRuleManager.ClearCard(card);
        }

        public static void ClearAll()
        {
            SmallSigilRuleManager.ClearAll();
        }

        private static string GetCardName(PlayableCard card)
        {
            if (card == null || card.Info == null)
                return "NULL";

            return card.Info.name;
        }
    }
}
