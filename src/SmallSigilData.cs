/*
 * A standalone stack counter per sigil type, backed by a dictionary in which a missing key means
 * zero stacks. Counts that reach zero or below are removed rather than stored.
 */
using System.Collections.Generic;
using DiskCardGame;

namespace GALROVIA.SmallSigils
{
    public class SmallSigilData
    {
        private readonly Dictionary<SmallSigilType, int> stacks = new Dictionary<SmallSigilType, int>();

        public int GetStacks(SmallSigilType type)
        {
            int value;

            if (stacks.TryGetValue(type, out value))
                return value;

            return 0;
        }

        public void AddStacks(SmallSigilType type, int amount)
        {
            // Zero or negative amounts are ignored rather than subtracted.
            if (amount <= 0)
                return;

            int current = GetStacks(type);

            stacks[type] = current + amount;
        }

        public bool RemoveStacks(SmallSigilType type, int amount)
        {
            if (amount <= 0)
                return false;

            int current = GetStacks(type);

            // Removal is all or nothing. With 2 stacks, removing 3 returns false and leaves 2,
            // while removing 2 returns true and deletes the key.
            if (current < amount)
                return false;

            int next = current - amount;

            if (next <= 0)
                stacks.Remove(type);
            else
                stacks[type] = next;

            return true;
        }

        public void SetStacks(SmallSigilType type, int amount)
        {
            // Setting zero or less is the same as clearing the type.
            if (amount <= 0)
            {
                stacks.Remove(type);
                return;
            }

            stacks[type] = amount;
        }

        public void Clear()
        {
            stacks.Clear();
        }
    }
}
