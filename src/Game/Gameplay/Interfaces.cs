using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A scene object the director initializes at start, resets on restart and deinitializes when
    /// it is destroyed.
    /// </summary>
    public interface IGameplayObject
    {
        bool IsInitialized { get; }
        GameplayDirector GameplayDirector { get; }
        void Initialize(GameplayDirector director);
        void Deinitialize();
        void Reset();
    }

    /// <summary>
    /// A part of an agent that follows the agent's lifecycle.
    /// </summary>
    public interface IAgentComponent
    {
        void Initialize(Agent agent);
        void Deinitialize(Agent agent);
        void Spawn(Agent agent);
        void Respawn(Agent agent);
        void Despawn(Agent agent);
    }

    /// <summary>
    /// Something the enemy can be drawn to, such as a noise.
    /// </summary>
    public interface IAttractivePoint
    {
        Transform Transform { get; }
    }

    public delegate void ReturnToCacheDelegate(ICacheableObject cacheableObject);

    /// <summary>
    /// A pooled object that gives itself back to its cache.
    /// </summary>
    public interface ICacheableObject
    {
        string ID { get; }
        ReturnToCacheDelegate ReturnToCache { set; }
    }
}
