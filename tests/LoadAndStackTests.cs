/*
 * Covers loading and stack bookkeeping. The plug-in registers six mark abilities with icons and
 * keeps its patches until the loader object is destroyed, and a missing icon file drops only its
 * own mark. Stack changes made through SmallSigilManager are mirrored as temporary and display
 * mods, and a re-added behaviour can rebuild its count from either.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using DiskCardGame;
using HarmonyLib;
using Xunit;

namespace GALROVIA.SmallSigils.Tests
{
    public class LoadAndStackTests : PluginTest
    {
        /// <summary>
        /// Counts Harmony-patched methods whose patch owners include the plug-in's GUID, so the
        /// count is zero only once all of its patches are gone.
        /// </summary>
        private static int PatchedMethodCount()
        {
            return Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.PluginGuid));
        }

        [Fact]
        public void Loading_registers_the_six_marks_and_patches_until_destroyed()
        {
            // The two arrays are parallel: index i pairs a rulebook name with its behaviour type.
            string[] names = { "Blaze", "Poison", "Gluttony", "Blood", "Slow", "Speed" };
            System.Type[] behaviours = { typeof(BurningStatusEffect), typeof(PoisonStatusEffect), typeof(GluttonyStatusEffect), typeof(BloodStatusEffect), typeof(SlowStatusEffect), typeof(SpeedStatusEffect) };
            // The rulebook description is a non-public instance field, so it is read by
            // reflection.
            FieldInfo description = typeof(AbilityInfo).GetField("rulebookDescription", BindingFlags.Instance | BindingFlags.NonPublic);

            for (int i = 0; i < names.Length; i++)
            {
                AbilityInfo info = AbilitiesUtil.GetInfo(IconOf(behaviours[i]));
                Assert.Equal(names[i], info.rulebookName);
                Assert.NotEmpty((string)description.GetValue(info));
                Assert.True(info.canStack && info.passive && SmallSigilStatusEffectManager.IsSmallSigilAbility(info.ability));
                Assert.NotNull(SmallSigilStatusEffectManager.GetIconTexture(behaviours[i]));
            }

            // Five methods are patched while the plug-in is loaded. Destroying the loader must
            // remove all of these patches and clear Plugin.Instance.
            Assert.Equal(5, PatchedMethodCount());
            UnityEngine.Object.Destroy(Loader);
            Assert.Equal(0, PatchedMethodCount());
            Assert.Null(Plugin.Instance);
        }

        [Fact]
        public void A_missing_icon_skips_that_mark_alone()
        {
            string icon = Path.Combine(Paths.PluginPath, "GalroVia_Speed.png");
            // Renaming the Speed icon hides it from Initialize. The finally block renames it back
            // even if an assert fails.
            File.Move(icon, icon + ".away");

            try
            {
                // Initialize only starts clean once the static registrations are forgotten. After
                // that, Speed maps to Ability.None while Slow still registers.
                ForgetRegisteredMarks();
                SmallSigilStatusEffectManager.Initialize(Plugin.PluginGuid);
                Assert.Equal(Ability.None, IconOf(typeof(SpeedStatusEffect)));
                Assert.NotEqual(Ability.None, IconOf(typeof(SlowStatusEffect)));
            }
            finally
            {
                File.Move(icon + ".away", icon);
                // Forgetting and reinitializing again restores all six marks for later tests,
                // because the registrations are static.
                ForgetRegisteredMarks();
                SmallSigilStatusEffectManager.Initialize(Plugin.PluginGuid);
            }
        }

        private static void ForgetRegisteredMarks()
        {
            foreach (string table in new[] { "Effects", "IconTextures" })
                ((IDictionary)typeof(SmallSigilStatusEffectManager).GetField(table, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        [Fact]
        public void Stacks_are_added_set_removed_all_or_nothing_and_cleared_as_icon_mods()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 3);
            SmallSigilManager.AddStacks(card, SmallSigilType.Blood, 2);
            // Adding zero or a negative amount leaves the count at 2.
            SmallSigilManager.AddStacks(card, SmallSigilType.Blood, 0);
            SmallSigilManager.AddStacks(card, SmallSigilType.Blood, -1);
            Assert.Equal(2, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));

            SmallSigilManager.SetStacks(card, SmallSigilType.Blood, 5);
            // Removal is all or nothing. Removing 6 from 5 fails and changes nothing, removing 0
            // also reports false, and removing 2 leaves 3.
            Assert.False(SmallSigilManager.RemoveStacks(card, SmallSigilType.Blood, 6));
            Assert.False(SmallSigilManager.RemoveStacks(card, SmallSigilType.Blood, 0));
            Assert.True(SmallSigilManager.RemoveStacks(card, SmallSigilType.Blood, 2));
            Assert.Equal(3, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));

            Ability blood = IconOf(typeof(BloodStatusEffect));
            // Three stacks appear as three copies of the Blood ability, both in the temporary mod
            // GALROVIA_Blood and in the card info's GALROVIA_Blood_DISPLAY mod.
            Assert.Equal(3, card.TemporaryMods.Single(mod => mod.singletonId == "GALROVIA_Blood").abilities.Count(a => a == blood));
            Assert.Equal(3, card.Info.Mods.Single(mod => mod.singletonId == "GALROVIA_Blood_DISPLAY").abilities.Count(a => a == blood));

            // Clearing drops both mods.
            SmallSigilManager.ClearStacks(card, SmallSigilType.Blood);
            Assert.Equal(0, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));
            Assert.Empty(card.TemporaryMods);
            Assert.Empty(card.Info.Mods);
        }

        [Fact]
        public void Snapshot_clears_display_or_all_mods_and_a_readded_component_rebuilds_its_stacks()
        {
            PlayableCard card = PutOnBoard(AttackerSlot, 1, 3);
            SmallSigilManager.AddStacks(card, SmallSigilType.Blood, 3);

            // Without temporary mods the stacks come back from the display mod.
            card.TemporaryMods.Clear();
            ReAddBloodComponent(card);
            Assert.Equal(3, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));

            // ClearDisplayMod removes only the info mod. The one temporary mod that remains is
            // enough for a new component to restore 3 stacks.
            SmallSigilManager.GetBehaviourForRule(card, SmallSigilType.Blood).ClearDisplayMod();
            Assert.Empty(card.Info.Mods);
            Assert.Single(card.TemporaryMods);
            ReAddBloodComponent(card);
            Assert.Equal(3, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));

            // ClearAllEffectMods removes both sources, so the count reads 0.
            SmallSigilManager.GetBehaviourForRule(card, SmallSigilType.Blood).ClearAllEffectMods();
            Assert.Empty(card.Info.Mods);
            Assert.Empty(card.TemporaryMods);
            Assert.Equal(0, SmallSigilManager.GetStacks(card, SmallSigilType.Blood));
        }

        /// <summary>
        /// Swaps in a fresh Blood component and runs frames so it can rebuild its stacks from
        /// whichever mod is left.
        /// </summary>
        private static void ReAddBloodComponent(PlayableCard card)
        {
            UnityEngine.Object.Destroy(SmallSigilManager.GetBehaviourForRule(card, SmallSigilType.Blood));
            card.gameObject.AddComponent<BloodStatusEffect>();
            UnityEngine.MonoBehaviour.RunFrames();
        }
    }

    public class SmallSigilDataTests
    {
        [Fact]
        public void Removal_is_all_or_nothing_and_zero_is_gone()
        {
            // Needs no card or plug-in. Three Burning stacks survive a failed removal of 4, and
            // removing exactly 3 leaves 0.
            SmallSigilData data = new SmallSigilData();
            data.AddStacks(SmallSigilType.Burning, 3);
            Assert.False(data.RemoveStacks(SmallSigilType.Burning, 4));
            Assert.Equal(3, data.GetStacks(SmallSigilType.Burning));
            Assert.True(data.RemoveStacks(SmallSigilType.Burning, 3));
            Assert.Equal(0, data.GetStacks(SmallSigilType.Burning));

            data.SetStacks(SmallSigilType.Poison, 2);
            data.SetStacks(SmallSigilType.Poison, 0);
            Assert.Equal(0, data.GetStacks(SmallSigilType.Poison));
        }
    }
}
