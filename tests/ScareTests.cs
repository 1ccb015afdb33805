/*
 * Checks scary objects and the scary manager. It covers which scares fire, how often, and under
 * what enemy, trigger and look conditions, and what the sound, physical, interaction and AI script
 * kinds do when activated. Scare builds a scary object with a range up to 3 and an activation clip
 * named after it. Lever wraps an interaction scare around a plain interactive object, and Fired
 * counts plays of a named clip on the scene's scary source. The manager is driven only by Engine
 * time, and Activate calls bypass it.
 */
using System.Linq;
using Game.Gameplay;
using Game.Gameplay.AI;
using UnityEngine;
using Xunit;
using static Example.Scene;
using ActivationType = Game.Gameplay.ScaryObject.EActivationType;

namespace Game.Tests
{
    public class ScareTests : GameTest
    {
        // A scare at the position with an activation sound named after it, in range of the player within 3.
        static T Scare<T>(string name, Vector3 position, ActivationType type = ActivationType.Immediate) where T : ScaryObject
        {
            // Only Max is set, so the range is the default Min up to 3 around the scare.
            var scare = Set(Set(Add<T>(name, position), "m_ActivationType", type), "m_Range", new FloatRange { Max = 3f });
            return Set(scare, "m_ActivationSound", Clip(name));
        }

        // An interaction scare that remotely uses a plain interactive object.
        static InteractionScaryObject Lever(string name, Vector3 position, ActivationType type = ActivationType.Immediate)
        {
            // The interaction target is a separate InteractiveObject at the same spot, so
            // activation uses it remotely.
            return Set(Scare<InteractionScaryObject>(name, position, type), "m_Interaction", Add<InteractiveObject>("Lever", position));
        }

        int Fired(string name) => Scene.Scary.Played.Count(clip => clip.name == name);

        [Fact]
        public void ScaryManager_FiresOneInRangeScarePerScanAndNothingForDeadPlayer()
        {
            Start(setup: scene =>
            {
                // "a" and "b" are 2 away and in range; "far" at 20 is out of range. "triggered" is
                // 1 away but has a Trigger child at z = 30 that the player never enters.
                Lever("a", new Vector3(0f, 0f, 2f));
                Lever("b", new Vector3(0f, 0f, -2f));
                Lever("far", new Vector3(0f, 0f, 20f));
                var triggered = Lever("triggered", new Vector3(1f, 0f, 0f));
                Add<BoxCollider>("Trigger", new Vector3(0f, 0f, 30f), triggered.transform).gameObject.AddComponent<Trigger>();
            });

            // Nothing fires by 0.45 s and one scare fires by 0.55 s, so the first scan falls
            // between.
            Engine.Run(0.45f);
            Assert.Empty(Scene.Scary.Played);
            Engine.Run(0.1f);
            Assert.Single(Scene.Scary.Played);
            Engine.Run(1.5f);
            // By about 2 s four scans have run, each firing one of "a" or "b", and never the far
            // or trigger-bound scare.
            Assert.Equal(4, Fired("a") + Fired("b"));
            Assert.Equal(0, Fired("far") + Fired("triggered"));

            // After the player dies no further scares fire.
            Scene.Player.TakeDamage(100f);
            Engine.Run(1f);
            Assert.Equal(4, Scene.Scary.Played.Count);
        }

        [Fact]
        public void ScaryManager_TypeCooldownFromSettingsBlocksTheNextScareOfThatType()
        {
            Start(setup: scene => Lever("often", new Vector3(0f, 0f, 2f), ActivationType.Often));

            // One fire within 15 s and a second by 16 s means the Often cooldown from settings
            // ends inside that window.
            Engine.Run(15f);
            Assert.Equal(1, Fired("often"));
            Engine.Run(1f);
            Assert.Equal(2, Fired("often"));
        }

        [Fact]
        public void ScaryManager_EnemyConditions_FloorAndDistanceThenCleanTargetOrTeleport()
        {
            ScaryObject floor = null, distant = null;
            Start(setup: scene =>
            {
                floor = Set(Lever("floor", new Vector3(0f, 0f, 2f)), "m_EnemyCondition", new ScaryObject.EnemyCondition { IsDifferentFloor = true, TeleportEnemy = true });
                distant = Set(Lever("distant", new Vector3(0f, 0f, 30f)), "m_EnemyCondition", new ScaryObject.EnemyCondition { MinDistance = 15f, CleanTarget = true });
            });
            var threat = Scene.Zombie.AudioThreat;

            // Nothing fires: "floor" is in range but the player is on the same floor, and
            // "distant" is out of range.
            Engine.Run(1f);
            Assert.Empty(Scene.Scary.Played);

            threat.Set(AITargetType.Audio, null, Vector3.one, 1f);
            // Activate skips the range check. The enemy is 10 from the player, under the 15
            // minimum, so it fails; teleported to (16, 0, 0) it is 16 away and passes.
            Assert.False(distant.Activate());
            Scene.Enemy.TeleportTo(new Vector3(16f, 0f, 0f));
            threat.Set(AITargetType.Audio, null, Vector3.one, 1f);
            Assert.True(distant.Activate());
            // CleanTarget clears the zombie's audio threat to None and does not move the enemy.
            Assert.Equal(AITargetType.None, threat.type);
            Assert.Equal(new Vector3(16f, 0f, 0f), Scene.Enemy.Position);

            // Raising the player to y = 1.6 counts as a different floor. TeleportEnemy then moves
            // the enemy to (0, 0, -20).
            Scene.Player.transform.position = new Vector3(0f, 1.6f, 0f);
            Assert.True(floor.Activate());
            Assert.Equal(new Vector3(0f, 0f, -20f), Scene.Enemy.Position);
        }

