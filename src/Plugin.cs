/*
 * Boots the BepInEx plugin: it records itself as the shared instance, initializes the status
 * effect manager, applies every Harmony patch in the assembly, and removes those patches when
 * destroyed.
 */
using BepInEx;
using HarmonyLib;

namespace GALROVIA.SmallSigils
{
    [BepInPlugin(PluginGuid, "GALROVIA Small Sigils", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "GALROVIA.SmallSigils";

        public static Plugin Instance
        {
            get;
            private set;
        }

        private Harmony harmony;

        private void Awake()
        {
            Instance = this;

            Logger.LogInfo("GALROVIA Small Sigils Loaded");

            // This runs before PatchAll, so the manager is set up before any patch is active.
            SmallSigilStatusEffectManager.Initialize(PluginGuid);

            harmony = new Harmony(PluginGuid);
            harmony.PatchAll();

            Logger.LogInfo("GALROVIA Small Sigils patches applied.");
        }

        private void OnDestroy()
        {
            if (harmony != null)
            {
                harmony.UnpatchSelf();
                harmony = null;
            }

            Instance = null;
        }
    }
}
