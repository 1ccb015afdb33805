/*
 * Checks NPC behaviour using a prefab assembled in code. It covers spawning through the director's
 * SpawnManager at NPCSpawnPoints, reuse of pooled instances, death by animator or ragdoll,
 * dragging another NPC, chainsaw collisions, and AI script commands. Npc builds the prefab with
 * the Create, Add and Set helpers, where Set assigns a named member and returns the object so
 * calls chain. Prefabs must be registered with SetNPCPrefabs inside Start's setup, before the
 * first tick. Spawn then requests an instance by adding a fresh spawn point of the wanted type.
 */
using Game.Gameplay;
using Game.Gameplay.AI;
using Game.Utils;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static Example.Scene;
using Cmd = Game.Gameplay.AI.AIScriptCommandData;
using static Game.Gameplay.AI.ECommandType;
using static Game.Gameplay.ENPCType;
using static Game.Gameplay.DragPoint.EDragPoint;

namespace Game.Tests
{
    public class NPCTests : GameTest
    {
        /// <summary>
        /// An NPC prefab: "Dead" bool, sounds, script, ragdoll of Hips with separable Head and LeftHand drag points,
        /// a second LeftHand point; a Butcher also has a dragger.
        /// </summary>
        static NPC Npc(ENPCType type = Victim, params Cmd[] commands)
        {
            // The prefab stands at (5, 0, -20), away from every spawn point used here, so
            // positions checked after spawning come from the point and not from the prefab.
            var go = Create(type.ToString(), V(5, 0, -20));
            // The "Dead" bool is what a non-ragdoll Kill sets; NPC_KillByAnimatorDead... reads it
            // back.
            go.AddComponent<Animator>().AddParameter("Dead", AnimatorControllerParameterType.Bool);
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<AudioSource>();
            go.AddComponent<CapsuleCollider>();
            go.AddComponent<Ragdoll>();
            // The hips bone sits at local (0, 1, 0) and parents the head and one hand, so these
            // points move with it until separated.
            var hips = Bone<Bodypart>("Hips", Vector3.up, go.transform).transform;
            // The head is a SeparableBodypart at local (0, 0.5, 0); the respawn check expects it
            // back at exactly that offset.
            Set(Bone<SeparableBodypart>("Head", V(0, 0.5, 0), hips).gameObject.AddComponent<DragPoint>(), "m_Type", Head);
            Set(Bone<DragPoint>("LeftHand", V(-0.3, 0.4, 0), hips), "m_Type", LeftHand);
            // A second LeftHand point is added after the bone one, so GetDragPoint(LeftHand) has
            // two candidates; the drag test expects the one named "LeftHand".
            Set(Add<DragPoint>("Hand2", Vector3.zero, go.transform), "m_Type", LeftHand);
            // Only a Butcher gets a dragger, at local (0, 1, 1); a dragged point is expected to
            // follow this spot.
            if (type == Butcher) Add<RigidbodyDragger>("Dragger", V(0, 1, 1), go.transform);
            // Without commands of its own, a script that never ends keeps the NPC taken once spawned.
            Set(go.AddComponent<AIScriptCommandManager>(), "m_Commands", commands.Length > 0 ? commands : new[] { new Cmd { Duration = -1 } });
            return Set(Set(Set(go.AddComponent<NPC>(), "m_NPCType", type), "m_LoopSound", Clip("loop")), "m_DeathSounds", Sounds("npcDeath"));
        }

        /// <summary>
        /// Takes doubles so positions can be written without float suffixes.
        /// </summary>
        static Vector3 V(double x, double y, double z) => new Vector3((float)x, (float)y, (float)z);

        static T Bone<T>(string name, Vector3 at, Transform parent) where T : Component
        {
            var bone = Create(name, at, parent);
            // Bones start kinematic and with colliders, so the ragdoll stays inert until a kill or
            // force turns it on.
            bone.AddComponent<Rigidbody>().isKinematic = true;
            bone.AddComponent<BoxCollider>();
            return bone.AddComponent<T>();
        }

        /// <summary>
        /// Each call adds a new spawn point. The result is null when no pooled or new NPC of that
        /// type can be given, as when no prefab of the type was registered.
        /// </summary>
        NPC Spawn(Vector3 at, ENPCType type = Victim) =>
            Scene.Director.SpawnManager.SpawnNPC(Set(Add<NPCSpawnPoint>("NPCSpawn", at), "m_Type", type));

