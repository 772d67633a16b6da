/*
 * Draws a row of small stack icons on Part 1 cards. A postfix on
 * CardAbilityIcons.UpdateAbilityIcons attaches a SmallSigilAbilityIcons component when the card
 * has none and clones one of the card's normal ability icons into up to five hidden slots. It then
 * fills the slots with the active sigil types in a fixed order. A type with more than one stack
 * gets a stack-numbered texture from the community patch, and each icon is tinted by its rule's
 * attribute. A second postfix prunes the list of shown icons. A third removes small sigil
 * abilities from the card's normal shown abilities, so they appear only in this row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DiskCardGame;
using HarmonyLib;
using InscryptionCommunityPatch.Card;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// Per-card state kept on the CardAbilityIcons object: the cloned slots, the icons currently
    /// shown, and the tint colors.
    /// </summary>
    public class SmallSigilAbilityIcons : ManagedBehaviour
    {
        public Material smallSigilMat;

        /// <summary>
        /// Cloned icon slots for the small row, topped up to five by CreateSmallSigilSlots; slot i
        /// is drawn at row position i.
        /// </summary>
        public List<AbilityIconInteractable> part1AbilityIcons = new List<AbilityIconInteractable>();
        public List<GameObject> smallSigilIconGroups = new List<GameObject>();
        /// <summary>
        /// Icons filled in by AddSmallSigilIcons; ResetSmallSigilController prunes entries that are
        /// destroyed or hidden.
        /// </summary>
        public List<AbilityIconInteractable> abilityIcons = new List<AbilityIconInteractable>();

        /// <summary>
        /// Tints chosen by GetColor from a rule's Attribute: Fire, Poison, and None (which also
        /// covers any other value).
        /// </summary>
        public Color fireColor = new Color(1f, 0.15f, 0.05f, 1f);
        public Color poisonColor = new Color(0.15f, 1f, 0.15f, 1f);
        public Color noneColor = new Color(0.45f, 0.22f, 0.08f, 1f);
    }

    [HarmonyPatch]
    internal static class SmallSigilAbilityIconsPatch
    {
        /// <summary>
        /// Caps the row. With all six sigil types active, only the first five in display order get
        /// an icon, so Speed is dropped.
        /// </summary>
        private const int MaxSmallSigilIcons = 5;

        /// <summary>
        /// Slots run leftward: slot i sits at StartX - XSpacing * i, so slots 0 to 4 land at 0.4,
        /// 0.26, 0.12, -0.02 and -0.16.
        /// </summary>
        private const float StartX = 0.4f;
        private const float XSpacing = 0.14f;

        private const float IconY = 0.75f;

        private static readonly Vector3 IconScale = new Vector3(0.1f, 0.075f, 1f);

        /// <summary>
        /// Runs after each icon refresh. It adds the controller if needed, tops up the slots, hides
        /// them all, then shows one slot per active sigil type.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CardAbilityIcons), "UpdateAbilityIcons")]
        private static void AddSmallSigilIcons(CardAbilityIcons __instance, PlayableCard playableCard)
        {
            if (__instance == null)
                return;

            // Only Part 1 saves get the small row; elsewhere nothing is created or changed.
            if (!SaveManager.SaveFile.IsPart1)
                return;

            if (playableCard == null)
                return;

            SmallSigilAbilityIcons controller = __instance.GetComponent<SmallSigilAbilityIcons>();

            if (controller == null)
                controller = __instance.gameObject.AddComponent<SmallSigilAbilityIcons>();

            if (controller == null)
                return;

            if (controller.part1AbilityIcons == null)
                return;

            // This runs on every refresh while fewer than five slots exist, so a slot whose clone
            // failed is retried next time.
            if (controller.part1AbilityIcons.Count < MaxSmallSigilIcons)
                CreateSmallSigilSlots(__instance, controller);

            if (controller.part1AbilityIcons.Count == 0)
                return;

            // Every slot is hidden first, so a type whose stacks fell to zero since the last
            // refresh no longer shows.
            for (int i = 0; i < controller.part1AbilityIcons.Count; i++)
            {
                AbilityIconInteractable oldIcon = controller.part1AbilityIcons[i];

                if (oldIcon != null)
                    oldIcon.gameObject.SetActive(false);
            }

            // Display order is Burning, Poison, Gluttony, Blood, Slow, Speed; a type is listed
            // only while its stack count is above zero.
            List<SmallSigilType> activeTypes = new List<SmallSigilType>();

            if (SmallSigilManager.GetStacks(playableCard, SmallSigilType.Burning) > 0)
                activeTypes.Add(SmallSigilType.Burning);

            if (SmallSigilManager.GetStacks(playableCard, SmallSigilType.Poison) > 0)
                activeTypes.Add(SmallSigilType.Poison);

            if (SmallSigilManager.GetStacks(playableCard, SmallSigilType.Gluttony) > 0)
                activeTypes.Add(SmallSigilType.Gluttony);

            if (SmallSigilManager.GetStacks(playableCard, SmallSigilType.Blood) > 0)
                activeTypes.Add(SmallSigilType.Blood);

            if (SmallSigilManager.GetStacks(playableCard, SmallSigilType.Slow) > 0)
                activeTypes.Add(SmallSigilType.Slow);

            if (SmallSigilManager.GetStacks(playableCard, SmallSigilType.Speed) > 0)
                activeTypes.Add(SmallSigilType.Speed);

            if (activeTypes.Count == 0)
                return;

            // For example, 3 active types and 5 slots give 3 icons, while 6 active types give 5.
            int iconCount = Mathf.Min(
                activeTypes.Count,
                controller.part1AbilityIcons.Count,
                MaxSmallSigilIcons
            );

            for (int i = 0; i < iconCount; i++)
            {
                SmallSigilType type = activeTypes[i];
                Ability ability = GetAbility(type);

                // A type without an icon ability leaves its slot hidden, so a gap stays in the row
                // instead of the next type moving up.
                if (ability == Ability.None)
                    continue;

                AbilityIconInteractable icon = controller.part1AbilityIcons[i];

                if (icon == null)
                    continue;

                int stacks = SmallSigilManager.GetStacks(playableCard, type);

                if (stacks <= 0)
                    continue;

                icon.transform.localPosition = new Vector3(
                    StartX - XSpacing * i,
                    IconY,
                    0f
                );

                icon.transform.localScale = IconScale;

                Texture texture = GetTexture(type);

                // Without a texture the slot stays hidden and no ability is assigned to it.
                if (texture == null)
                    continue;

                icon.AssignAbility(
                    ability,
                    playableCard.Info,
                    playableCard
                );

                // Above one stack, the numbered texture is used when the lookup succeeds; one
                // stack, or a failed lookup, falls back to the plain texture.
                if (stacks > 1)
                {
                    Texture patchTexture = InvokePatchTexture(ability, stacks);

                    if (patchTexture != null)
                        icon.SetIcon(patchTexture);
                    else
                        icon.SetIcon(texture);
                }
                else
                {
                    icon.SetIcon(texture);
                }

                // Reading material gives this renderer its own material instance, so the tint does
                // not spread to the other slots that share the cloned material.
                Renderer renderer = icon.GetComponent<Renderer>();

                if (renderer != null)
                    renderer.material.color = GetColor(controller, type);

                icon.gameObject.SetActive(true);

                // The Contains check keeps duplicates out of the list across refreshes.
                if (!controller.abilityIcons.Contains(icon))
                    controller.abilityIcons.Add(icon);
            }
        }

        /// <summary>
        /// A second postfix on the same refresh drops destroyed or inactive icons from
        /// abilityIcons, so the list holds no hidden slots.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CardAbilityIcons), "UpdateAbilityIcons")]
        private static void ResetSmallSigilController(CardAbilityIcons __instance)
        {
            if (__instance == null)
                return;

            SmallSigilAbilityIcons controller = __instance.GetComponent<SmallSigilAbilityIcons>();

            if (controller == null)
                return;

            if (controller.abilityIcons == null)
                return;

            controller.abilityIcons.RemoveAll(icon =>
                icon == null ||
                !icon.gameObject.activeSelf
            );
        }

        /// <summary>
        /// Calls StackAbilityIcons.PatchTexture through reflection with a null target, so it works
        /// only as a static method. A missing method, a thrown exception or a non-Texture result
        /// all yield null.
        /// </summary>
        private static Texture InvokePatchTexture(Ability ability, int count)
        {
            if (count <= 1)
                return null;

            MethodInfo method = AccessTools.Method(typeof(StackAbilityIcons), "PatchTexture");

            if (method == null)
                return null;

            // The stack number is held within 2 to 99, so 150 stacks show as 99.
            int stackValue = Mathf.Clamp(count, 2, 99);

            try
            {
                object result = method.Invoke(
                    null,
                    new object[]
                    {
                        ability,
                        stackValue
                    }
                );

                return result as Texture;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Clones a normal ability icon under the same parent until the controller holds five
        /// slots. Each clone is named, placed, given the template's shared material, registered and
        /// left inactive.
        /// </summary>
        private static void CreateSmallSigilSlots(
            CardAbilityIcons instance,
            SmallSigilAbilityIcons controller
        )
        {
            if (instance == null)
                return;

            if (controller == null)
                return;

            AbilityIconInteractable baseIcon = null;

            // Passing true includes inactive children, so a hidden normal icon can still serve as
            // the template.
            AbilityIconInteractable[] interactables =
                instance.GetComponentsInChildren<AbilityIconInteractable>(true);

            foreach (AbilityIconInteractable interactable in interactables)
            {
                if (interactable == null)
                    continue;

                // Earlier clones carry this name prefix, so they are never picked as the template.
                if (interactable.gameObject.name.StartsWith("SmallSigilIcon_"))
                    continue;

                baseIcon = interactable;
                break;
            }

            // A card with no normal icon gets no slots; with an empty list, AddSmallSigilIcons
            // then returns early.
            if (baseIcon == null)
                return;

            // Starting from the current count means repeated calls only add the missing slots.
            // With 3 slots, this adds SmallSigilIcon_4 and SmallSigilIcon_5.
            int count = controller.part1AbilityIcons.Count;

            while (count < MaxSmallSigilIcons)
            {
                GameObject source = baseIcon.gameObject;

                GameObject copy = UnityEngine.Object.Instantiate(
                    source,
                    source.transform.parent
                );

                // A failed clone still advances count so the loop ends; the list stays short, and
                // the next refresh tries again.
                if (copy == null)
                {
                    count++;
                    continue;
                }

                copy.name = $"SmallSigilIcon_{count + 1}";

                copy.transform.localPosition = new Vector3(
                    StartX - XSpacing * count,
                    IconY,
                    0f
                );

                copy.transform.localScale = IconScale;

                AbilityIconInteractable copiedIcon =
                    copy.GetComponent<AbilityIconInteractable>();

                if (copiedIcon == null)
                {
                    UnityEngine.Object.Destroy(copy);
                    count++;
                    continue;
                }

                Renderer baseRenderer = baseIcon.GetComponent<Renderer>();
                Renderer copiedRenderer = copiedIcon.GetComponent<Renderer>();

                if (baseRenderer != null && copiedRenderer != null)
                    copiedRenderer.sharedMaterial = baseRenderer.sharedMaterial;

                controller.part1AbilityIcons.Add(copiedIcon);

                // Clones start hidden, and AddSmallSigilIcons activates only the ones it fills.
                copy.SetActive(false);

                count++;
            }
        }

        /// <summary>
        /// Maps each sigil type to the icon ability registered for its status effect component.
        /// Unknown types give Ability.None, which AddSmallSigilIcons skips.
        /// </summary>
        private static Ability GetAbility(SmallSigilType type)
        {
            switch (type)
            {
                case SmallSigilType.Burning:
                    return SmallSigilStatusEffectManager.GetIconAbility(typeof(BurningStatusEffect));

                case SmallSigilType.Poison:
                    return SmallSigilStatusEffectManager.GetIconAbility(typeof(PoisonStatusEffect));

                case SmallSigilType.Gluttony:
                    return SmallSigilStatusEffectManager.GetIconAbility(typeof(GluttonyStatusEffect));

                case SmallSigilType.Blood:
                    return SmallSigilStatusEffectManager.GetIconAbility(typeof(BloodStatusEffect));

                case SmallSigilType.Slow:
                    return SmallSigilStatusEffectManager.GetIconAbility(typeof(SlowStatusEffect));

                case SmallSigilType.Speed:
                    return SmallSigilStatusEffectManager.GetIconAbility(typeof(SpeedStatusEffect));

                default:
                    return Ability.None;
            }
        }

        /// <summary>
        /// Maps each type to the icon texture of its status effect component; a null result leaves
        /// the slot hidden.
        /// </summary>
        private static Texture GetTexture(SmallSigilType type)
        {
            switch (type)
            {
                case SmallSigilType.Burning:
                    return SmallSigilStatusEffectManager.GetIconTexture(typeof(BurningStatusEffect));

                case SmallSigilType.Poison:
                    return SmallSigilStatusEffectManager.GetIconTexture(typeof(PoisonStatusEffect));

                case SmallSigilType.Gluttony:
                    return SmallSigilStatusEffectManager.GetIconTexture(typeof(GluttonyStatusEffect));

                case SmallSigilType.Blood:
                    return SmallSigilStatusEffectManager.GetIconTexture(typeof(BloodStatusEffect));

                case SmallSigilType.Slow:
                    return SmallSigilStatusEffectManager.GetIconTexture(typeof(SlowStatusEffect));

                case SmallSigilType.Speed:
                    return SmallSigilStatusEffectManager.GetIconTexture(typeof(SpeedStatusEffect));

                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks the tint from the type's rule. No controller or no rule gives white; Fire, Poison
        /// and None use the controller's colors, and any other attribute falls back to noneColor.
        /// Burning's rule reports Fire and Poison's reports Poison.
        /// </summary>
        private static Color GetColor(
            SmallSigilAbilityIcons controller,
            SmallSigilType type
        )
        {
            if (controller == null)
                return Color.white;

            SmallSigilRuleBase rule = SmallSigilRuleManager.GetRule(type);

            if (rule == null)
                return Color.white;

            switch (rule.Attribute)
            {
                case SmallSigilAttribute.Fire:
                    return controller.fireColor;

                case SmallSigilAttribute.Poison:
                    return controller.poisonColor;

                case SmallSigilAttribute.None:
                    return controller.noneColor;
            }

            return controller.noneColor;
        }

        /// <summary>
        /// Postfix on the list of abilities the normal sigil slots show. It removes every small
        /// sigil ability, so these appear only in the small row.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CardAbilityIcons), "GetDistinctShownAbilities")]
        private static void HideSmallSigilsFromNormalIcons(ref List<Ability> __result)
        {
            if (__result == null)
                return;

            if (__result.Count == 0)
                return;

            __result.RemoveAll(ability =>
                SmallSigilStatusEffectManager.IsSmallSigilAbility(ability)
            );
        }
    }
}
