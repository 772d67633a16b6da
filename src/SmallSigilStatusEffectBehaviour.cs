/*
 * Base component for one small sigil on a card. It keeps a severity count and mirrors it as two
 * card mods that hold the icon ability repeated severity times. One is a temporary mod tagged with
 * CardModSingletonName; the other sits in Info.Mods, tagged with the "_DISPLAY" id. Start reads
 * the severity back from whichever mods exist, and AddSeverity and SetSeverity change it. Each of
 * these then calls SyncEffectMods, which rebuilds both mods from scratch. ClearDisplayMod and
 * ClearAllEffectMods strip the mods without that rebuild.
 */
using System.Collections.Generic;
using InscryptionAPI.Card;
using DiskCardGame;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// 小型特殊咒印的效果 Behaviour 基类。
    /// 图标名称：普通图标由 SmallSigilStatusEffectManager.Register 的 rulebookName 决定。
    ///
    /// 使用方式：
    ///  - 继承此类
    ///  - 实现 CardModSingletonName
    ///  - 通过 SmallSigilStatusEffectManager.Register 注册
    /// </summary>
    public abstract class SmallSigilStatusEffectBehaviour : SpecialCardBehaviour
    {
        /// <summary>
        /// 此咒印实例对应的唯一单例名，建议使用带插件GUID前缀的名字，例如 "GALROVIA_Burning"。
        /// </summary>
        public abstract string CardModSingletonName { get; }

        /// <summary>
        /// With CardModSingletonName "X", this is "X_DISPLAY".
        /// </summary>
        protected string DisplayModSingletonName
        {
            get { return CardModSingletonName + "_DISPLAY"; }
        }

        /// <summary>
        /// 咒印能力可继承的咒印分类。
        /// 默认false，子类可按需覆盖。
        /// </summary>
        public virtual bool EffectCanBeInherited
        {
            get { return false; }
        }

        /// <summary>
        /// Looked up by the runtime subclass type, so it is null until that exact type has been
        /// registered with SmallSigilStatusEffectManager.
        /// </summary>
        public AbilityInfo IconAbilityInfo
        {
            get { return SmallSigilStatusEffectManager.GetIconAbilityInfo(GetType()); }
        }

        /// <summary>
        /// Number of copies of the icon ability placed in each mod.
        /// </summary>
        public int EffectSeverity { get; protected set; }

        /// <summary>
        /// Restores the severity from mods already on the card, then rebuilds the mods to match it.
        /// </summary>
        protected virtual void Start()
        {
            if (PlayableCard == null)
            {
                return;
            }

            AbilityInfo iconInfo = IconAbilityInfo;
            if (iconInfo == null)
            {
                return;
            }

            EffectSeverity = GetExistingSeverity(iconInfo.ability);
            SyncEffectMods();
        }

        /// <summary>
        /// Counts copies of the ability in temporary mods tagged with this sigil's id. Only when
        /// that count is 0 does it count copies in the display mods. Example: a temporary mod
        /// listing the ability three times returns 3 without looking at Info.Mods.
        /// </summary>
        private int GetExistingSeverity(Ability ability)
        {
            if (PlayableCard == null || PlayableCard.Info == null || ability == Ability.None)
            {
                return 0;
            }

            int severityFromTemporaryMods = 0;
            foreach (CardModificationInfo mod in PlayableCard.TemporaryMods)
            {
                if (mod == null || mod.singletonId != CardModSingletonName || mod.abilities == null)
                {
                    continue;
                }

                foreach (Ability modAbility in mod.abilities)
                {
                    if (modAbility == ability)
                    {
                        severityFromTemporaryMods++;
                    }
                }
            }

            if (severityFromTemporaryMods > 0)
            {
                return severityFromTemporaryMods;
            }

            int severityFromDisplayMods = 0;
            foreach (CardModificationInfo mod in PlayableCard.Info.Mods)
            {
                if (mod == null || mod.singletonId != DisplayModSingletonName || mod.abilities == null)
                {
                    continue;
                }

                foreach (Ability modAbility in mod.abilities)
                {
                    if (modAbility == ability)
                    {
                        severityFromDisplayMods++;
                    }
                }
            }

            return severityFromDisplayMods;
        }

        public void AddSeverity(int amount)
        {
            // Zero and negative amounts are ignored; lowering goes through SetSeverity.
            if (PlayableCard == null || amount <= 0)
            {
                return;
            }

            EffectSeverity += amount;
            SyncEffectMods();
        }

        public void SetSeverity(int amount)
        {
            if (PlayableCard == null)
            {
                return;
            }

            // Negative values clamp to 0; for example, -2 becomes 0, which removes both mods.
            EffectSeverity = amount < 0 ? 0 : amount;
            SyncEffectMods();
        }

        /// <summary>
        /// Old mods are removed before new ones are added, so the ability count on the card equals
        /// EffectSeverity instead of accumulating across calls.
        /// </summary>
        private void SyncEffectMods()
        {
            if (PlayableCard == null || PlayableCard.Info == null)
            {
                return;
            }

            RemoveTemporaryEffectMod();
            RemoveDisplayEffectMod();

            // At 0 the mods are only removed and the card is redrawn.
            if (EffectSeverity <= 0)
            {
                PlayableCard.OnStatsChanged();
                PlayableCard.RenderCard();
                return;
            }

            CardModificationInfo tempMod = CreateEffectMod();
            // An empty mod, which happens when no icon is registered, is not added.
            if (tempMod != null && tempMod.abilities != null && tempMod.abilities.Count > 0)
            {
                PlayableCard.AddTemporaryMod(tempMod);
            }

            CardModificationInfo displayMod = CreateDisplayMod();
            if (displayMod != null && displayMod.abilities != null && displayMod.abilities.Count > 0)
            {
                PlayableCard.Info.Mods.Add(displayMod);
            }

            PlayableCard.OnStatsChanged();
            PlayableCard.RenderCard();
        }

        private void RemoveTemporaryEffectMod()
        {
            if (PlayableCard == null)
            {
                return;
            }

            // Only the first temporary mod with this id is removed.
            CardModificationInfo oldMod = PlayableCard.TemporaryMods.Find(x => x != null && x.singletonId == CardModSingletonName);
            if (oldMod == null)
            {
                return;
            }

            PlayableCard.RemoveTemporaryMod(oldMod, true);
        }

        private void RemoveDisplayEffectMod()
        {
            if (PlayableCard == null || PlayableCard.Info == null)
            {
                return;
            }

            // FindAll collects the matches first, so Info.Mods is not modified while it is being
            // searched.
            List<CardModificationInfo> oldMods = PlayableCard.Info.Mods.FindAll(x => x != null && x.singletonId == DisplayModSingletonName);
            if (oldMods.Count == 0)
            {
                return;
            }

            foreach (CardModificationInfo oldMod in oldMods)
            {
                PlayableCard.Info.Mods.Remove(oldMod);
            }
        }

        private CardModificationInfo CreateEffectMod()
        {
            CardModificationInfo mod = new CardModificationInfo();
            mod.singletonId = CardModSingletonName;
            mod.nonCopyable = true;

            AbilityInfo iconInfo = IconAbilityInfo;
            if (iconInfo == null)
            {
                return mod;
            }

            // Severity 3 gives a mod listing the icon ability three times.
            for (int i = 0; i < EffectSeverity; i++)
            {
                mod.AddAbilities(iconInfo.ability);
            }

            return mod;
        }

        private CardModificationInfo CreateDisplayMod()
        {
            CardModificationInfo mod = new CardModificationInfo();
            mod.singletonId = DisplayModSingletonName;
            mod.nonCopyable = true;

            AbilityInfo iconInfo = IconAbilityInfo;
            if (iconInfo == null)
            {
                return mod;
            }

            for (int i = 0; i < EffectSeverity; i++)
            {
                mod.AddAbilities(iconInfo.ability);
            }

            return mod;
        }

        /// <summary>
        /// 快照用：只清理显示用 mod 上的图标，不清数值和临时效果。
        /// </summary>
        public void ClearDisplayMod()
        {
            if (PlayableCard == null || PlayableCard.Info == null)
            {
                return;
            }

            // EffectSeverity and the temporary mod stay, so the next sync recreates the display
            // mod.
            RemoveDisplayEffectMod();
            PlayableCard.OnStatsChanged();
            PlayableCard.RenderCard();
        }

        public void ClearAllEffectMods()
        {
            if (PlayableCard == null || PlayableCard.Info == null)
            {
                return;
            }

            RemoveTemporaryEffectMod();
            RemoveDisplayEffectMod();

            // Set directly rather than through SyncEffectMods, so no new mods are added.
            EffectSeverity = 0;
            PlayableCard.OnStatsChanged();
            PlayableCard.RenderCard();
        }
    }
}
