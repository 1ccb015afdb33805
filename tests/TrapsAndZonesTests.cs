/*
 * Exercises traps, trigger zones, hint, kill and dungeon zones, and the AI waypoint network inside
 * a simulated scene. Each test builds its objects in the setup callback passed to Start, then
 * moves the player by input or by teleporting between ticks. It checks recorded messages, played
 * clips, animator parameters and player state. The trap tests share m_Trap, which StartWithTrap
 * assigns, so the Traps and Played helpers only work after it has run.
 */
using System.Collections.Generic;
using Game.Gameplay;
using Game.Gameplay.AI;
using UnityEngine;
using Xunit;
using S = Example.Scene;

namespace Game.Tests
{
    public class TrapsAndZonesTests : GameTest
    {
        private Trap m_Trap;

        /// <summary>
        /// Creates an object named after T, adds a 2×2×2 trigger box centred one unit up, and then
        /// adds T to the same object. With that centre the box spans y 0..2 and ±1 on x and z
        /// around the position.
        /// </summary>
        private static T Zone<T>(Vector3 position) where T : Component
        {
            var box = S.Create(typeof(T).Name, position).AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(2f, 2f, 2f);
            box.center = Vector3.up;
            return box.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Places the only trap at z=-30, away from the player's path, with an "activate" bool
        /// parameter, a 5-second duration and three clips. The caller's setup runs after that, so
        /// it can add more objects.
        /// </summary>
        private void StartWithTrap(System.Action<S> setup = null)
        {
            Start(false, scene =>
            {
                m_Trap = Zone<Trap>(new Vector3(0f, 0f, -30f));
                m_Trap.gameObject.AddComponent<Animator>().AddParameter("activate", AnimatorControllerParameterType.Bool);
                m_Trap.gameObject.AddComponent<AudioSource>();
                // S.Set returns its target, which lets the two field writes nest on the same trap.
                S.Set(S.Set(m_Trap, "m_Duration", 5f), "m_Sounds", new Trap.Sounds { Spawned = S.Clip("trapSpawn"), Triggered = S.Clip("trapShut"), Despawned = S.Clip("trapOff") });
                setup?.Invoke(scene);
            });
        }

        private TrapsManager Traps => Scene.Director.TrapsManager;
        /// <summary>
        /// Clip names are in play order, so the last entry is the most recent sound.
        /// </summary>
        private List<string> Played => m_Trap.GetComponent<AudioSource>().Played.ConvertAll(clip => clip.name);

        [Fact]
        public void Trap_CatchesPlayerOnceAndGoesBackToCacheAfterLifetime()
        {
            StartWithTrap();
            // Record collects each message's payload, which lets the two lists be compared
            // directly.
            var triggered = Record(MessageID.Trap.Triggered);
            var noise = Record(MessageID.Noise.Appeared);
            var despawned = new List<Trap>();
            // The trap starts inactive, held in the cache until it is spawned.
            Assert.False(m_Trap.gameObject.activeSelf);

            Assert.Same(m_Trap, Traps.SpawnTrap(new Vector3(0f, 0.5f, 2f)));
            m_Trap.Despawned = despawned.Add;
            // With the only cached trap in use, a second spawn returns null.
            Assert.Null(Traps.SpawnTrap(Vector3.zero));
            Input.SetAxis("Vertical", 1f);
            // Holding forward for 2 seconds walks the player into the trap's box around z=2.
            Engine.Run(2f);

            Assert.True(Scene.Player.IsInsideTrap);
            var held = Scene.Player.Position;
            Engine.Run(1f);
            // While caught, the player stays put for a further second despite the forward input.
            Assert.Equal(held, Scene.Player.Position);
            Assert.Equal(triggered, noise);
            Assert.Equal(new object[] { m_Trap }, noise);
            // The enemy hears it at the nearest nav mesh point.
            Assert.Equal((AITargetType.Audio, new Vector3(0f, 0f, 2f)), (Scene.Zombie.AudioThreat.type, Scene.Zombie.AudioThreat.position));
            Assert.Equal(new[] { "trapSpawn", "trapShut" }, Played);
            var animator = m_Trap.GetComponent<Animator>();
            Assert.True(animator.GetBool("activate"));

            // Total run time since the spawn is now 2+1+2.1=5.1 seconds, just past the 5-second
            // duration, so the trap releases the player and despawns.
            Engine.Run(2.1f);
            Assert.False(Scene.Player.IsInsideTrap);
            Assert.False(animator.GetBool("activate"));
            Assert.Equal(Animator.StringToHash("ArmatureAction"), animator.lastPlayedState);
            Assert.Equal(new[] { m_Trap }, despawned);
            Assert.False(m_Trap.gameObject.activeSelf);
            // The player still has forward input, so they walk on once freed.
            Assert.True(Scene.Player.Position.z > held.z + 0.1f);
            // The trap is back in the cache, so spawning succeeds again.
            Assert.Same(m_Trap, Traps.SpawnTrap(new Vector3(0f, 0f, 20f)));
        }

        [Fact]
        public void Trap_HiddenPlayerPassesAndDeactivateLetsTheNextVictimGo()
        {
            var hidingPlace = default(HidingPlace);
            StartWithTrap(scene => hidingPlace = S.Set(S.Add<HidingPlace>("Wardrobe", Vector3.zero), "m_CameraHolder", S.Create("Holder", Vector3.up).transform));
            var triggered = Record(MessageID.Trap.Triggered);
            // The player hides before the trap appears at their position.
            hidingPlace.Interact(Scene.Player);
            Traps.SpawnTrap(Vector3.zero);
            Input.SetAxis("Vertical", 1f);

            // Six seconds is longer than the trap's 5-second duration, yet nothing triggers and
            // the hidden player does not move.
            Engine.Run(6f);
            Assert.Empty(triggered);
            Assert.Equal(Vector3.zero, Scene.Player.Position);

            // Leaving the hiding place exposes the player to a freshly spawned trap at the same
            // spot.
            hidingPlace.Interact(Scene.Player);
            Traps.SpawnTrap(Vector3.zero);
            Engine.Run(1f);

            // Deactivating before the duration ends releases the player early and plays the
            // despawn clip.
            m_Trap.Deactivate();
            Engine.Run(0.5f);
            Assert.Single(triggered);
            Assert.False(Scene.Player.IsInsideTrap);
            Assert.Equal("trapOff", Played[^1]);
            Assert.False(m_Trap.gameObject.activeSelf);
            Assert.True(Scene.Player.Position.z > 1f);
        }

        /// <summary>
        /// Teleports the player along z and ticks once per position, so zones see enter and leave
        /// between steps.
        /// </summary>
        private void MovePlayer(params float[] zs)
        {
            foreach (var z in zs)
            {
                Scene.Player.transform.position = new Vector3(0f, 0f, z);
                Engine.Tick();
            }
        }

        [Fact]
        public void Trigger_ListenersHearEnterAndLeaveUntilMaxActivations()
        {
            Trigger limited = null, unlimited = null;
            Start(setup: scene =>
            {
                limited = S.Set(Zone<Trigger>(new Vector3(0f, 0f, 3f)), "m_MaxActivations", 1);
                unlimited = Zone<Trigger>(new Vector3(0f, 0f, -3f));
            });
            var log = new List<string>();
            foreach (var trigger in new[] { limited, unlimited })
            {
                // Both zones are named "Trigger", so the log tells them apart only by order. Each
                // Enter counts an activation against the limit.
                trigger.Enter += (sender, other) => { log.Add(sender.name + "+"); sender.AddActivation(); };
                trigger.Leave += (sender, other) => log.Add(sender.name + "-");
            }

            // Trace: at 3 the limited zone enters, and at 0 it leaves. Back at 3 no Enter fires
            // because its limit of 1 is reached, but returning to 0 still raises its Leave. The
            // unlimited zone then logs +, - and + for -3, 0 and -3.
            MovePlayer(3f, 0f, 3f, 0f, -3f, 0f, -3f);
            Assert.Equal("Trigger+ Trigger- Trigger- Trigger+ Trigger- Trigger+", string.Join(" ", log));
        }

        [Fact]
        public void TutorialTriggers_ReportOnceAndExitEndsTheTutorialWait()
        {
            TutorialTrigger step = null;
            Start(true, scene =>
            {
                step = S.Set(Zone<TutorialTrigger>(new Vector3(0f, 0f, 3f)), "m_Tutorial", ETutorialType.Crouch);
                Zone<ExitTutorialTrigger>(new Vector3(0f, 0f, -3f));
            });
            var steps = Record(MessageID.Tutorial.TriggerEnter);
            var exits = Record(MessageID.Tutorial.ZoneExit);
            // Starting with true leaves the director waiting for the tutorial.
            Assert.True(Scene.Director.WaitForTutorial);

            S.Create("Crate", new Vector3(0f, 0f, 3f)).AddComponent<BoxCollider>();
            // A non-player collider inside the step zone reports nothing.
            Engine.Tick();
            Assert.Empty(steps);

            MovePlayer(3f, 0f, 3f, -3f, 0f, -3f);
            // Two visits report the step once, and the zone is then deactivated.
            Assert.Equal(new object[] { ETutorialType.Crouch }, steps);
            Assert.False(step.gameObject.activeSelf);
            // The exit zone is visited twice but reports once, and that clears the wait.
            Assert.Single(exits);
            Assert.False(Scene.Director.WaitForTutorial);
        }

        [Fact]
        public void HintZone_ReportsOncePerVisitAfterItsInteractionIsFinished()
        {
            InteractiveObject lever = null;
            Start(setup: scene =>
            {
                lever = S.Add<InteractiveObject>("Lever", new Vector3(5f, 0f, 0f));
                S.Set(Zone<HintZone>(new Vector3(0f, 0f, 3f)), "m_FinishedInteraction", lever);
            });
            var enters = Record(MessageID.Hint.ZoneEnter);
            var exits = Record(MessageID.Hint.ZoneExit);

            // Before the linked lever has been used, visits report nothing.
            MovePlayer(3f, 0f, 3f);
            Assert.Empty(enters);
            Assert.Empty(exits);

            lever.Interact(Scene.Player);
            Engine.Tick();
            S.Create("Crate", new Vector3(0f, 0f, 3f)).AddComponent<BoxCollider>();
            // The player is still at z=3 from the last move, so finishing the interaction yields
            // one enter without a new visit. The crate adds no second one.
            Engine.Run(0.5f);
            Assert.Single(enters);

            MovePlayer(0f, 3f, 0f);
            // Moving out, in and out again adds one enter and two exits.
            Assert.Equal(2, enters.Count);
            Assert.Equal(2, exits.Count);
        }

        [Fact]
        public void KillZone_KillsEnemyInsideWhenItsContainerIsClosedNotOpened()
        {
            OpenableInteractiveObject chest = null;
            Start(setup: scene =>
            {
                chest = S.Add<OpenableInteractiveObject>("Chest", new Vector3(5f, 0f, 0f));
                S.Set(Zone<KillZone>(new Vector3(0f, 0f, 10f)), "m_Activator", chest);
            });

            S.Add<InteractiveObject>("Lever", Vector3.zero).Interact(Scene.Player);
            chest.Interact(Scene.Player);
            Assert.True(Scene.Enemy.IsAlive);

            // No tick separates the two calls, so the kill happens inside the second Interact,
            // while the first left the enemy alive.
            chest.Interact(Scene.Player);
            Assert.False(Scene.Enemy.IsAlive);
        }

        [Fact]
        public void DungeonZone_IdlesHangingBodiesWhileThePlayerIsInside()
        {
            var bodies = new List<Animator>();
            Start(setup: scene =>
            {
                var zone = Zone<DungeonAnimatedZone>(new Vector3(0f, 0f, 3f));
                // Both bodies are children of the zone, and each gets its own Animator for the
                // zone to drive.
                for (int i = 0; i < 2; i++) bodies.Add(S.Add<HangingBody>("Body", Vector3.up, zone.transform).gameObject.AddComponent<Animator>());
            });

            MovePlayer(3f);
            Assert.All(bodies, body => Assert.True(body.GetBool("Idle")));
            MovePlayer(0f);
            Assert.All(bodies, body => Assert.False(body.GetBool("Idle")));
        }

        [Fact]
        public void WaypointNetwork_CollectsActivePatrolWaypointsAndGizmosDraw()
        {
            AIWaypointNetwork network = null;
            var points = new List<Transform>();
            Start(setup: scene =>
            {
                network = S.Add<AIWaypointNetwork>("Network", Vector3.zero);
                // Three patrol points are placed at x 0, 1 and 2 under the network, and the middle
                // one is disabled just after.
                for (int i = 0; i < 3; i++) points.Add(S.Add<AIPatrolWaypoint>("Patrol", new Vector3(i, 0f, 5f), network.transform).transform);
                points[1].gameObject.SetActive(false);
                S.Add<AIWaypoint>("Waypoint", Vector3.one, network.transform);
                var scare = S.Set(S.Add<PhysicalScaryObject>("Scare", new Vector3(3f, 0f, 3f)), "m_LookAt", points[0]);
                S.Set(scare, "Data", new[] { new PhysicalScaryObject.ObjectData { GameObject = scare.gameObject, ForcePoint = points[2] } });
                var sphere = S.Create("Sphere", Vector3.zero, scare.transform).AddComponent<SphereCollider>();
                sphere.isTrigger = true;
                sphere.gameObject.AddComponent<Trigger>();
                Zone<Trigger>(Vector3.one);
                Zone<KillZone>(Vector3.one);
                Zone<DungeonAnimatedZone>(Vector3.one);
            });

            // Only active patrol points are collected, in child order. The plain AIWaypoint child
            // is left out.
            Assert.Equal(new[] { points[0], points[2] }, network.Waypoints);
            // No assertion follows, so this passes as long as drawing all the objects above does
            // not throw.
            Engine.DrawGizmos();
        }
    }
}
