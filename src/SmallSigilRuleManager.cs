/*
 * Runs the threshold-triggered small sigils on a card. Rules are registered once in the static
 * constructor and keyed by sigil type. RequestProcess, ProcessAndWait and the damage trigger all
 * end up in Process, which scans every rule; for each one at its threshold it plays the icon
 * trigger, consumes stacks through SmallSigilManager and runs the rule's effect, repeating until
 * no rule is at threshold. ProcessingCards is the shared guard that allows one run per card: a
 * card is added before a run starts and removed in Process's finally block. A per-card battle
 * trigger counter is also kept, for callers to increment, read and reset.
 */
using System.Collections;
using System.Collections.Generic;
using DiskCardGame;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// 小型特殊咒印的统一规则管理器。
    /// 
    /// 新增咒印流程：
    /// 1. 新增 SmallSigilType。
    /// 2. 新建对应 XXXSigilRule，继承 SmallSigilRuleBase。
    /// 3. 在 RegisterRules() 中注册。
    /// </summary>
    public static class SmallSigilRuleManager
    {
        /// <summary>
        /// Filled by the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<SmallSigilType, SmallSigilRuleBase> Rules = new Dictionary<SmallSigilType, SmallSigilRuleBase>();
        /// <summary>
        /// Cards whose Process run is in progress or about to start. RequestProcess refuses cards
        /// in this set, and ProcessAndWait polls it.
        /// </summary>
        private static readonly HashSet<PlayableCard> ProcessingCards = new HashSet<PlayableCard>();
        /// <summary>
        /// A card with no entry counts as 0.
        /// </summary>
        private static readonly Dictionary<PlayableCard, int> BattleTriggerCounts = new Dictionary<PlayableCard, int>();
        /// <summary>
        /// Seconds to wait between a trigger animation and the stack removal and effect that follow
        /// it.
        /// </summary>
        private const float TriggerDelay = 0.4f;

        /// <summary>
        /// Runs before the first use of any member, so Rules is complete before HasTriggeredEffect
        /// or Process read it.
        /// </summary>
        static SmallSigilRuleManager()
        {
            RegisterRules();
        }

        private static void RegisterRules()
        {
            Register(new BurningSigilRule());
            Register(new PoisonSigilRule());
            Register(new GluttonySigilRule());
            Register(new BloodSigilRule());
            Register(new SlowSigilRule());
            Register(new SpeedSigilRule());
        }

        private static void Register(SmallSigilRuleBase rule)
        {
            if (rule == null)
            {
                return;
            }

            // The indexer overwrites, so a later rule with the same Type replaces the earlier one.
            Rules[rule.Type] = rule;
        }

        /// <summary>
        /// Fire-and-forget: starts Process for a card that is not already being processed and has
        /// at least one rule at its threshold, then returns without waiting.
        /// </summary>
        public static void RequestProcess(PlayableCard card)
        {
            if (card == null || ProcessingCards.Contains(card))
            {
                return;
            }

            if (!HasTriggeredEffect(card))
            {
                return;
            }

            // The card is marked before the coroutine starts, so a second request in the same
            // frame is refused.
            ProcessingCards.Add(card);
            // A static class cannot run coroutines, so the card's sigil behaviour hosts it.
            // Without a behaviour the mark is undone, so a later request can still run.
            SmallSigilStatusEffectBehaviour behaviour = card.GetComponent<SmallSigilStatusEffectBehaviour>();
            if (behaviour == null)
            {
                ProcessingCards.Remove(card);
                return;
            }

            behaviour.StartCoroutine(Process(card));
        }

        /// <summary>
        /// True when any rule with a positive threshold has at least that many stacks on the card.
        /// Rules with threshold 0, such as Speed, never count.
        /// </summary>
        public static bool HasTriggeredEffect(PlayableCard card)
        {
            if (card == null)
            {
                return false;
            }

            foreach (KeyValuePair<SmallSigilType, SmallSigilRuleBase> pair in Rules)
            {
                SmallSigilRuleBase rule = pair.Value;
                int stacks = SmallSigilManager.GetStacks(card, rule.Type);

                if (rule.Threshold > 0 && stacks >= rule.Threshold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: 7 stacks on a rule with threshold 3 give triggerCount 2. Each trigger re-reads
        /// the stacks, animates, waits, removes Consume stacks and runs the effect. With Consume 3,
        /// one stack is left over and the outer loop ends.
        /// </summary>
        public static IEnumerator Process(PlayableCard card)
        {
            if (card == null)
            {
                yield break;
            }

            // Covers callers that start Process directly, such as the damage trigger, so they are
            // guarded too.
            if (!ProcessingCards.Contains(card))
            {
                ProcessingCards.Add(card);
            }

            try
            {
                bool needsAnotherCheck = true;

                // Full passes repeat because an effect can add stacks to this rule or to another
                // rule on the same card.
                while (card != null && needsAnotherCheck)
                {
                    needsAnotherCheck = false;

                    foreach (KeyValuePair<SmallSigilType, SmallSigilRuleBase> pair in Rules)
                    {
                        // Unity's overloaded == makes a destroyed card compare equal to null, so
                        // the run stops once the card is gone.
                        if (card == null)
                        {
                            yield break;
                        }

                        SmallSigilRuleBase rule = pair.Value;
                        int stacks = SmallSigilManager.GetStacks(card, rule.Type);

                        if (rule.Threshold <= 0 || stacks < rule.Threshold)
                        {
                            continue;
                        }

                        // Upper bound taken from the stacks at the start of the pass; the loop
                        // below re-checks before each trigger.
                        int triggerCount = stacks / rule.Threshold;

                        for (int i = 0; i < triggerCount; i++)
                        {
                            if (card == null)
                            {
                                yield break;
                            }

                            // Stacks can change while earlier iterations yielded, so the threshold
                            // is checked again before animating.
                            int currentStacks = SmallSigilManager.GetStacks(card, rule.Type);
                            if (currentStacks < rule.Threshold)
                            {
                                break;
                            }

                            // Supplies the icon ability used for the animation. Without a
                            // behaviour, this rule stops for the current pass.
                            SmallSigilStatusEffectBehaviour behaviour = SmallSigilManager.GetBehaviourForRule(card, rule.Type);
                            if (behaviour == null)
                            {
                                break;
                            }

                            yield return RunSmallSigilTriggerSequence(card, behaviour.IconAbilityInfo.ability);

                            if (card == null)
                            {
                                yield break;
                            }

                            yield return new WaitForSeconds(TriggerDelay);

                            // Re-checked because other coroutines run during the wait and may have
                            // reduced the stacks.
                            currentStacks = SmallSigilManager.GetStacks(card, rule.Type);
                            if (currentStacks < rule.Threshold)
                            {
                                break;
                            }

                            // Removes rule.Consume stacks, not Threshold. If removal fails, the
                            // effect is skipped.
                            bool removed = SmallSigilManager.RemoveStacks(card, rule.Type, rule.Consume);
                            if (!removed)
                            {
                                break;
                            }

                            yield return rule.Effect(card);

                            if (card == null)
                            {
                                yield break;
                            }

                            yield return null;
                        }

                        // Stacks still at threshold, whether left over or added by an effect,
                        // request another full pass.
                        if (card != null && rule.Threshold > 0 && SmallSigilManager.GetStacks(card, rule.Type) >= rule.Threshold)
                        {
                            needsAnotherCheck = true;
                        }
                    }

                    // Catches rules scanned earlier in this pass that reached their threshold
                    // later.
                    if (card != null && HasTriggeredEffect(card))
                    {
                        needsAnotherCheck = true;
                    }
                }
            }
            finally
            {
                // Runs when the run ends normally or through yield break, so the card is unmarked
                // afterwards.
                ProcessingCards.Remove(card);
            }
        }

        /// <summary>
        /// Unlike RequestProcess, the caller waits. It first waits for any running Process on the
        /// card to finish, then runs fresh Process passes while any rule is still at threshold.
        /// </summary>
        public static IEnumerator ProcessAndWait(PlayableCard card)
        {
            if (card == null)
            {
                yield break;
            }

            while (card != null && ProcessingCards.Contains(card))
            {
                yield return null;
            }

            while (card != null && HasTriggeredEffect(card))
            {
                SmallSigilStatusEffectBehaviour behaviour = card.GetComponent<SmallSigilStatusEffectBehaviour>();
                if (behaviour == null)
                {
                    break;
                }

                // Yielding the Coroutine returned by StartCoroutine makes this coroutine wait
                // until Process finishes.
                yield return behaviour.StartCoroutine(Process(card));
                yield return null;
            }
        }

        /// <summary>
        /// Adds the ability to this turn's triggered list when a GlobalTriggerHandler exists, then
        /// yields the card's own trigger sequence.
        /// </summary>
        private static IEnumerator RunSmallSigilTriggerSequence(PlayableCard card, Ability ability)
        {
            if (card == null)
            {
                yield break;
            }

            if (GlobalTriggerHandler.Instance != null)
            {
                GlobalTriggerHandler.Instance.AbilitiesTriggeredThisTurn.Add(ability);
            }

            yield return card.OnAbilityTriggered(ability);
        }

        public static SmallSigilCategory GetCategory(SmallSigilType type)
        {
            // Unregistered types fall back to Debuff.
            return Rules.TryGetValue(type, out SmallSigilRuleBase rule) ? rule.Category : SmallSigilCategory.Debuff;
        }

        public static SmallSigilAttribute GetAttribute(SmallSigilType type)
        {
            return Rules.TryGetValue(type, out SmallSigilRuleBase rule) ? rule.Attribute : SmallSigilAttribute.None;
        }

        public static SmallSigilRuleBase GetRule(SmallSigilType type)
        {
            return Rules.TryGetValue(type, out SmallSigilRuleBase rule) ? rule : null;
        }

        public static int GetBattleTriggerCount(PlayableCard card)
        {
            if (card == null)
            {
                return 0;
            }

            return BattleTriggerCounts.TryGetValue(card, out int count) ? count : 0;
        }

        /// <summary>
        /// Returns the new count: no entry gives 1, and the next call gives 2. A null card returns
        /// 0 without storing anything.
        /// </summary>
        public static int IncrementBattleTriggerCount(PlayableCard card)
        {
            if (card == null)
            {
                return 0;
            }

            int count = GetBattleTriggerCount(card);
            count++;
            BattleTriggerCounts[card] = count;
            return count;
        }

        public static void ResetBattleTriggerCount(PlayableCard card)
        {
            if (card == null)
            {
                return;
            }

            BattleTriggerCounts.Remove(card);
        }

        /// <summary>
        /// Forgets both the counter and the processing mark. A Process coroutine that is already
        /// running keeps going.
        /// </summary>
        public static void ClearCard(PlayableCard card)
        {
            if (card == null)
            {
                return;
            }

            BattleTriggerCounts.Remove(card);
            ProcessingCards.Remove(card);
        }

        /// <summary>
        /// Registered rules are kept.
        /// </summary>
        public static void ClearAll()
        {
            BattleTriggerCounts.Clear();
            ProcessingCards.Clear();
        }
    }
}
