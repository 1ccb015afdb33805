/*
 * Integer ids for the Messages bus, grouped by sender. Each group takes its own hundred, from
 * Noise at 100 to Enemy at 700, so no two of these ids collide.
 */
namespace Game
{
    /// <summary>
    /// Ids of the game messages, grouped by sender.
    /// </summary>
    public static class MessageID
    {
        public static class Noise
        {
            public const int Appeared = 100;
        }

        public static class Player
        {
            public const int ItemTaken = 200;
            public const int ItemDropped = 201;
            public const int Crouch = 202;
            public const int Paralyzed = 203;
        }

        public static class InteractiveObject
        {
            public const int Enter = 300;
            public const int Leave = 301;
            public const int PickupZoneEnter = 302;
            public const int PickupZoneLeave = 303;
            /// <summary>
            /// Sent by InteractiveObject.Interact after a successful interaction, with the object
            /// as sender and the agent as data.
            /// </summary>
            public const int Activated = 304;
        }

        public static class Trap
        {
            public const int Triggered = 400;
        }

        public static class Tutorial
        {
            public const int TriggerEnter = 500;
            public const int ZoneExit = 501;
        }

        public static class Hint
        {
            public const int ZoneEnter = 600;
            public const int ZoneExit = 601;
        }

        public static class Enemy
        {
            public const int KnockedDown = 700;
            /// <summary>
            /// SpawnManager subscribes to this and respawns the enemy at the first enemy spawn
            /// point.
            /// </summary>
            public const int Reanimated = 701;
        }
    }
}
