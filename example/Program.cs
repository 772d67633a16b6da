// The start: does the mod loader's and the game's part, and no more. It sets up the first act's
// board, loads the plug-in, puts the marks named on the command line on two facing cards, plays
// the attacker's attack sequence and prints both cards.
using System;
using System.Linq;
using DiskCardGame;
using GALROVIA.SmallSigils;
using UnityEngine;

SaveManager.SaveFile.IsPart1 = true;
GameObject game = new GameObject("Game");
game.AddComponent<GlobalTriggerHandler>();
CombatPhaseManager combat = game.AddComponent<CombatPhaseManager>();
CardSlot attackerSlot = new CardSlot();
CardSlot defenderSlot = new CardSlot { opposingSlot = attackerSlot };
attackerSlot.opposingSlot = defenderSlot;

new GameObject("BepInEx").AddComponent<Plugin>();

PlayableCard attacker = PutOnBoard(attackerSlot, "Attacker", 1, 3);
PlayableCard defender = PutOnBoard(defenderSlot, "Defender", 1, 5);

foreach (string arg in args)
{
    bool forDefender = arg.StartsWith("defender:");
    string[] parts = arg.Substring(forDefender ? "defender:".Length : 0).Split('=');

    if (parts.Length != 2 || !Enum.GetNames<SmallSigilType>().Contains(parts[0]) || !int.TryParse(parts[1], out int count))
    {
        Console.WriteLine($"Skipped '{arg}': expected [defender:]TYPE=COUNT, TYPE one of {string.Join(", ", Enum.GetNames<SmallSigilType>())}");
        continue;
    }

    SmallSigilManager.AddStacks(forDefender ? defender : attacker, Enum.Parse<SmallSigilType>(parts[0]), count);
}

combat.StartCoroutine(combat.SlotAttackSequence(attackerSlot));
MonoBehaviour.RunFrames();

Print(attacker);
Print(defender);
Console.WriteLine($"Damage dealt to the opponent: {combat.DamageDealtThisPhase}");

static PlayableCard PutOnBoard(CardSlot slot, string name, int power, int health)
{
    CardInfo info = ScriptableObject.CreateInstance<CardInfo>();
    info.name = name;
    info.baseAttack = power;
    info.baseHealth = health;
    PlayableCard card = slot.CreateCardInSlot(info);
    card.gameObject.AddComponent<SmallSigilBehaviour>();
    return card;
}

static void Print(PlayableCard card)
{
    Console.WriteLine($"{card.Info.name}: {(card.Dead ? "dead" : "alive")}, {card.Attack} power, {card.Health} health");
    Console.WriteLine("  marks: " + string.Join(", ", Enum.GetValues<SmallSigilType>().Select(type => $"{type} {SmallSigilManager.GetStacks(card, type)}")));

    CardAbilityIcons icons = card.GetComponentsInChildren<CardAbilityIcons>(true)[0];
    Console.WriteLine("  sigil row: " + string.Join(", ", icons.defaultIcons.Where(icon => icon.gameObject.activeSelf).Select(icon => Name(icon.Ability))));

    SmallSigilAbilityIcons smallIcons = icons.GetComponent<SmallSigilAbilityIcons>();
    foreach (AbilityIconInteractable icon in smallIcons == null ? [] : smallIcons.part1AbilityIcons.Where(icon => icon.gameObject.activeSelf))
    {
        Material material = icon.GetComponent<Renderer>().material;
        Console.WriteLine($"  small icon: {Name(icon.Ability)}, texture {material.mainTexture.name}, tint {material.color}");
    }
}

static string Name(Ability ability)
{
    AbilityInfo info = AbilitiesUtil.GetInfo(ability);
    return info == null ? ability.ToString() : info.rulebookName;
}
