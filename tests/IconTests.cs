/*
 * Checks how a card's marks are drawn in the first act: once stacks are added and frames run, a
 * controller next to the card's ability icons fills its first slots with one tinted icon for each
 * mark. A card placed outside the first act gets no controller.
 */
using System.Linq;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace GALROVIA.SmallSigils.Tests
{
    public class IconTests : PluginTest
    {
        [Fact]
        public void Marks_show_as_small_tinted_icons_in_the_first_act_only()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 5, Ability.MadeOfStone);
            SmallSigilManager.AddStacks(card, SmallSigilType.Speed, 1);
            SmallSigilManager.AddStacks(card, SmallSigilType.Slow, 2);
            SmallSigilManager.AddStacks(card, SmallSigilType.Blood, 5);
            SmallSigilManager.AddStacks(card, SmallSigilType.Gluttony, 2);
            SmallSigilManager.AddStacks(card, SmallSigilType.Poison, 3);
            SmallSigilManager.AddStacks(card, SmallSigilType.Burning, 1);
            MonoBehaviour.RunFrames();

            CardAbilityIcons icons = card.GetComponentsInChildren<CardAbilityIcons>(true)[0];
            SmallSigilAbilityIcons controller = icons.GetComponent<SmallSigilAbilityIcons>();
            Material[] shown = controller.part1AbilityIcons.Where(icon => icon.gameObject.activeSelf).Select(icon => icon.GetComponent<Renderer>().material).ToArray();
            // The first five slots run Burning, Poison, Gluttony, Blood, Slow, which is not the
            // order the stacks were added in.
            Assert.Equal(
                new[] { typeof(BurningStatusEffect), typeof(PoisonStatusEffect), typeof(GluttonyStatusEffect), typeof(BloodStatusEffect), typeof(SlowStatusEffect) }.Select(IconOf),
                controller.part1AbilityIcons.Take(5).Select(icon => icon.Ability));
            // Counts appear in texture names as "xN". Blaze holds one stack here and is expected
            // under its bare texture name.
            Assert.Equal(new[] { "GalroVia_Blaze", "Poison x3", "Gluttony x2", "Blood x5", "Slow x2" }, shown.Select(m => m.mainTexture.name));
            // Only Blaze and Poison get their own tints. The other three icons use noneColor.
            Assert.Equal(new[] { controller.fireColor, controller.poisonColor, controller.noneColor, controller.noneColor, controller.noneColor }, shown.Select(m => m.color));
            // The marks stay out of the distinct shown abilities, leaving only the card's own Made
            // of Stone.
            Assert.Equal(new[] { Ability.MadeOfStone }, icons.GetDistinctShownAbilities(card.Info, card.TemporaryMods));

            // With IsPart1 cleared, a newly placed card that gains stacks gets no
            // SmallSigilAbilityIcons.
            SaveManager.SaveFile.IsPart1 = false;
            PlayableCard other = PutOnBoard(DefenderSlot, 1, 5);
            SmallSigilManager.AddStacks(other, SmallSigilType.Blood, 2);
            Assert.Null(other.GetComponentsInChildren<SmallSigilAbilityIcons>(true).FirstOrDefault());
        }
    }
}