        [Fact]
        public void NPC_SpawnsOnNavSurfaceWithHealthAndLoopAndHandsIKAheadAlongFacingUntilRestartOrDestroy()
        {
            Start(setup: s => s.SetNPCPrefabs(Npc()));
            // Spawning at y = 1 is expected to land at y = 0, on the nav surface.
            var npc = Spawn(V(8, 1, 3));
            // Turned to face +x, then ticked, so the hand IK targets below follow the new facing.
            npc.transform.rotation = Quaternion.LookRotation(Vector3.right);
            Engine.Tick();

            Assert.True(V(8, 0, 3) == npc.Position);
            Assert.True(npc.Health == 1f && npc.Audio.isPlaying && npc.Audio.loop && npc.Audio.clip.name == "loop");
            // Both hand IK targets sit 0.5 ahead along the facing (+x here) and 0.5 up: (8, 0, 3)
            // + (0.5, 0.5, 0).
            var hand = npc.Position + V(0.5, 0.5, 0);
            Assert.True(hand == npc.Animator.GetIKPosition(AvatarIKGoal.LeftHand) && hand == npc.Animator.GetIKPosition(AvatarIKGoal.RightHand));

            Scene.Director.Restart();
            Assert.False(npc.Audio.isPlaying);
            // A second spawn after Restart may take the same instance; destroying the director
            // must still leave its loop sound off.
            Spawn(V(8, 1, 3));
            Object.Destroy(Scene.Director.gameObject);
            Assert.False(npc.Audio.isPlaying);
        }

        [Fact]
        public void NPC_PoolGivesFreeOrNewNPCsAndRagdollKillSeparatesPartsThatRespawnReuseAndDespawnReset()
        {
            // A 0.5 s script lets the NPC become free again once the script finishes.
            Start(setup: s => s.SetNPCPrefabs(Npc(Victim, new Cmd { Duration = 0.5f })));
            var npc = Spawn(V(5, 0, 0));
            // The first NPC is still taken, so a second spawn must create a new instance; no
            // Butcher prefab is registered, so that request yields null.
            Assert.NotSame(npc, Spawn(V(5, 0, 3)));
            Assert.Null(Spawn(V(5, 0, 0), Butcher));
            var head = npc.GetDragPoint(Head).transform;
            var hips = head.parent;

            // Kill(true, true) ragdolls the NPC and separates parts; by 0.2 s the head is expected
            // to be unparented.
            npc.Kill(true, true);
            Engine.Run(0.2f);
            Assert.Null(head.parent);
            // Respawn must re-parent the head to the hips at its original local offset and revive
            // the NPC.
            npc.Respawn(npc.SpawnPoint);
            Assert.True(head.parent == hips && V(0, 0.5, 0) == head.localPosition && npc.IsAlive && npc.Animator.enabled);

            npc.Kill(true, true);
            // 0.5 s after the kill the script has ended, so the pool hands back the same instance
            // with the head attached and kinematic again.
            Engine.Run(0.5f);
            Assert.Same(npc, Spawn(V(5, 0, 0)));
            Assert.True(head.parent == hips && head.GetComponent<Rigidbody>().isKinematic);
            npc.Despawn();
            Assert.False(npc.Audio.isPlaying || npc.IsScriptRunning);
        }

        [Fact]
        public void NPC_KillByAnimatorDeadOrRagdollKeepingPartsAndNeverTwice()
        {
            Start(setup: s => s.SetNPCPrefabs(Npc()));
            // Both come from one prefab, so the pool has to create a second instance.
            NPC a = Spawn(V(5, 0, 0)), b = Spawn(V(-5, 0, 0));

            // The first Kill sets "Dead" and plays one death clip; the later ragdoll kill on the
            // dead NPC must change neither.
            a.Kill(false);
            a.Kill(true, true);
            Assert.True(a.Animator.GetBool("Dead") && a.Animator.enabled);
            Assert.Single(a.Audio.Played, clip => clip.name == "npcDeath");

            // A ragdoll kill without the second argument turns off the animator and frees every
            // body but keeps the head attached.
            b.Kill(true);
            Assert.False(b.Animator.enabled || b.Animator.GetBool("Dead"));
            Assert.All(b.Ragdoll.Rigidbodies, body => Assert.False(body.isKinematic));
            Assert.NotNull(b.GetDragPoint(Head).transform.parent);
        }

        [Fact]
        public void NPC_DragsFirstPointOfTypeOfClosestOtherNPCUntilStop()
        {
            Start(setup: s => s.SetNPCPrefabs(Npc(Butcher), Npc()));
            NPC butcher = Spawn(V(5, 0, 0), Butcher), near = Spawn(V(5, 0, 3));
            // This NPC stands 6 away against the nearer one's 3, so the butcher must pick the
            // nearer one.
            Spawn(V(5, 0, -6));
            var hand = near.GetDragPoint(LeftHand).transform;
            Assert.Equal("LeftHand", hand.name);
            Assert.Null(near.GetDragPoint(RightFoot));

            void Step() { butcher.transform.position += V(2, 0, 0); Engine.Tick(); }

            // After one step the butcher is at (7, 0, 0); with the dragger at local (0, 1, 1), the
            // hand is pinned at (7, 1, 1).
            butcher.StartDragClosestNPC(LeftHand);
            Step();
            Assert.True(V(7, 1, 1) == hand.position);
            // After stopping, the next step moves the butcher to (9, 0, 0) while the hand stays
            // where it was left.
            butcher.StopDragNPC();
            Step();
            Assert.True(V(7, 1, 1) == hand.position);
        }

