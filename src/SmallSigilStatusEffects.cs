/*
 * Declares five component types that hold sigil stacks on a card, each named by one rule's
 * BehaviourType. They differ only in the card mod singleton name they return.
 */
namespace GALROVIA.SmallSigils
{
    public class BloodStatusEffect : SmallSigilStatusEffectBehaviour
    {
        /// <summary>
        /// Each subclass returns its own name, and SmallSigilManager finds components by exact
        /// type, so Blood, Burning, Gluttony, Poison and Slow stacks stay separate.
        /// </summary>
        public override string CardModSingletonName
        {
            get
            {
                return "GALROVIA_Blood";
            }
        }
    }

    public class BurningStatusEffect : SmallSigilStatusEffectBehaviour
    {
        public override string CardModSingletonName
        {
            get
            {
                return "GALROVIA_Burning";
            }
        }
    }

    public class GluttonyStatusEffect : SmallSigilStatusEffectBehaviour
    {
        public override string CardModSingletonName
        {
            get
            {
                return "GALROVIA_Gluttony";
            }
        }
    }

    public class PoisonStatusEffect : SmallSigilStatusEffectBehaviour
    {
        public override string CardModSingletonName
        {
            get
            {
                return "GALROVIA_Poison";
            }
        }
    }

    public class SlowStatusEffect : SmallSigilStatusEffectBehaviour
    {
        public override string CardModSingletonName
        {
            get
            {
                return "GALROVIA_Slow";
            }
        }
    }
}
