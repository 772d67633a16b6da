/*
 * Checks each mark's rule on a first-act board. Stacks are added, then frames or attack sequences
 * run. Health, attack, damage, remaining stacks and triggered abilities then show how often each
 * rule fired and what it spent. The last tests check that damage and ProcessAndWait resolve marks
 * at their threshold, and that destroying SmallSigilBehaviour resets the battle trigger count.
 */
using System.Linq;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace GALROVIA.SmallSigils.Tests
{
    public class RuleTests : PluginTest
    {
        [Fact]
        public void Blaze_deals_one_damage_every_two_stacks()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5);
            // Five Burning stacks fire twice, each time spending 2 stacks for 1 damage. Health
            // goes from 5 to 3, and the 1 stack left is under the threshold.
            SmallSigilManager.AddStacks(card, SmallSigilType.Burning, 5);
            MonoBehaviour.RunFrames();

            Assert.Equal(3, card.Health);
            Assert.Equal(1, SmallSigilManager.GetStacks(card, SmallSigilType.Burning));
            Assert.Equal(2, Triggers.AbilitiesTriggeredThisTurn.Count(a => a == IconOf(typeof(BurningStatusEffect))));
        }

        [Fact]
        public void Poison_kills_at_four_stacks_unless_made_of_stone()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5);
            PlayableCard stone = PutOnBoard(DefenderSlot, 1, 5, Ability.MadeOfStone);
            // Both cards reach 4 Poison. The plain card dies and leaves its slot empty, while the
            // Made of Stone card survives with its Poison count at 0.
            SmallSigilManager.AddStacks(card, SmallSigilType.Poison, 4);
            SmallSigilManager.AddStacks(stone, SmallSigilType.Poison, 4);
            MonoBehaviour.RunFrames();

            Assert.True(card.Dead);
            Assert.Null(AttackerSlot.Card);
            Assert.False(stone.Dead);
            Assert.Equal(0, SmallSigilManager.GetStacks(stone, SmallSigilType.Poison));
        }

        [Fact]
        public void Gluttony_buffs_every_three_stacks_and_kills_on_the_third_trigger()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5);
            // Nine stacks give three triggers of 3. Each trigger adds 1 attack and 1 health (1 to
            // 4, 5 to 8), and the third trigger kills the card.
            SmallSigilManager.AddStacks(card, SmallSigilType.Gluttony, 9);
            MonoBehaviour.RunFrames();

            Assert.True(card.Dead);
            Assert.Equal(4, card.Attack);
            Assert.Equal(8, card.Health);
        }

        [Fact]
        public void Blood_shows_and_never_triggers()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5);
            // Blood keeps all 9 stacks and fires nothing, yet its icon is among the active ability
            // icons.
            SmallSigilManager.AddStacks(card, SmallSigilType.Blood, 9);
            MonoBehaviour.RunFrames();

            Assert.Equal(9, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));
            Assert.Empty(Triggers.AbilitiesTriggeredThisTurn);
            Assert.Contains(IconOf(typeof(BloodStatusEffect)), card.GetComponentsInChildren<AbilityIconInteractable>(false).Select(icon => icon.Ability));
        }

        [Fact]
        public void Slow_loses_an_attack_every_three_stacks()
        {
            PlayableCard attacker = PutOnBoard(AttackerSlot, 1, 5);
            // Each cancelled attack spends 3 Slow. Seven stacks cancel two sequences, and the 1
            // stack left lets the third attack land.
            SmallSigilManager.AddStacks(attacker, SmallSigilType.Slow, 7);
            AttackSequence();
            AttackSequence();
            Assert.Equal(0, Combat.DamageDealtThisPhase);
            Assert.Equal(1, SmallSigilManager.GetStacks(attacker, SmallSigilType.Slow));

            AttackSequence();
            Assert.Equal(1, Combat.DamageDealtThisPhase);
            Assert.Equal(1, SmallSigilManager.GetStacks(attacker, SmallSigilType.Slow));
        }

        [Fact]
        public void Speed_attacks_once_more_every_three_stacks_in_that_sequence_only()
        {
            PlayableCard attacker = PutOnBoard(AttackerSlot, 1, 5);
            PlayableCard defender = PutOnBoard(DefenderSlot, 1, 10);
            // Seven Speed stacks pay 6 for two extra strikes, so the defender takes 3 damage (10
            // to 7) and 1 stack is kept. The next sequence strikes only once.
            SmallSigilManager.AddStacks(attacker, SmallSigilType.Speed, 7);
            AttackSequence();
            Assert.Equal(7, defender.Health);
            Assert.Equal(1, SmallSigilManager.GetStacks(attacker, SmallSigilType.Speed));

            AttackSequence();
            Assert.Equal(6, defender.Health);

            // 3 Speed and 3 Slow: Slow cancels the first of the two strikes.
            SmallSigilManager.AddStacks(attacker, SmallSigilType.Speed, 2);
            SmallSigilManager.AddStacks(attacker, SmallSigilType.Slow, 3);
            AttackSequence();
            Assert.Equal(5, defender.Health);
            Assert.Equal(0, SmallSigilManager.GetStacks(attacker, SmallSigilType.Speed) + SmallSigilManager.GetStacks(attacker, SmallSigilType.Slow));

            // Two Speed stacks are under the threshold, so there is one strike and both stacks
            // stay.
            SmallSigilManager.AddStacks(attacker, SmallSigilType.Speed, 2);
            AttackSequence();
            Assert.Equal(4, defender.Health);
            Assert.Equal(2, SmallSigilManager.GetStacks(attacker, SmallSigilType.Speed));
        }

        [Fact]
        public void Damage_resolves_a_card_at_threshold_and_destroying_the_behaviour_clears_its_state()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5);
            // A second SmallSigilBehaviour still leaves only one SmallSigilTriggerBehaviour on the
            // card.
            card.gameObject.AddComponent<SmallSigilBehaviour>();
            Assert.Single(card.GetComponents<SmallSigilTriggerBehaviour>());

            SmallSigilManager.AddStacks(card, SmallSigilType.Burning, 2);
            // The hit takes health from 5 to 4. The 2 Burning stacks then fire for 1 more damage
            // (to 3), and the count is already 0 when the TakeDamage routine ends.
            Assert.Equal(0, StacksWhenDone(card.TakeDamage(1, null), card, SmallSigilType.Burning));
            Assert.Equal(3, card.Health);

            SmallSigilManager.AddStacks(card, SmallSigilType.Gluttony, 3);
            MonoBehaviour.RunFrames();
            // Three Gluttony stacks record one battle trigger, and destroying the behaviour resets
            // the count to 0.
            Assert.Equal(1, SmallSigilRuleManager.GetBattleTriggerCount(card));
            Object.Destroy(card.GetComponent<SmallSigilBehaviour>());
            Assert.Equal(0, SmallSigilRuleManager.GetBattleTriggerCount(card));
        }

        [Fact]
        public void ProcessAndWait_resolves_until_nothing_is_at_threshold()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5);
            // ProcessAndWait fully resolves a bare Burning component set to 4: two triggers of 2
            // stacks take health from 5 to 3.
            card.gameObject.AddComponent<BurningStatusEffect>().SetSeverity(4);

            Assert.Equal(0, StacksWhenDone(SmallSigilRuleManager.ProcessAndWait(card), card, SmallSigilType.Burning));
            Assert.Equal(3, card.Health);
        }
    }
}
