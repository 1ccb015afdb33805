// The host's part: builds a small scene on the stand-in engine, walks the player by input, ticks the
// frame loop and prints each game message as it is sent and the agents' state at the end.
using System;
using System.Reflection;
using Game;
using Game.Gameplay;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // Each public static field of every type nested in MessageID is read as an int message
            // id and gets a printing subscriber, so each message sent during the run appears with
            // the game time, its group and field name, its sender and its data.
            foreach (var group in typeof(MessageID).GetNestedTypes())
            {
                foreach (var id in group.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var name = group.Name + "." + id.Name;
                    Messages.Subscribe((int)id.GetValue(null), "example", (sender, data) =>
                        Console.WriteLine($"{Time.time,6:F2}s  {name}  from {sender} {data}"));
                }
            }

            var scene = new Scene();
            var collectable = Scene.Add<CollectableInteractiveObject>("Key", new Vector3(0f, 1f, 1.2f));
            collectable.gameObject.layer = LayerMask.NameToLayer("Interactive");
            collectable.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            var trap = Scene.Add<Trap>("Trap", Vector3.zero);
            trap.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            trap.gameObject.AddComponent<Animator>();
            trap.gameObject.AddComponent<AudioSource>();

            // The first tick lets the director's Start run, so the printout shows the state after
            // the agents spawned and IsGameRunning was set.
            Engine.Tick();
            Console.WriteLine($"Game running: {scene.Director.IsGameRunning}; player at {scene.Player.Position}, enemy at {scene.Enemy.Position}");

            collectable.Interact(scene.Player);
            Console.WriteLine($"Player holds: {scene.Player.HoldingItem}");

            // The trap is spawned at z 4, straight ahead of the player, who starts at the origin
            // facing +z.
            scene.Zombie.SpawnTrap(new Vector3(0f, 0f, 4f));
            // Two seconds of full forward input followed by one second with none. The player can
            // walk toward the trap and then settles, so the final printout shows where it stopped.
            UnityEngine.Input.SetAxis("Vertical", 1f);
            Engine.Run(2f);
            UnityEngine.Input.SetAxis("Vertical", 0f);
            Engine.Run(1f);

            Console.WriteLine($"Player at {scene.Player.Position}, health {scene.Player.Health}, in trap {scene.Player.IsInsideTrap}");
            Console.WriteLine($"Enemy at {scene.Enemy.Position}, health {scene.Enemy.Health}, hears {scene.Zombie.AudioThreat.type} at {scene.Zombie.AudioThreat.position}");
        }
    }
}
