using DiskCardGame;

namespace GALROVIA.SmallSigils
{
    /// <summary>
    /// 速度：无动作。
    /// </summary>
    public class SpeedStatusEffect : SmallSigilStatusEffectBehaviour
    {
        /// <summary>
        /// Also decides the display mod id "GALROVIA_Speed_DISPLAY"; changing it orphans mods
        /// already on cards.
        /// </summary>
        public override string CardModSingletonName { get { return "GALROVIA_Speed"; } }
    }
}
