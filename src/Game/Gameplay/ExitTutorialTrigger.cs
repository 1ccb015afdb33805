/*
 * A trigger that, on player entry, sends the tutorial zone-exit message and then turns itself off.
 */
using UnityEngine;

namespace Game.Gameplay
{
    public class ExitTutorialTrigger : Trigger
    {
        protected override void OnTriggerEnter(Collider other)
        {
            // The base activation limit only gates the Enter event, not the message sent below.
            base.OnTriggerEnter(other);

            if (!other.CompareTag("Player")) return;
            
            Messages.Send(MessageID.Tutorial.ZoneExit, this, null);
            
            SetActive(false);
        }
    }
}
