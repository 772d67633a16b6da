/*
 * Defines the per-type rules of the small sigil system. Each rule names its sigil type, the card
 * component that holds its stacks, a stack threshold and an Effect coroutine. From the threshold,
 * the base class derives whether the rule auto-triggers, whether a given count can trigger, and
 * how many stacks a trigger consumes. Five rules are declared: Blood and Slow have threshold 0, so
 * they never auto-trigger; Burning triggers at 2, Gluttony at 3 and Poison at 4.
 */
using System.Collections;
using DiskCardGame;

namespace GALROVIA.SmallSigils
{
    public abstract class SmallSigilRuleBase
    {
        public abstract SmallSigilType Type { get; }

        public abstract System.Type BehaviourType { get; }

        public abstract int Threshold { get; }

        public abstract IEnumerator Effect(PlayableCard card);

        /// <summary>
        /// A threshold of 0 or less turns auto-triggering off.
        /// </summary>
        public virtual bool AutoTrigger
        {
            get
            {
                return Threshold > 0;
            }
        }

        /// <summary>
        /// For example, Burning (threshold 2) gives false for 1 stack and true for 2 or more, while
        /// a rule with threshold 0 gives false for any count.
        /// </summary>
        public virtual bool CanTrigger(int currentStacks)
        {
            if (!AutoTrigger)
                return false;

            return currentStacks >= Threshold;
        }

        /// <summary>
        /// By default a trigger spends exactly the threshold, such as 4 stacks for Poison.
        /// </summary>
        public virtual int Consume
        {
            get
            {
                return Threshold;
            }
        }

        /// <summary>
        /// Debuff unless overridden; Gluttony is the only rule here that reports Buff.
        /// </summary>
        public virtual SmallSigilCategory Category
        {
            get
            {
                return SmallSigilCategory.Debuff;
            }
        }

        /// <summary>
        /// Selects the icon tint in SmallSigilAbilityIcons.GetColor.
        /// </summary>
        public virtual SmallSigilAttribute Attribute
        {
            get
            {
                return SmallSigilAttribute.None;
            }
        }
    }

    /// <summary>
    /// Blood stacks never auto-trigger, and its Effect does nothing.
    /// </summary>
    public class BloodSigilRule : SmallSigilRuleBase
    {
        public override SmallSigilType Type
        {
            get
            {
                return SmallSigilType.Blood;
            }
        }

        public override System.Type BehaviourType
        {
            get
            {
                return typeof(BloodStatusEffect);
            }
        }

        public override int Threshold
        {
            get
            {
                return 0;
            }
        }

        public override SmallSigilAttribute Attribute
        {
            get
            {
                return SmallSigilAttribute.None;
            }
        }

        public override IEnumerator Effect(PlayableCard card)
        {
            yield break;
        }
    }

    public class BurningSigilRule : SmallSigilRuleBase
    {
        public override SmallSigilType Type
        {
            get
            {
                return SmallSigilType.Burning;
            }
        }

        public override System.Type BehaviourType
        {
            get
            {
                return typeof(BurningStatusEffect);
            }
        }

        public override int Threshold
        {
            get
            {
                // Burning triggers from 2 stacks on; with Consume left at the default, each
                // trigger spends 2.
                return 2;
            }
        }

        public override SmallSigilCategory Category
        {
            get
            {
                return SmallSigilCategory.Debuff;
            }
        }

        public override SmallSigilAttribute Attribute
        {
            get
            {
                return SmallSigilAttribute.Fire;
            }
        }

        /// <summary>
        /// Each trigger deals 1 damage with no attacking card.
        /// </summary>
        public override IEnumerator Effect(PlayableCard card)
        {
            if (card == null)
                yield break;

            yield return card.TakeDamage(1, null);
        }
    }

    public class GluttonySigilRule : SmallSigilRuleBase
    {
        public override SmallSigilType Type
        {
            get
            {
                return SmallSigilType.Gluttony;
            }
        }

        public override System.Type BehaviourType
        {
            get
            {
                return typeof(GluttonyStatusEffect);
            }
        }

        public override int Threshold
        {
            get
            {
                return 3;
            }
        }

        public override SmallSigilCategory Category
        {
            get
            {
                return SmallSigilCategory.Buff;
            }
        }

        public override SmallSigilAttribute Attribute
        {
            get
            {
                return SmallSigilAttribute.None;
            }
        }

        /// <summary>
        /// Each trigger raises the trigger count the rule manager returns, then adds a temporary
        /// +1/+1. Counts 1 and 2 only add the bonus; count 3 or more adds it and then kills the
        /// card.
        /// </summary>
        public override IEnumerator Effect(PlayableCard card)
        {
            if (card == null)
                yield break;

            int triggerCount =
                SmallSigilRuleManager.IncrementBattleTriggerCount(card);

            CardModificationInfo mod =
                new CardModificationInfo(1, 1);

            card.AddTemporaryMod(mod);

            if (triggerCount >= 3)
            {
                yield return card.Die(false, null, true);
                yield break;
            }

            yield return null;
        }
    }

    public class PoisonSigilRule : SmallSigilRuleBase
    {
        public override SmallSigilType Type
        {
            get
            {
                return SmallSigilType.Poison;
            }
        }

        public override System.Type BehaviourType
        {
            get
            {
                return typeof(PoisonStatusEffect);
            }
        }

        public override int Threshold
        {
            get
            {
                return 4;
            }
        }

        public override SmallSigilCategory Category
        {
            get
            {
                return SmallSigilCategory.Debuff;
            }
        }

        public override SmallSigilAttribute Attribute
        {
            get
            {
                return SmallSigilAttribute.Poison;
            }
        }

        /// <summary>
        /// Kills the card when triggered, unless it has MadeOfStone, in which case the trigger has
        /// no effect.
        /// </summary>
        public override IEnumerator Effect(PlayableCard card)
        {
            if (card == null)
                yield break;

            if (card.HasAbility(Ability.MadeOfStone))
                yield break;

            yield return card.Die(false, null, true);
        }
    }

    /// <summary>
    /// Slow never auto-triggers; SlowAttackPatch reads its stacks directly when the card attacks.
    /// </summary>
    public class SlowSigilRule : SmallSigilRuleBase
    {
        public override SmallSigilType Type
        {
            get
            {
                return SmallSigilType.Slow;
            }
        }

        public override System.Type BehaviourType
        {
            get
            {
                return typeof(SlowStatusEffect);
            }
        }

        public override int Threshold
        {
            get
            {
                return 0;
            }
        }

        public override SmallSigilCategory Category
        {
            get
            {
                return SmallSigilCategory.Debuff;
            }
        }

        public override SmallSigilAttribute Attribute
        {
            get
            {
                return SmallSigilAttribute.None;
            }
        }

        /// <summary>
        /// This is empty because Slow acts by cancelling attacks rather than through an Effect.
        /// </summary>
        public override IEnumerator Effect(PlayableCard card)
        {
            yield break;
        }

        /// <summary>
        /// Returns true at 3 or more Slow stacks, the same cutoff SlowAttackPatch uses; it only
        /// reads and spends nothing.
        /// </summary>
        public bool CheckSlow(PlayableCard card)
        {
            if (card == null)
                return false;

            int stacks =
                SmallSigilManager.GetStacks(card, Type);

            if (stacks < 3)
                return false;

            return true;
        }
    }
}
