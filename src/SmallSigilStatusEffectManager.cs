/*
 * Creates one stackable, passive rulebook ability per behaviour subclass, using the icon loaded
 * from its file. It records the ability info and the texture keyed by behaviour type. Behaviours
 * read their icon ability from here to fill their mods, and IsSmallSigilAbility recognises these
 * abilities by a shared extended-property marker. Initialize must run before behaviours start, or
 * their IconAbilityInfo is null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DiskCardGame;
using BepInEx;
using InscryptionAPI.Card;
using InscryptionAPI.Helpers;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// 小型特殊咒印注册管理器。
    /// 图标名称：通过 Register 的 rulebookName 注册，内部使用统一的 SmallSigilProperty 标记。
    ///
    /// 扩展方式：
    ///  1. 继承 SmallSigilStatusEffectBehaviour。
    ///  2. 在插件初始化阶段调用本类 Register<T>(...)。
    ///  3. 在 SmallSigilRuleManager.RegisterRules() 中为该类型绑定触发规则。
    /// </summary>
    public static class SmallSigilStatusEffectManager
    {
        /// <summary>
        /// 小型特殊咒印统一标记。
        /// 规则：图标 AbilityInfo 的扩展属性 GALROVIA_SmallSigil = true。
        /// </summary>
        public const string SmallSigilProperty = "GALROVIA_SmallSigil";

        /// <summary>
        /// Filled only after AbilityManager.Add returns an entry.
        /// </summary>
        private static readonly Dictionary<Type, AbilityInfo> Effects = new Dictionary<Type, AbilityInfo>();
        /// <summary>
        /// Set before the ability is added, so a type can have a texture but no Effects entry.
        /// </summary>
        private static readonly Dictionary<Type, Texture> IconTextures = new Dictionary<Type, Texture>();

        public static void Initialize(string pluginGuid)
        {
            // Guards against registering twice. If every registration failed, Effects stays empty
            // and a later call tries again.
            if (Effects.Count > 0)
            {
                return;
            }

            Register<BurningStatusEffect>(
                pluginGuid,
                "Blaze",      
                "Every 2 Blaze, the bearer takes 1 damage.",
                "GalroVia_Blaze.png");

            Register<PoisonStatusEffect>(
                pluginGuid,
                "Poison",      
                "Every 4 Poison, the bearer dies.",
                "GalroVia_Poison.png");     

            Register<GluttonyStatusEffect>(
                pluginGuid,
                "Gluttony",      
                "Every 3 Gluttony, the bearer gains 1 Power and 1 Health. " +
                "After triggering 3 times in a battle, the bearer dies.",  
                "GalroVia_Gluttony.png"); 

            Register<BloodStatusEffect>(
                pluginGuid,
                "Blood",
                "Crimson everywhere, flesh growing wild.",
                "GalroVia_Blood.png");

            Register<SlowStatusEffect>(
                pluginGuid,
                "Slow",      
                "Every 3 Slow, the bearer loses its attack this turn.",                   
                "GalroVia_Slow.png");   

            Register<SpeedStatusEffect>(
                pluginGuid,
                "Speed",      
                "For every 3 Speed, attacks once.",                  
                "GalroVia_Speed.png");
        }

        private static void Register<T>(
            string pluginGuid,
            string rulebookName,
            string rulebookDescription,
            string iconFile)
            where T : SmallSigilStatusEffectBehaviour
        {
            // A missing icon file skips the whole registration, so GetIconAbilityInfo returns null
            // for that type.
            Texture2D icon = TextureHelper.GetImageAsTexture(iconFile, FilterMode.Point);
            if (icon == null)
            {
                return;
            }

            IconTextures[typeof(T)] = icon;

            AbilityInfo info = ScriptableObject.CreateInstance<AbilityInfo>();
            info.name = rulebookName;
            info.rulebookName = rulebookName;

            // The description is written by reflection into the non-public field; if the field is
            // not found, it stays unset.
            FieldInfo descriptionField = typeof(AbilityInfo).GetField(
                "rulebookDescription",
                BindingFlags.Instance | BindingFlags.NonPublic);

            if (descriptionField != null)
            {
                descriptionField.SetValue(info, rulebookDescription);
            }

            info.metaCategories = new List<AbilityMetaCategory>
            {
                AbilityMetaCategory.Part1Rulebook
            };

            // The extended property is the marker that IsSmallSigilAbility checks.
            info.SetCanStack(true, false);
            info.SetPassive(true);
            info.SetExtendedProperty(SmallSigilProperty, true);

            AbilityManager.FullAbility full = AbilityManager.Add(
                pluginGuid,
                info,
                typeof(T),
                icon);

            if (full == null)
            {
                return;
            }

            // Stores the entry's Info, whose ability value is what behaviours put into their mods.
            Effects[typeof(T)] = full.Info;
        }

        public static AbilityInfo GetIconAbilityInfo(Type behaviourType)
        {
            if (behaviourType == null)
            {
                return null;
            }

            if (Effects.TryGetValue(behaviourType, out AbilityInfo info))
            {
                return info;
            }

            return null;
        }

        public static Ability GetIconAbility(Type behaviourType)
        {
            AbilityInfo info = GetIconAbilityInfo(behaviourType);
            // Ability.None when the type is unregistered.
            return info == null ? Ability.None : info.ability;
        }

        public static Texture GetIconTexture(Type behaviourType)
        {
            if (behaviourType == null)
            {
                return null;
            }

            if (IconTextures.TryGetValue(behaviourType, out Texture texture))
            {
                return texture;
            }

            return null;
        }

        public static bool IsSmallSigilAbility(Ability ability)
        {
            if (ability == Ability.None)
            {
                return false;
            }

            AbilityInfo info = AbilitiesUtil.GetInfo(ability);
            if (info == null)
            {
                return false;
            }

            // Comparing with true treats an absent property as false.
            return info.GetExtendedPropertyAsBool(SmallSigilProperty) == true;
        }
    }
}
