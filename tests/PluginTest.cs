using System;
using System.Collections;
using DiskCardGame;
using GALROVIA.SmallSigils;
using UnityEngine;
using Xunit;

// The plug-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALROVIA.SmallSigils.Tests
{
    /// <summary>
    /// The first act's board with two facing slots, and the plug-in loaded as the loader loads it.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected readonly GameObject Loader = new GameObject("BepInEx");
        protected readonly GlobalTriggerHandler Triggers;
        protected readonly CombatPhaseManager Combat;
        protected readonly CardSlot AttackerSlot = new CardSlot();
        protected readonly CardSlot DefenderSlot = new CardSlot();

        protected PluginTest()
        {
            SaveManager.SaveFile.IsPart1 = true;
            GameObject game = new GameObject("Game");
            Triggers = game.AddComponent<GlobalTriggerHandler>();
            Combat = game.AddComponent<CombatPhaseManager>();
            AttackerSlot.opposingSlot = DefenderSlot;
            DefenderSlot.opposingSlot = AttackerSlot;
            Loader.AddComponent<Plugin>();
        }

        protected static PlayableCard PutOnBoard(CardSlot slot, int power, int health, params Ability[] abilities)
        {
            CardInfo info = ScriptableObject.CreateInstance<CardInfo>();
            info.name = "Card";
            info.baseAttack = power;
            info.baseHealth = health;
            info.abilities.AddRange(abilities);
            PlayableCard card = slot.CreateCardInSlot(info);
            card.gameObject.AddComponent<SmallSigilBehaviour>();
            return card;
        }

        protected void AttackSequence()
        {
            Combat.StartCoroutine(Combat.SlotAttackSequence(AttackerSlot));
            MonoBehaviour.RunFrames();
        }

        /// <summary>
        /// Runs the routine in a coroutine and reads the card's stacks of type the moment it ends.
        /// </summary>
        protected int StacksWhenDone(IEnumerator routine, PlayableCard card, SmallSigilType type)
        {
            int stacks = -1;
            Combat.StartCoroutine(Then());
            MonoBehaviour.RunFrames();
            return stacks;

            IEnumerator Then()
            {
                yield return routine;
                stacks = SmallSigilManager.GetStacks(card, type);
            }
        }

        protected static Ability IconOf(Type behaviourType)
        {
            return SmallSigilStatusEffectManager.GetIconAbility(behaviourType);
        }

        public void Dispose()
        {
            MonoBehaviour.RunFrames();
            UnityEngine.Object.Destroy(Loader);
        }
    }
}
