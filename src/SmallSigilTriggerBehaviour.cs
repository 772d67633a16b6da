/*
 * Hooks the game's damage trigger so that a card with any sigil at its threshold runs
 * SmallSigilRuleManager.Process inline, and the damage sequence waits for every trigger it causes.
 * The attack, turn-end and death hooks are overridden to report no response.
 */
using System.Collections;
using DiskCardGame;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// 小型特殊咒印统一触发组件。
    /// 图标名称：无。
    ///
    /// 这个组件只负责把原版战斗阶段抛出的受伤事件
    /// 转发给统一规则管理器，不再为每个小咒印单独写触发组件。
    ///
    /// 当前保留“受伤触发”入口，方便后续继续扩展其他小咒印类型。
    /// </summary>
    public class SmallSigilTriggerBehaviour : TriggerReceiver
    {
        private PlayableCard Card
        {
            // Fetched from the GameObject on every access rather than cached.
            get { return GetComponent<PlayableCard>(); }
        }

        public override bool RespondsToTakeDamage(PlayableCard source)
        {
            return Card != null && SmallSigilRuleManager.HasTriggeredEffect(Card);
        }

        public override IEnumerator OnTakeDamage(PlayableCard source)
        {
            if (Card == null)
            {
                yield break;
            }

            // Runs inside the trigger instead of using RequestProcess, so the trigger does not
            // finish before the effects.
            yield return SmallSigilRuleManager.Process(Card);
            yield break;
        }

        public override bool RespondsToCardGettingAttacked(PlayableCard source)
        {
            return false;
        }

        public override IEnumerator OnCardGettingAttacked(PlayableCard card)
        {
            yield break;
        }

        public override bool RespondsToTurnEnd(bool playerTurnEnd)
        {
            return false;
        }

        public override IEnumerator OnTurnEnd(bool playerTurnEnd)
        {
            yield break;
        }

        public override bool RespondsToDie(bool wasSacrifice, PlayableCard killer)
        {
            return false;
        }

        public override IEnumerator OnDie(bool wasSacrifice, PlayableCard killer)
        {
            yield break;
        }
    }
}
