/*
 * Names the small sigil kinds, plus the attribute and buff or debuff category values each rule
 * reports for its kind.
 */
namespace GALROVIA.SmallSigils
{
    public enum SmallSigilAttribute
    {
        None = 0,
        Fire = 1,
        Poison = 2
    }

    public enum SmallSigilCategory
    {
        Buff = 0,
        Debuff = 1
    }

    public enum SmallSigilType
    {
        Burning = 0,
        Poison = 1,
        Gluttony = 2,
        Blood = 3,
        Slow = 4,
        Speed = 5
    }
}