        [Fact]
        public void Scare_TriggerEntryFiresLimitedTimesWithDelayedSoundBreathingAndShake()
        {
            ScaryObject scare = null;
            Start(setup: scene =>
            {
                // Exactly two activations, 1 s duration, 0.5 s sound delay, breathing with
                // duration -1, and a 0.5 s camera shake.
                scare = Set(Set(Lever("scare", new Vector3(0f, 0f, 1f)), "m_Activations", new IntRange { Min = 2, Max = 2 }), "m_Duration", 1f);
                Set(Set(scare, "m_SoundDelay", 0.5f), "m_Breathing", new ScaryObject.PlayerBreathing { Duration = -1f });
                Set(scare, "m_CameraShake", new ScaryObject.PlayerCameraShake { Duration = 0.5f });
                var box = Add<BoxCollider>("Trigger", new Vector3(0f, 1f, 2f), scare.transform);
                box.isTrigger = true;
                box.gameObject.AddComponent<Trigger>();
            });
            var shake = Scene.Player.CameraAnimator;

            // Entering the trigger activates the scare: its clip is set but held back by the sound
            // delay, while the shake starts at once.
            Scene.Player.transform.position = new Vector3(0f, 0f, 3f);
            Engine.Tick();
            Assert.Equal("scare", Scene.Scary.clip.name);
            Assert.False(Scene.Scary.isPlaying);
            Assert.False(scare.IsExpired);
            Assert.True(shake.GetBool("shake"));
            // After 0.6 s the delayed clip is playing and breathing has started.
            Engine.Run(0.6f);
            Assert.True(Scene.Scary.isPlaying);
            Assert.NotEmpty(Scene.Breath.Played);
            Engine.Run(0.5f);
            // Past the 1 s duration the scare is expired.
            Assert.True(scare.IsExpired);

            // Two more leave and enter cycles still give only two plays, because the activation
            // limit is two.
            for (int i = 0; i < 2; i++)
            {
                Scene.Player.transform.position = Vector3.zero;
                Engine.Tick();
                Scene.Player.transform.position = new Vector3(0f, 0f, 3f);
                Engine.Tick();
            }
            Assert.Equal(2, Fired("scare"));
        }

