/*
 * Registers Speed as a buff with threshold 0, which HasTriggeredEffect and Process skip, so this
 * Effect never runs from them. Speed stacks are spent by SpeedAttackPatch instead.
 */
using System;
using System.Collections;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// 速度：
    ///   规则本身不触发，每 3 层额外攻击一次由 SpeedAttackPatch 处理。
    /// 图标名称：GalroVia_Speed.png
    /// </summary>
    public class SpeedSigilRule : SmallSigilRuleBase
    {
        public override SmallSigilType Type { get { return SmallSigilType.Speed; } }
        public override Type BehaviourType { get { return typeof(SpeedStatusEffect); } }
        public override int Threshold { get { return 0; } }
        public override SmallSigilCategory Category { get { return SmallSigilCategory.Buff; } }
        public override SmallSigilAttribute Attribute { get { return SmallSigilAttribute.None; } }

        public override IEnumerator Effect(DiskCardGame.PlayableCard card)
        {
            yield break;
        }
    }
}
