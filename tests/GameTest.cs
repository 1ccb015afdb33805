using System.Collections.Generic;
using Example;
using Game;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests: a fresh stand-in engine, a seeded random and the shared scene.
    /// </summary>
    public abstract class GameTest
    {
        protected Scene Scene;

        protected GameTest()
        {
            Engine.Reset();
            UnityEngine.Random.InitState(1);
        }

        /// <summary>
        /// Builds the scene, lets the caller add to it, then ticks once so the director starts.
        /// </summary>
        protected Scene Start(bool isTutorial = false, System.Action<Scene> setup = null)
        {
            Scene = new Scene(isTutorial);
            setup?.Invoke(Scene);
            Engine.Tick();
            return Scene;
        }

        /// <summary>
        /// Records the data of every message sent with the id from now on (until the next reset).
        /// </summary>
        protected static List<object> Record(int id)
        {
            var sent = new List<object>();
            Messages.Subscribe(id, new GameObject("recorder"), (sender, data) => sent.Add(data ?? sender));
            return sent;
        }
    }
}
