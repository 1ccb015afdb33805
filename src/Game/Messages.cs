using System;
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// Game-wide message bus. Handlers are kept per message id; a handler whose subscriber has been
    /// destroyed is skipped and dropped.
    /// </summary>
    public static class Messages
    {
        private class Handler
        {
            public object Subscriber;
            public Action<object, object> Callback;
        }

        private static readonly Dictionary<int, List<Handler>> m_Handlers = new Dictionary<int, List<Handler>>();

        public static void Subscribe(int id, object subscriber, Action<object, object> handler)
        {
            if (!m_Handlers.TryGetValue(id, out var handlers))
            {
                handlers = new List<Handler>();
                m_Handlers.Add(id, handlers);
            }

            handlers.Add(new Handler { Subscriber = subscriber, Callback = handler });
        }

        public static void Send(int id, object sender, object data = null)
        {
            if (!m_Handlers.TryGetValue(id, out var handlers)) return;

            // Destroyed Unity objects compare equal to null only through their own operator.
            handlers.RemoveAll(obj => obj.Subscriber is UnityEngine.Object unityObject && unityObject == null);

            // A copy, so a handler may subscribe while the message is delivered.
            foreach (var handler in handlers.ToArray())
            {
                handler.Callback(sender, data);
            }
        }
    }
}
