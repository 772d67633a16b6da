// Stand-in for the game's community modding library (InscryptionAPI and its community patches),
// which no registry serves here: a small working replacement of the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using DiskCardGame;
using UnityEngine;

namespace InscryptionAPI.Card
{
    public static class AbilityManager
    {
        public class FullAbility
        {
            public FullAbility(AbilityInfo info)
            {
                Info = info;
            }

            public AbilityInfo Info { get; }
        }

        /// <summary>
        /// Gives the info a new Ability value, past the game's own and those added before, and adds
        /// it to the game's abilities.
        /// </summary>
        public static FullAbility Add(string guid, AbilityInfo info, Type behavior, Texture tex)
        {
            int highest = AbilitiesUtil.AllAbilities
                .Select(existing => (int)existing.ability)
                .Concat(Enum.GetValues<Ability>().Select(ability => (int)ability))
                .Max();

            info.ability = (Ability)(highest + 1);
            AbilitiesUtil.AllAbilities.Add(info);
            return new FullAbility(info);
        }
    }

    public static class AbilityExtensions
    {
        private static readonly ConditionalWeakTable<AbilityInfo, Dictionary<string, string>> ExtendedProperties =
            new ConditionalWeakTable<AbilityInfo, Dictionary<string, string>>();

        public static AbilityInfo SetCanStack(this AbilityInfo info, bool canStack = true, bool triggersOncePerStack = false)
        {
            info.canStack = canStack;
            info.triggersOncePerStack = triggersOncePerStack;
            return info;
        }

        public static AbilityInfo SetPassive(this AbilityInfo info, bool passive = true)
        {
            info.passive = passive;
            return info;
        }

        public static AbilityInfo SetExtendedProperty(this AbilityInfo info, string propertyName, object value)
        {
            ExtendedProperties.GetOrCreateValue(info)[propertyName] = value?.ToString();
            return info;
        }

        /// <summary>
        /// Null when the property is not set or is no bool.
        /// </summary>
        public static bool? GetExtendedPropertyAsBool(this AbilityInfo info, string propertyName)
        {
            if (ExtendedProperties.TryGetValue(info, out Dictionary<string, string> properties)
                && properties.TryGetValue(propertyName, out string value)
                && bool.TryParse(value, out bool result))
                return result;

            return null;
        }
    }
}

namespace InscryptionAPI.Helpers
{
    public static class TextureHelper
    {
        /// <summary>
        /// Loads the first file of that name under the plug-in folder, its subfolders included;
        /// null when there is none.
        /// </summary>
        public static Texture2D GetImageAsTexture(string fileName, FilterMode filterMode = FilterMode.Point)
        {
            string path = Directory.EnumerateFiles(Paths.PluginPath, fileName, SearchOption.AllDirectories).FirstOrDefault();

            if (path == null)
                return null;

            Texture2D texture = new Texture2D(2, 2);
            texture.name = Path.GetFileNameWithoutExtension(path);
            texture.filterMode = filterMode;
            return texture.LoadImage(File.ReadAllBytes(path)) ? texture : null;
        }
    }
}

namespace InscryptionCommunityPatch.Card
{
    public static class StackAbilityIcons
    {
        /// <summary>
        /// Draws the stack count on an ability's icon. Drawing is a renderer's work, so this
        /// stand-in returns a new texture named after the ability and the count.
        /// </summary>
        internal static Texture PatchTexture(Ability ability, int count)
        {
            AbilityInfo info = AbilitiesUtil.GetInfo(ability);
            Texture2D texture = new Texture2D(49, 49);
            texture.name = $"{(info == null ? ability.ToString() : info.rulebookName)} x{count}";
            return texture;
        }
    }
}
