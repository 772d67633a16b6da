/*
 * Ties a card object to the sigil system. On Awake it finds the PlayableCard on the same object,
 * registers it, and adds a SmallSigilTriggerBehaviour if none is attached. On destroy it clears
 * the card's rule and stack data.
 */
using DiskCardGame;
using UnityEngine;

namespace GALROVIA.SmallSigils
{
    public class SmallSigilBehaviour : MonoBehaviour
    {
        public PlayableCard Card
        {
            get;
            private set;
        }

        private void Awake()
        {
            Card = GetComponent<PlayableCard>();

            // Without a PlayableCard nothing is registered, and OnDestroy later does nothing.
            if (Card == null)
                return;

            SmallSigilManager.RegisterCard(Card);

            EnsureTriggerBehaviour();
        }

        private void EnsureTriggerBehaviour()
        {
            if (Card == null)
                return;

            SmallSigilTriggerBehaviour trigger =
                Card.GetComponent<SmallSigilTriggerBehaviour>();

            if (trigger == null)
                Card.gameObject.AddComponent<SmallSigilTriggerBehaviour>();
        }

        private void OnDestroy()
        {
            if (Card == null)
                return;

            SmallSigilRuleManager.ClearCard(Card);
            SmallSigilManager.ClearCard(Card);

            Card = null;
        }
    }
}
