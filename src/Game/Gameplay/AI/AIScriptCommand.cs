/*
 * Base for scripted AI commands. Initialize binds the command to an agent. Activate loads a data
 * block, starts its timer, runs the subclass hook and plays any sound. Update then counts the
 * timer down until IsFinished is set. A negative Duration means no timeout, so the command stays
 * unfinished until Deactivate or a subclass ends it.
 */
using UnityEngine;

namespace Game.Gameplay.AI
{
    public abstract class AIScriptCommand
    {
        protected float m_RemainingTime;

        public abstract ECommandType Type { get; }
        public bool IsFinished { get; protected set; }
        public AIScriptCommandData Data { get; private set; }
        protected Agent Owner { get; private set; }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnUpdate(float deltaTime)
        {
            // Example: Duration 2 finishes after about two seconds of Update calls, while Duration
            // -1 never times out here.
            if (this.Data.Duration < 0.0f)
                return;

            m_RemainingTime -= Time.deltaTime;

            if (m_RemainingTime <= 0f)
                IsFinished = true;
        }

        public void Initialize(Agent agent)
        {
            this.Owner = agent;
            this.Owner.NavMeshAgent.updatePosition = true;
            this.Owner.NavMeshAgent.updateRotation = true;
        }

        public void Activate(AIScriptCommandData data)
        {
            this.Data = data;
            this.IsFinished = false;
            m_RemainingTime = this.Data.Duration;
            OnActivate();
            PlaySound();
        }

        public void Deactivate()
        {
            OnDeactivate();
            IsFinished = true;
        }

        public void Update(float deltaTime)
        {
            OnUpdate(deltaTime);
        }

        private void PlaySound()
        {
            if (this.Data.Sound == null)
                return;

            // 3D sounds play on the owner's own source, and all others play on the shared Scary
            // source.
            AudioSource source = this.Data.Is3DSound == true ? this.Owner.Audio : this.Owner.GameplayDirector.AudioManager.Scary;
            source.PlayOneShot(this.Data.Sound);
        }
    }
}
