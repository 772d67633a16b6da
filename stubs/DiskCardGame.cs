// Stand-in for the card game that hosts the plug-in (DiskCardGame): a plain stand-in, not the game.
// It keeps cards, slots and mods, damage and death, damage triggers, the combat phase's attack
// sequence, a card's ability icons and the save's act, as far as the plug-in and its host use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DiskCardGame
{
    public enum Ability
    {
        None = 0,
        MadeOfStone = 1
    }

    public enum AbilityMetaCategory
    {
        Part1Rulebook
    }

    public class AbilityInfo : ScriptableObject
    {
        public Ability ability;
        public string rulebookName;
#pragma warning disable CS0169 // the rulebook reads it; plug-ins set it through reflection
        private string rulebookDescription;
#pragma warning restore CS0169
        public List<AbilityMetaCategory> metaCategories = new List<AbilityMetaCategory>();
        public bool canStack;
        public bool triggersOncePerStack;
        public bool passive;
    }

    public static class AbilitiesUtil
    {
        /// <summary>
        /// The game's list of abilities; the modding library adds its own to it.
        /// </summary>
        public static readonly List<AbilityInfo> AllAbilities = new List<AbilityInfo>();

        public static AbilityInfo GetInfo(Ability ability)
        {
            return AllAbilities.Find(info => info.ability == ability);
        }
    }

    public class CardInfo : ScriptableObject
    {
        public int baseAttack;
        public int baseHealth;
        public List<Ability> abilities = new List<Ability>();

        public List<CardModificationInfo> Mods { get; set; } = new List<CardModificationInfo>();
    }

    public class CardModificationInfo
    {
        public int attackAdjustment;
        public int healthAdjustment;
        public List<Ability> abilities = new List<Ability>();
        public string singletonId;
        public bool nonCopyable;

        public CardModificationInfo()
        {
        }

        public CardModificationInfo(int attackAdjustment, int healthAdjustment)
        {
            this.attackAdjustment = attackAdjustment;
            this.healthAdjustment = healthAdjustment;
        }

        public void AddAbilities(params Ability[] added)
        {
            abilities.AddRange(added);
        }
    }

    public class ManagedBehaviour : MonoBehaviour
    {
    }

    public class TriggerReceiver : ManagedBehaviour
    {
        public virtual bool RespondsToTakeDamage(PlayableCard source)
        {
            return false;
        }

        public virtual IEnumerator OnTakeDamage(PlayableCard source)
        {
            yield break;
        }

        public virtual bool RespondsToCardGettingAttacked(PlayableCard source)
        {
            return false;
        }

        public virtual IEnumerator OnCardGettingAttacked(PlayableCard card)
        {
            yield break;
        }

        public virtual bool RespondsToTurnEnd(bool playerTurnEnd)
        {
            return false;
        }

        public virtual IEnumerator OnTurnEnd(bool playerTurnEnd)
        {
            yield break;
        }

        public virtual bool RespondsToDie(bool wasSacrifice, PlayableCard killer)
        {
            return false;
        }

        public virtual IEnumerator OnDie(bool wasSacrifice, PlayableCard killer)
        {
            yield break;
        }
    }

    public class SpecialCardBehaviour : TriggerReceiver
    {
        public PlayableCard PlayableCard
        {
            get { return GetComponent<PlayableCard>(); }
        }
    }

    public class CardAnimationController
    {
        /// <summary>
        /// The game plays the negation animation here; nothing is drawn in this stand-in.
        /// </summary>
        public void StrongNegationEffect()
        {
        }
    }

    public class PlayableCard : ManagedBehaviour
    {
        private int damageTaken;

        public CardInfo Info { get; internal set; }

        public CardSlot Slot { get; internal set; }

        public bool Dead { get; private set; }

        public CardAnimationController Anim { get; } = new CardAnimationController();

        public List<CardModificationInfo> TemporaryMods { get; } = new List<CardModificationInfo>();

        private IEnumerable<CardModificationInfo> AllMods
        {
            get { return Info.Mods.Concat(TemporaryMods); }
        }

        public int Attack
        {
            get { return Math.Max(0, Info.baseAttack + AllMods.Sum(mod => mod.attackAdjustment)); }
        }

        public int Health
        {
            get { return Info.baseHealth + AllMods.Sum(mod => mod.healthAdjustment) - damageTaken; }
        }

        public void AddTemporaryMod(CardModificationInfo mod)
        {
            TemporaryMods.Add(mod);
        }

        public void RemoveTemporaryMod(CardModificationInfo mod, bool updateDisplay = true)
        {
            TemporaryMods.Remove(mod);

            if (updateDisplay)
                RenderCard();
        }

        public bool HasAbility(Ability ability)
        {
            return Info.abilities.Contains(ability) || AllMods.Any(mod => mod.abilities.Contains(ability));
        }

        /// <summary>
        /// The slots this card strikes in its attack sequence, once each, in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<CardSlot> GetOpposingSlots()
        {
            return new List<CardSlot> { Slot.opposingSlot };
        }

        /// <summary>
        /// The damage, then death at 0 health, else every trigger on the card that responds.
        /// </summary>
        public IEnumerator TakeDamage(int damage, PlayableCard attacker)
        {
            damageTaken += damage;

            if (Health <= 0)
            {
                yield return Die(false, attacker);
                yield break;
            }

            foreach (TriggerReceiver receiver in GetComponents<TriggerReceiver>())
            {
                if (receiver.RespondsToTakeDamage(attacker))
                    yield return receiver.OnTakeDamage(attacker);
            }
        }

        public IEnumerator Die(bool wasSacrifice, PlayableCard killer = null, bool playSound = true)
        {
            if (Dead)
                yield break;

            Dead = true;

            if (Slot != null && Slot.Card == this)
                Slot.Card = null;

            Destroy(gameObject);
        }

        /// <summary>
        /// The game redraws the stat numbers here; none are drawn in this stand-in.
        /// </summary>
        public void OnStatsChanged()
        {
        }

        public void RenderCard()
        {
            foreach (CardAbilityIcons icons in GetComponentsInChildren<CardAbilityIcons>(true))
                icons.UpdateAbilityIcons(this);
        }

        /// <summary>
        /// The game plays the ability's trigger animation here; it takes no time in this stand-in.
        /// </summary>
        public IEnumerator OnAbilityTriggered(Ability ability)
        {
            yield break;
        }
    }

    public class CardSlot
    {
        public CardSlot opposingSlot;

        public PlayableCard Card { get; set; }

        /// <summary>
        /// Puts a new card made from info into this slot, its ability icon row as a child object
        /// holding one default icon.
        /// </summary>
        public PlayableCard CreateCardInSlot(CardInfo info)
        {
            GameObject cardObject = new GameObject(info.name);
            PlayableCard card = cardObject.AddComponent<PlayableCard>();
            card.Info = info;
            card.Slot = this;
            Card = card;

            GameObject iconsObject = new GameObject("CardAbilityIcons");
            iconsObject.transform.SetParent(cardObject.transform);
            CardAbilityIcons icons = iconsObject.AddComponent<CardAbilityIcons>();

            GameObject iconObject = new GameObject("DefaultIcon");
            iconObject.transform.SetParent(iconsObject.transform);
            iconObject.AddComponent<Renderer>().sharedMaterial = new Material();
            icons.defaultIcons.Add(iconObject.AddComponent<AbilityIconInteractable>());

            card.RenderCard();
            return card;
        }
    }

    public class AbilityIconInteractable : ManagedBehaviour
    {
        public Ability Ability { get; private set; }

        public void AssignAbility(Ability ability, CardInfo info, PlayableCard card)
        {
            Ability = ability;
        }

        public void SetIcon(Texture icon)
        {
            GetComponent<Renderer>().material.mainTexture = icon;
        }
    }

    public class CardAbilityIcons : ManagedBehaviour
    {
        public List<AbilityIconInteractable> defaultIcons = new List<AbilityIconInteractable>();

        /// <summary>
        /// Shows the card's distinct shown abilities on the default icons, one each, and hides
        /// the default icons left over.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAbilityIcons(PlayableCard playableCard)
        {
            List<Ability> shown = GetDistinctShownAbilities(playableCard.Info, playableCard.TemporaryMods);

            for (int i = 0; i < defaultIcons.Count; i++)
            {
                defaultIcons[i].gameObject.SetActive(i < shown.Count);

                if (i < shown.Count)
                    defaultIcons[i].AssignAbility(shown[i], playableCard.Info, playableCard);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Ability> GetDistinctShownAbilities(CardInfo info, List<CardModificationInfo> temporaryMods)
        {
            return info.abilities
                .Concat(info.Mods.Concat(temporaryMods).SelectMany(mod => mod.abilities))
                .Distinct()
                .ToList();
        }
    }

    public class CombatPhaseManager : ManagedBehaviour
    {
        public int DamageDealtThisPhase { get; private set; }

        /// <summary>
        /// The attacking card strikes each of its opposing slots in turn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator SlotAttackSequence(CardSlot slot)
        {
            PlayableCard attacker = slot.Card;

            if (attacker == null)
                yield break;

            foreach (CardSlot opposingSlot in attacker.GetOpposingSlots())
            {
                if (attacker.Dead)
                    yield break;

                yield return SlotAttackSlot(slot, opposingSlot);
            }
        }

        /// <summary>
        /// Damages the opposing card, or the opponent when that slot is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator SlotAttackSlot(CardSlot attackingSlot, CardSlot opposingSlot)
        {
            PlayableCard attacker = attackingSlot.Card;

            if (attacker == null)
                yield break;

            if (opposingSlot.Card != null)
                yield return opposingSlot.Card.TakeDamage(attacker.Attack, attacker);
            else
                DamageDealtThisPhase += attacker.Attack;
        }
    }

    public class GlobalTriggerHandler : ManagedBehaviour
    {
        public static GlobalTriggerHandler Instance { get; private set; }

        public List<Ability> AbilitiesTriggeredThisTurn = new List<Ability>();

        private void Awake()
        {
            Instance = this;
        }
    }

    public class SaveFile
    {
        public bool IsPart1 { get; set; }
    }

    public static class SaveManager
    {
        public static SaveFile SaveFile { get; } = new SaveFile();
    }
}
