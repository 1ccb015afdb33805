/*
 * Tells listeners when the player enters and leaves a hint zone. An optional linked interaction
 * can hold back both reports until it is finished. An entry that arrives while the zone is blocked
 * is retried every frame in OnUpdate, so the enter report goes out once the interaction finishes,
 * as long as the player is still inside.
 */
using UnityEngine;

namespace Game.Gameplay
{
    public class HintZone : Trigger
    {
        [SerializeField] private EHintZone m_Zone;
        [SerializeField] private InteractiveObject m_FinishedInteraction;

        /// <summary>
        /// Set once the enter report has gone out for the current visit, so that OnUpdate does not
        /// send it again.
        /// </summary>
        private bool m_IsEnterReported;

        public EHintZone HintType => m_Zone;
        public bool IsPlayerInside { get; private set; }

        protected override void OnTriggerEnter(Collider other)
        {
            base.OnTriggerEnter(other);

            if (!other.CompareTag("Player")) return;

            // Cleared only on the player's entry, so each visit reports its enter once.
            m_IsEnterReported = false;
            IsPlayerInside = true;
            
            if (IsBlockedByInteraction()) return;

            ReportHintZoneEnter();
        }

        protected override void OnTriggerExit(Collider other)
        {
            base.OnTriggerExit(other);

            if (!other.CompareTag("Player")) return;
            
            IsPlayerInside = false;
            
            // Leaving while the zone is blocked sends no exit report. In that case no enter report
            // was sent for the visit either.
            if (IsBlockedByInteraction()) return;

            Messages.Send(MessageID.Hint.ZoneExit, this, null);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (!IsPlayerInside) return;
            if (m_IsEnterReported) return;

            if (IsBlockedByInteraction()) return;

            ReportHintZoneEnter();
        }

        private bool IsBlockedByInteraction()
        {
            // With no linked interaction, the zone is never blocked.
            if (m_FinishedInteraction == null) return false;

            return !m_FinishedInteraction.IsFinished;
        }

        private void ReportHintZoneEnter()
        {
            Messages.Send(MessageID.Hint.ZoneEnter, this, null);
            m_IsEnterReported = true;
        }
    }   
}
