namespace Game.Gameplay
{
    /// <summary>
    /// Base for the parts of an agent; the lifecycle calls arrive as overridable hooks.
    /// </summary>
    public class AgentComponent : BaseBehaviour, IAgentComponent
    {
        public Agent Owner { get; private set; }

        protected virtual void OnInitialize(Agent agent) { }

        protected virtual void OnSpawn(Agent agent) { }

        protected virtual void OnRespawn(Agent agent) { }

        protected virtual void OnDespawn(Agent agent) { }

        void IAgentComponent.Initialize(Agent agent)
        {
            Owner = agent;
            OnInitialize(agent);
        }

        void IAgentComponent.Deinitialize(Agent agent)
        {
            // Owner is kept: running coroutines of the component may still read it.
        }

        void IAgentComponent.Spawn(Agent agent)
        {
            OnSpawn(agent);
        }

        void IAgentComponent.Respawn(Agent agent)
        {
            OnRespawn(agent);
        }

        void IAgentComponent.Despawn(Agent agent)
        {
            OnDespawn(agent);
        }
    }
}