        [Fact]
        public void Scare_ReadyOnlyWhilePlayerLooksAtItsPoint()
        {
            ScaryObject scare = null;
            // The look point is behind and below the player, at (0, 1, -5).
            Start(setup: scene => scare = Set(Lever("look", new Vector3(0f, 0f, 2f)), "m_LookAt", Create("Point", new Vector3(0f, 1f, -5f)).transform));

            Engine.Run(1f);
            Assert.False(scare.IsActivationReady);
            Scene.Player.transform.rotation = Quaternion.LookRotation(Vector3.back);
            // Turning the body back and tilting the camera down toward the point makes the scare
            // ready at once, without a tick.
            Scene.Player.Camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -2f, -1f));
            Assert.True(scare.IsActivationReady);
            Engine.Run(0.5f);
            Assert.Equal(1, Fired("look"));
        }

        [Fact]
        public void SoundScare_PlaysPrimaryThenSecondaryAtMixAtEachOnceThenWaitsReuseTime()
        {
            AudioSource audio = null;
            Start(setup: scene =>
            {
                // Two sound pairs with MixAt fractions of their primary, some clips given explicit
                // lengths, and a fixed 2 s reuse time.
                var scare = Scare<SoundScaryObject>("sound", new Vector3(0f, 0f, 2f), ActivationType.Rare);
                audio = scare.gameObject.AddComponent<AudioSource>();
                Set(scare, "m_SoundData", new[]
                {
                    new SoundScaryObject.SoundData { Primary = Clip("p1", 4f), Secondary = Clip("s1"), MixAt = 0.25f },
                    new SoundScaryObject.SoundData { Primary = Clip("p2"), Secondary = Clip("s2", 2f), MixAt = 0.5f },
                });
                Set(scare, "m_ReuseTime", new FloatRange { Min = 2f, Max = 2f });
            });

            Engine.Run(0.6f);
            // With the random seeded in the base constructor, the second pair is picked first.
            Assert.Equal(new[] { "p2" }, audio.Played.Select(clip => clip.name));
            Engine.Run(0.5f);
            // The secondary s2 starts once p2 reaches its MixAt point.
            Assert.Equal(new[] { "p2", "s2" }, audio.Played.Select(clip => clip.name));
            Engine.Run(4f);
            // Nothing more plays in the next 4 s.
            Assert.Equal(2, audio.Played.Count);
            Engine.Run(7f);
            // The next activations play the other pair, p1 then s1, before p2 comes round again.
            Assert.Equal(new[] { "p2", "s2", "p1", "s1", "p2" }, audio.Played.Select(clip => clip.name));
        }

        [Fact]
        public void PhysicalScare_PushesPropsTowardForcePointAndRattlesHangingItem()
        {
            Rigidbody prop = null;
            HangingNoiseMakingItem item = null;
            Start(setup: scene =>
            {
                prop = Add<Rigidbody>("Prop", new Vector3(0f, 1f, 2f));
                // The prop starts kinematic; the scare must switch that off to push it.
                prop.isKinematic = true;
                item = Add<HangingNoiseMakingItem>("Item", new Vector3(3f, 1f, 0f));
                item.gameObject.AddComponent<AudioSource>();
                Set(item, "m_Sounds", Sounds("rattle"));
                // The force point at (2, 1, 2) lies along +x from the prop at (0, 1, 2), so force
                // 5 gives a flattened velocity of (5, 0, 0).
                var point = Create("ForcePoint", new Vector3(2f, 1f, 2f)).transform;
                Set(Scare<PhysicalScaryObject>("physical", new Vector3(0f, 0f, 2f)), "Data", new[]
                {
                    new PhysicalScaryObject.ObjectData { GameObject = prop.gameObject, ForcePoint = point, Force = 5f },
                    new PhysicalScaryObject.ObjectData { GameObject = item.gameObject, ForcePoint = point },
                });
            });

            Engine.Run(0.5f);
            Assert.False(prop.isKinematic);
            Assert.Equal(new Vector3(5f, 0f, 0f), prop.velocity.To2D());
            Assert.Single(item.GetComponent<AudioSource>().Played);
        }

        [Fact]
        public void InteractionScare_OpensOrClosesDoorByOpenTypeOrUsesObjectRemotely()
        {
            OpenableInteractiveObject door = null;
            InteractionScaryObject remote = null;
            Start(setup: scene =>
            {
                door = Add<OpenableInteractiveObject>("Door", new Vector3(0f, 0f, 2f));
                // Two scares on one door, one per open type, each named after its type so Fired
                // tells them apart.
                foreach (var type in new[] { InteractionScaryObject.EOpenActionType.Open, InteractionScaryObject.EOpenActionType.Close })
                    Set(Set(Scare<InteractionScaryObject>(type.ToString(), door.Position), "m_Interaction", door), "m_OpenType", type);
                remote = Lever("remote", new Vector3(0f, 0f, 30f));
            });
            var used = Record(MessageID.InteractiveObject.Activated);

            Engine.Run(0.5f);
            // The first scan opens the door and the next closes it, each scare firing once.
            Assert.True(door.IsOpen);
            Engine.Run(0.5f);
            Assert.False(door.IsOpen);
            Assert.Equal(new[] { 1, 1 }, new[] { Fired("Open"), Fired("Close") });

            // The remote scare is at z = 30, out of range, but Activate uses its lever and sends
            // one Activated message.
            Assert.True(remote.Activate());
            Assert.Single(used);
        }

        [Fact]
        public void AIScriptScare_SpawnsNPCsRunsWhileTheirScriptsRunThenDeactivatesAndReplays()
        {
            ScaryObject scare = null;
            Start(setup: scene =>
            {
                var prefab = Add<NPC>("Victim", new Vector3(20f, 0f, 20f));
                prefab.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
                prefab.gameObject.AddComponent<Animator>();
                prefab.gameObject.AddComponent<AudioSource>();
                // The prefab's script lasts 1 s, so the scare's run time is bounded by it.
                Set(prefab.gameObject.AddComponent<AIScriptCommandManager>(), "m_Commands", new[] { new AIScriptCommandData { Duration = 1f } });
                scene.SetNPCPrefabs(prefab);
                // Two spawn points give two NPCs; the first is expected at (3, 0, 3).
                var points = new[] { Add<NPCSpawnPoint>("NPCSpawn", new Vector3(3f, 0f, 3f)), Add<NPCSpawnPoint>("NPCSpawn", new Vector3(-3f, 0f, 3f)) };
                scare = Set(Scare<AIScriptScaryObject>("ai", new Vector3(0f, 0f, 2f)), "m_Spawnpoints", points);
            });

            Engine.Run(0.5f);
            var npcs = Object.FindObjectsOfType<NPC>();
            var npc = npcs[0];
            Assert.Equal(2, npcs.Length);
            Assert.Equal(new Vector3(3f, 0f, 3f), npc.Position);
            // The scare counts as running while its NPCs' scripts run.
            Assert.True(npc.IsScriptRunning && scare.IsRunning);
            Engine.Run(1.1f);
            // Once the 1 s scripts end, the scare stops running.
            Assert.False(npc.IsScriptRunning || scare.IsRunning);
            Engine.Run(0.5f);
            // Half a second later the scare has fired again and restarted the NPC script.
            Assert.True(npc.IsScriptRunning && scare.IsRunning);
        }
    }
}
