using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Something an agent can use. A successful interaction marks the object finished and is
    /// announced with the Activated message, which linked objects such as kill zones listen to.
    /// </summary>
    public class InteractiveObject : BaseBehaviour
    {
        [SerializeField] private bool m_ShowInteraction = true;
        [SerializeField] private bool m_IsUsableByAI;

        /// <summary>
        /// Whether the player's sensor offers this object for interaction.
        /// </summary>
        public bool ShowInteraction => m_ShowInteraction;

        public bool IsUsableByAI => m_IsUsableByAI;

        /// <summary>
        /// True once the object has been used successfully.
        /// </summary>
        public bool IsFinished { get; private set; }

        #region Public Methods

        public bool Interact(Agent agent)
        {
            if (!OnInteract(agent)) return false;

            IsFinished = true;

            Messages.Send(MessageID.InteractiveObject.Activated, this, agent);
            return true;
        }

        /// <summary>
        /// Sets the object off from afar, e.g. by a scare; the agent may be null, and objects that
        /// need a user then refuse.
        /// </summary>
        public void RemoteInteraction(Agent agent)
        {
            Interact(agent);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Performs the object's own part of the interaction and tells whether it happened. A plain
        /// interactive object, such as a lever, only announces its activation.
        /// </summary>
        protected virtual bool OnInteract(Agent agent)
        {
            return true;
        }

        #endregion
    }
}
