/*
 * On player entry, reports which tutorial this trigger represents and then switches itself off.
 */
using UnityEngine;

namespace Game.Gameplay
{
    public class TutorialTrigger : Trigger
    {
        [SerializeField] private ETutorialType m_Tutorial;

        public ETutorialType Tutorial => m_Tutorial;

        protected override void OnTriggerEnter(Collider other)
        {
            base.OnTriggerEnter(other);

            if (!other.CompareTag("Player")) return;

            // The tutorial type goes out as the message data, so listeners can tell tutorial
            // triggers apart without a cast.
            Messages.Send(MessageID.Tutorial.TriggerEnter, this, Tutorial);
            SetActive(false);
        }
    }
}