        [Fact]
        public void NPC_WeaponTaggedChainsawCollisionStartsEffectAndExitStopsIt()
        {
            Start(setup: s => s.SetNPCPrefabs(Npc()));
            var npc = Spawn(V(5, 0, 0));
            var saw = Create("Saw", npc.Position);
            saw.AddComponent<BoxCollider>();
            // A kinematic rigidbody lets collision contacts with the NPC's colliders be reported
            // when the saw is moved by hand.
            saw.AddComponent<Rigidbody>().isKinematic = true;
            var effect = Create("Sparks", Vector3.zero, saw.transform);
            effect.SetActive(false);
            var audio = saw.AddComponent<AudioSource>();
            audio.clip = Clip("cut");
            Set(Set(saw.AddComponent<NPCChainSaw>(), "m_Effect", effect), "m_Audio", audio);

            void Move(Vector3 at) { saw.transform.position = at; Engine.Tick(); }

            // An untagged saw touching the NPC starts no effect.
            Move(npc.Position);
            Assert.False(effect.activeSelf);
            // The saw moves away first, so after tagging, touching the NPC again counts as a new
            // collision.
            Move(V(-5, 0, -5));
            saw.tag = "Weapon";
            Move(npc.Position);
            Assert.True(effect.activeSelf && audio.isPlaying);
            Move(V(-5, 0, -5));
            Assert.False(effect.activeSelf || audio.isPlaying);
        }

        [Fact]
        public void NPC_ScriptActivatesObjectThenRagdollsWithImpulseOnDragPointUntilListDone()
        {
            // The lamp starts inactive. The script turns it on for 0.5 s, then pushes the Head
            // point toward a hook at z = 10 at speed 4 for 0.25 s.
            GameObject lamp = null;
            Start(setup: s =>
            {
                lamp = Create("Lamp", Vector3.zero);
                lamp.AddComponent<AudioSource>().clip = Clip("buzz");
                lamp.AddComponent<GameplayEffect>();
                lamp.SetActive(false);
                s.SetNPCPrefabs(Npc(Victim,
                    new Cmd { Type = ActivateObject, Duration = 0.5f, Sound = Clip("scream"), GameObject = lamp },
                    new Cmd { Type = AddForce, Duration = 0.25f, Sound = Clip("thud"), Is3DSound = true, Destination = Create("Hook", V(5, 0, 10)).transform, Speed = 4f, DragPoint = Head }));
            });

            var npc = Spawn(V(5, 0, 0));
            // The script starts at spawn, but the lamp is expected to turn on only at the next
            // tick.
            Assert.True(npc.IsScriptRunning && !lamp.activeSelf);
            Engine.Tick();
            Assert.True(lamp.activeSelf);
            Assert.Single(lamp.GetComponent<AudioSource>().Played);
            // The lamp's own clip plays once, while the command's scream goes through the scene's
            // scary source.
            Assert.Contains(Scene.Scary.Played, clip => clip.name == "scream");
            Engine.Run(0.4f);
            Assert.True(npc.IsAlive);

            // At 0.6 s the force command is running. The NPC is ragdolled, and only the head moves
            // toward the hook: +z at speed 4 while the hips stay at 0.
            Engine.Run(0.2f);
            var head = npc.GetDragPoint(Head).RigidBody;
            Assert.False(npc.IsAlive || npc.Animator.enabled);
            Assert.Equal(4f, head.velocity.z, 3);
            Assert.Equal(0f, head.transform.parent.GetComponent<Rigidbody>().velocity.z, 3);
            Assert.Contains(npc.Audio.Played, clip => clip.name == "thud");
            Assert.True(npc.IsScriptRunning);
            // The commands end at 0.75 s, so after this further 0.3 s the script has finished.
            Engine.Run(0.3f);
            Assert.False(npc.IsScriptRunning);

            // A finished NPC is free, so the pool returns it. Despawn then revives it without
            // restarting its script.
            Assert.Same(npc, Spawn(V(5, 0, 0)));
            npc.Despawn();
            Engine.Run(1f);
            Assert.True(npc.IsAlive && !npc.IsScriptRunning);
        }

        [Fact]
        public void NPC_ScriptForceWithoutThatDragPointPushesEveryBodyAndNegativeDurationNeverEnds()
        {
            // The prefab has no RightFoot point. The second command's -1 duration never ends.
            Start(setup: s => s.SetNPCPrefabs(Npc(Victim,
                new Cmd { Type = AddForce, Duration = 0.1f, Destination = Create("Hook", V(5, 0, -10)).transform, Speed = 2f, DragPoint = RightFoot },
                new Cmd { Type = ActivateObject, Duration = -1f })));

            // Pushed from its point toward the hook, not from where the prefab stands.
            var npc = Spawn(V(5, 0, 0));
            // Every ragdoll body gets velocity z = -2, moving from spawn z = 0 toward the hook at
            // z = -10 at speed 2.
            Engine.Tick();
            Assert.All(npc.Ragdoll.Rigidbodies, body => Assert.Equal(-2f, body.velocity.z, 3));
            Engine.Run(5f);
            Assert.True(npc.IsScriptRunning);
        }
    }
}
