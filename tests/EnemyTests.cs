/*
 * Drives the zombie enemy through a built test scene and checks what its state machine, nav agent,
 * animator parameters, audio and ragdoll rigidbodies show afterward. Each fact calls Start,
 * sometimes with a setup callback that adds and configures objects through S, then advances time
 * with Engine.Run or Engine.Tick and asserts. Some facts call Engine.Reset and Start again to test
 * a second case inside one fact. The expression-bodied helpers read the scene on every use, so
 * after a reset they follow the fresh scene. Values are set by member name through S.Set.
 */
using Game.Gameplay;
using Game.Gameplay.AI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using S = Example.Scene;

namespace Game.Tests
{
    public class EnemyTests : GameTest
    {
        private HDK_AIZombieStateMachine Z => Scene.Zombie;
        private Player P => Scene.Player;
        private Enemy E => Scene.Enemy;
        private NavMeshAgent Nav => Scene.Enemy.NavMeshAgent;
        private Animator Anim => Scene.Zombie.animator;
        private static readonly Vector3 O = Vector3.zero;
        private static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
        private static Vector3 At(float z) => new Vector3(0f, 0f, z);
        private int I(string name) => Anim.GetInteger(name);
        /// <summary>
        /// True only when the animator and the agent are both off and the hips rigidbody is no
        /// longer kinematic, so a half-finished ragdoll reads false.
        /// </summary>
        private bool Ragdolled => !Anim.enabled && !Nav.enabled && !Part(Scene.Hips).isKinematic;
        private static Rigidbody Part(Transform bone) => bone.GetComponent<Rigidbody>();

        /// <summary>
        /// Passed as the setup callback of the trap test; places a Trap at the origin whose box
        /// collider is a trigger.
        /// </summary>
        private static void AddTrap(S s) => S.Add<Trap>("Trap", O).gameObject.AddComponent<BoxCollider>().isTrigger = true;

        // A door on a link from z 7 to z 5, on the enemy's way to z 2.
        private OpenableInteractiveObject WalkToDoor(bool usable, bool open = false)
        {
            // Assigned only when Start runs the setup callback; the method returns it right after
            // sending the zombie toward z 2, so callers still have to advance time.
            OpenableInteractiveObject door = null;
            Start(setup: s =>
            {
                var link = S.Add<OffMeshLink>("Link", O);
                link.startTransform = S.Create("Start", At(7f), link.transform).transform;
                link.endTransform = S.Create("End", At(5f), link.transform).transform;
                door = S.Set(S.Set(S.Add<OpenableInteractiveObject>("Door", At(6f), link.transform), "m_IsUsableByAI", usable), "m_IsOpen", open);
            });
            Z.SetDestination(At(2f));
            return door;
        }

        [Fact]
        public void Hearing_HangingItemSetsAudioThreatAtRawPointWithNoNavPointNear()
        {
            Start();
            S.Add<HangingNoiseMakingItem>("Bell", V(0f, 3f, 10f)).gameObject.AddComponent<AudioSource>();
            Object.FindObjectOfType<HangingNoiseMakingItem>().ForceActivation(null);
            // One tuple compares all four fields; the expected position is the bell's own spawn
            // point (0, 3, 10), with no shift onto the nav mesh.
            Assert.Equal((AITargetType.Audio, V(0f, 3f, 10f), 3f, null), (Z.AudioThreat.type, Z.AudioThreat.position, Z.AudioThreat.distance, Z.AudioThreat.collider));
        }

        [Fact]
        public void Door_ClosedUsableDoorIsOpenedAndCrossedAfterASecondOpenAtOnceUnusableOnceOpened()
        {
            var door = WalkToDoor(true);
            Engine.Run(1.5f);
            // Opening takes time: at 1.5 s the usable door is open, yet the enemy is still on the
            // link at z 7 or beyond.
            Assert.True(door.IsOpen && Nav.isOnOffMeshLink && E.Position.z >= 7f);
            Engine.Run(2f);
            // Rounding z to one decimal lets a stop near 2, such as 1.96, pass; by now the link is
            // finished and the destination reached.
            Assert.Equal((false, 2f), (Nav.isOnOffMeshLink, (float)System.Math.Round(E.Position.z, 1)));

            Engine.Reset();
            // Here the door starts open, and the enemy reaches z 2 within 2.5 s, less than the 3.5
            // s the closed door needed.
            WalkToDoor(true, true);
            Engine.Run(2.5f, 0.15f);
            Assert.Equal(2f, E.Position.z, 1);

            Engine.Reset();
            // An unusable door stays shut and holds the enemy at the link start even after 4 s;
            // only the player's Interact lets it cross.
            door = WalkToDoor(false);
            Engine.Run(4f);
            Assert.True(!door.IsOpen && Nav.isOnOffMeshLink && E.Position.z >= 7f);
            door.Interact(P);
            Engine.Run(2f);
            Assert.False(Nav.isOnOffMeshLink);
        }

        [Fact]
        public void Enemy_TeleportsWithin15OrStaysAndActivatorMakesItUseObjectAndPause()
        {
            InteractiveObject lever = null;
            Start(setup: s =>
            {
                lever = S.Set(S.Add<InteractiveObject>("Lever", O), "m_IsUsableByAI", true);
                var zone = S.Add<AIInteractiveObjectActivator>("Zone", V(0f, 1f, 7f));
                zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                S.Set(zone, "m_InteractiveObject", lever);
            });
            // (3, 1, 30.5) lands on (3, 0, 30); the following At(40) request is refused and the
            // enemy keeps that position.
            E.TeleportTo(V(3f, 1f, 30.5f));
            Assert.Equal(V(3f, 0f, 30f), E.Position);
            E.TeleportTo(At(40f));
            Assert.Equal(V(3f, 0f, 30f), E.Position);

            E.TeleportTo(At(10f));
            Z.SetDestination(At(2f));
            // Heading from z 10 toward z 2, the enemy reaches the trigger box at z 7 within 0.8 s,
            // uses the lever and has its agent stopped.
            Engine.Run(0.8f);
            var stopped = E.Position;
            Assert.True(lever.IsFinished && Nav.isStopped);

            // By 1.3 s the pause is over: the agent runs again and z has dropped below where it
            // stopped.
            Engine.Run(0.5f);
            Assert.False(Nav.isStopped);
            Assert.True(E.Position.z < stopped.z);
        }

        [Fact]
        public void Chainsaw_AttackAndTauntSwingSawWhichRunsWhileOwnerLivesAndStopsOnDeath()
        {
            var audio = Start().Enemy.Weapon.GetComponent<AudioSource>();
            E.Attack();
            E.Taunt(1);
            Engine.Run(1.1f);
            // Clips are listed in play order: one attack and one taunt give the start clip, two
            // attack clips, then the running clip, which loops.
            Assert.Equal(new[] { "sawStart", "sawAttack", "sawAttack", "sawRunning" }, audio.Played.ConvertAll(c => c.name));
            Assert.True(audio.isPlaying && audio.loop);

            // After Kill, the stop clip is the fifth played and is still sounding at 0.5 s; by 1.1
            // s the source is silent.
            E.Kill();
            Engine.Run(0.5f);
            Assert.True(audio.Played[4].name == "sawStop" && audio.isPlaying);
            Engine.Run(0.6f);
            Assert.False(audio.isPlaying);

            // Respawned on its reanimation, a second before it is back up.
            Engine.Run(8f);
            // This is 9.1 s after the kill, just past the reanimation that the Kill test finds
            // between 8.9 and 9.1 s.
            Assert.Equal("sawStart", audio.Played[5].name);
            Engine.Run(1f);
            Assert.Equal("sawRunning", audio.Played[6].name);
        }

        [Fact]
        public void Chainsaw_FadesVolumeByHeightDifferenceToPlayer()
        {
            // Each row pairs a Progress with a Volume: full volume at 1, a quarter at 5.
            var rows = new[] { new VolumeData { Progress = 1f, Volume = 1f }, new VolumeData { Progress = 5f, Volume = 0.25f } };
            var audio = Start(setup: s => S.Set(s.Enemy.GetComponentInChildren<Chainsaw>(), "m_VolumeData", rows)).Enemy.Weapon.GetComponent<AudioSource>();
            Engine.Run(1f);
            Assert.Equal(1f, audio.volume);

            // Raising the player 3 units opens a height gap; 1.5 s later the volume has reached
            // 0.25 to one decimal.
            P.transform.position = V(0f, 3f, 0f);
            Engine.Run(1.5f);
            Assert.Equal(0.25f, audio.volume, 1);
        }

        [Fact]
        public void FrameUpdate_RunsOnlyOutsideTutorialWaitAndWhileGameRuns()
        {
            // With Start(true), half a second of frames leaves the zombie as placed: agent
            // stopped, z still 10, Speed 0 and satisfaction 1, while the audio threat set above
            // reads None.
            Start(true);
            Z.SetDestination(At(2f));
            Z.AudioThreat.Set(AITargetType.Audio, null, O, 1f);
            (Z.speed, Z.feeding, Z.seeking, Z.attackType, Z.tauntType) = (2f, true, 1, 2, 3);
            Engine.Run(0.5f);
            Assert.Equal((AITargetType.None, true, 10f, 0f, 1f), (Z.AudioThreat.type, Nav.isStopped, E.Position.z, Anim.GetFloat("Speed"), Z.satisfaction));

            // After the tutorial zone exit message, the values assigned above reach the animator
            // within a second.
            Messages.Send(MessageID.Tutorial.ZoneExit, null);
            Engine.Run(1f);
            Assert.True(Anim.GetBool("Feeding"));
            Assert.Equal(new[] { 2, 1, 2, 1, 3 }, new[] { (int)Anim.GetFloat("Speed"), I("Seeking"), I("Attack"), I("State"), I("Taunt") });
            // Expected 1 − 0.1 / 100 × 8 = 0.992, checked to four decimals.
            Assert.Equal(1f - 0.1f / 100f * 8f, Z.satisfaction, 4);

            E.Resume();
            // Once the director object is destroyed, the next tick leaves the agent stopped, even
            // right after Resume.
            Object.Destroy(Scene.Director.gameObject);
            Engine.Tick();
            Assert.True(Nav.isStopped);
        }

        [Fact]
        public void FrameUpdate_DamageCanvasShowsDamageAndFadesByDistance()
        {
            var group = default(CanvasGroup);
            var texts = new Text[3];
            Start(setup: s =>
            {
                group = S.Add<CanvasGroup>("Canvas", O, s.Enemy.transform);
                group.alpha = 0f;
                for (int i = 0; i < 3; i++) texts[i] = group.gameObject.AddComponent<Text>();
                (s.Zombie.ShowDamageCanvas, s.Zombie.distanceToShow, s.Zombie.DamageCanvas) = (true, 15f, group.gameObject);
                (s.Zombie.headDamageText, s.Zombie.upperDamageText, s.Zombie.lowerDamageText) = (texts[0], texts[1], texts[2]);
            });
            Engine.Run(0.25f);
            var shown = group.alpha;
            // The canvas is a child of the enemy and starts at alpha 0; it passes 0.5 within 0.25
            // s, and undamaged parts show 0 %.
            Assert.True(shown > 0.5f && texts[0].text == "0 %");

            // Each hit goes to its part's counter: spine to the upper text, left foot to the
            // lower, head to the head text.
            Z.TakeDamage(O, O, 30, Part(Scene.Spine));
            Z.TakeDamage(O, O, 95, Part(Scene.LeftFoot));
            Z.TakeDamage(O, O, 80, Part(Scene.Head));
            // At z -10 the player is 20 from the enemy's start at z 10, beyond distanceToShow 15,
            // so the canvas fades.
            P.transform.position = At(-10f);
            Engine.Run(0.1f);
            Assert.Equal(new[] { "80 %", "30 %", "95 %" }, System.Array.ConvertAll(texts, t => t.text));
            // 30 % stays black, while 80 % and 95 % turn red.
            Assert.Equal(new[] { Color.red, Color.black, Color.red }, System.Array.ConvertAll(texts, t => t.color));
            // Out of range: the canvas fades at 2 per second.
            Assert.Equal(shown - 0.1f * 2f, group.alpha, 3);
        }

        [Fact]
        public void Damage_PartHitsReactByFrontOrSideLowerBodyKnocksDownUntilGetUpAndHeadDamageWhileDownCounts()
        {
            var down = Record(MessageID.Enemy.KnockedDown);
            // Head-on hits on the front face, well above the zombie's root.
            Start().Zombie.TakeDamage(Scene.Spine.position + At(-0.15f), O, 30, Part(Scene.Spine));
            Assert.True(Anim.GetTrigger("Hit") && !Ragdolled);
            // A part hit on a standing zombie leaves health at 100 and only adds to that part's
            // counter: 30 to the upper body.
            Assert.Equal((5, 30, 100), (I("HitType"), I("Upper Body Damage"), Z.health));
            Z.TakeDamage(Scene.Head.position + At(-0.15f), O, 10, Part(Scene.Head));
            Assert.Equal((2, 100), (I("HitType"), Z.health));
            Z.TakeDamage(O, O, 10, Part(Scene.Head), -1);
            Assert.Equal(3, I("HitType"));

            // The second argument acts as the hit force: a left-foot hit knocks the zombie down,
            // and after one tick the foot's rigidbody moves at -5 on z.
            Z.TakeDamage(O, At(-5f), 10, Part(Scene.LeftFoot));
            Engine.Tick();
            Assert.True(Ragdolled);
            Assert.Equal((-5f, 0, 10, 100), (Part(Scene.LeftFoot).velocity.z, I("State"), I("Lower Body Damage"), Z.health));
            Z.TakeDamage(O, At(-1f), 25, Part(Scene.Head));
            Z.TakeDamage(O, At(-1f), 25, Part(Scene.Head));
            // Head hits while down do cost health, 100 − 25 − 25 = 50, but add no velocity to the
            // head; KnockedDown went out once, carrying 10.
            Assert.Equal((0f, 50), (Part(Scene.Head).velocity.z, Z.health));
            Assert.Equal(new object[] { 10f }, down);

            // Twelve seconds cover reanimation and getting up: health is back to 100 and the state
            // is Alerted.
            Engine.Run(12f);
            Assert.True(!Ragdolled && Z.health == 100 && I("State") == (int)AIStateType.Alerted);
            Z.TakeDamage(O, O, 10, Part(Scene.Spine));
            Assert.True(Anim.GetTrigger("Hit") && !Ragdolled);
            // 80 more on the left foot drops the zombie again, this time into a crawl.
            Z.TakeDamage(O, O, 80, Part(Scene.LeftFoot));
            Assert.True(Ragdolled && Anim.GetBool("Crawling") && Z.isCrawling);
        }

        [Fact]
        public void Damage_HitWithoutPartPlaysReactionUnlessCrawling()
        {
            Start().Zombie.TakeDamage(O, O, 10, null);
            // Without a part, the hit plays reaction type 0 and keeps the animator and agent
            // running.
            Assert.True(Anim.GetTrigger("Hit") && I("HitType") == 0 && Anim.enabled && Nav.enabled);

            Engine.Reset();
            // With lower-body damage preset to 90, the same partless hit ragdolls at once and
            // skips the Hit trigger.
            Start(setup: s => S.Set(s.Zombie, "_lowerBodyDamage", 90)).Zombie.TakeDamage(O, O, 10, null);
            Assert.True(Ragdolled && !Anim.GetTrigger("Hit"));
        }

        [Fact]
        public void Cinematic_EnablerSetsFlagOnStateEnterAndExitAndHitsThenRagdoll()
        {
            var enabler = ScriptableObject.CreateInstance<HDK_CinematicEnabler>();
            enabler.OnEnter = true;
            Start(setup: s => s.Zombie.GetComponent<Animator>().AddBehaviour(enabler));
            enabler.OnStateEnter(Anim, default, 0);
            enabler.OnStateExit(Anim, default, 0);
            // OnEnter is set, yet after one enter and one exit the flag reads false; a second
            // enter on its own leaves it true.
            Assert.False(Z.cinematicEnabled);
            enabler.OnStateEnter(Anim, default, 0);
            Assert.True(Z.cinematicEnabled);
            // While the flag is on, even a partless hit ragdolls instead of playing the Hit
            // reaction.
            Z.TakeDamage(O, O, 10, null);
            Assert.True(Ragdolled && !Anim.GetTrigger("Hit"));
        }

        [Fact]
        public void Kill_KnocksDownThenReanimatesGetsUpAndBlendsBackToAlerted()
        {
            var down = Record(MessageID.Enemy.KnockedDown);
            var up = Record(MessageID.Enemy.Reanimated);
            Start().Enemy.TeleportTo(At(5f));
            E.Kill();
            Engine.Tick();
            // One tick after Kill: state 0, ragdoll on and the enemy's collider off; KnockedDown
            // carried 10.
            Assert.Equal(0, I("State"));
            Assert.True(Ragdolled && !E.GetComponent<Collider>().enabled);
            Assert.Equal(new object[] { 10f }, down);

            Engine.Run(8.9f);
            Assert.Empty(up);
            // Reanimated has not gone out at 8.9 s but has by 9.1 s, with the enemy as its payload
            // and health still 0.
            Engine.Run(0.2f);
            Assert.Equal((E, 0), (up[0], Z.health));

            Engine.Run(1f);
            // One second later, health is 100 and the animator drives the bones again with the
            // hips kinematic, getting up from the back.
            Assert.True(Z.health == 100 && Anim.enabled && Part(Scene.Hips).isKinematic);
            Assert.True(Anim.GetTrigger("Reanimate From Back"));

            Engine.Run(1.7f);
            // After another 1.7 s the enemy stands at z 10, not the z 5 where it was killed, with
            // its agent, collider and Alerted state restored.
            Assert.Equal(At(10f), E.Position);
            Assert.True(Nav.enabled && E.GetComponent<Collider>().enabled && I("State") == (int)AIStateType.Alerted);

            Z.VisualThreat.Set(AITargetType.Visual_Player, null, O, 1f);
            Z.AudioThreat.Set(AITargetType.Audio, null, O, 1f);
            // ClearTarget empties both threats; one tick later the state reads 1.
            E.ClearTarget();
            Engine.Tick();
            Assert.Equal((AITargetType.None, AITargetType.None, 1), (Z.VisualThreat.type, Z.AudioThreat.type, I("State")));
        }

        [Fact]
        public void Reanimation_GetsUpFromFrontByRootAxisAndDeadAnimationSkipsRagdoll()
        {
            // The hips face straight down with their top toward +z, so the zombie lies face down:
            // the front get-up trigger fires and the back one does not.
            Start().Hips.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
            E.Kill();
            Engine.Run(10.1f);
            Assert.True(Anim.GetTrigger("Reanimate From Front") && !Anim.GetTrigger("Reanimate From Back"));

            Engine.Reset();
            // With a Dead bool on the animator, a spine hit sets Dead without a ragdoll (animator
            // on, hips kinematic); after 10.1 s Dead is cleared and health is 100.
            Start(setup: s => s.Zombie.GetComponent<Animator>().AddParameter("Dead", AnimatorControllerParameterType.Bool));
            Z.TakeDamage(O, O, 10, Part(Scene.Spine));
            Assert.True(Anim.GetBool("Dead") && Anim.enabled && Part(Scene.Hips).isKinematic);
            Engine.Run(10.1f);
            Assert.Equal((false, 100), (Anim.GetBool("Dead"), Z.health));
        }

        [Fact]
        public void Senses_AutoDetectSeesPlayerInRangeUnblockedAliveAndNotHidden()
        {
            Start();
            AITargetType Seen()
            {
                // Clearing first makes each call report only this check; ~0 sets all 32 bits, so
                // every layer counts.
                Z.VisualThreat.Clear();
                Z.CheckIsPlayerInAutoDetectRange(~0);
                return Z.VisualThreat.type;
            }
            Assert.Equal(AITargetType.None, Seen());
            // At z 4 the player is seen, and seeing them also drops the audio threat set just
            // before.
            E.TeleportTo(At(4f));
            Z.AudioThreat.Set(AITargetType.Audio, null, O, 1f);
            Assert.Equal((AITargetType.Visual_Player, AITargetType.None), (Seen(), Z.AudioThreat.type));

            var hide = S.Set(S.Add<HidingPlace>("Hide", O), "m_CameraHolder", P.Camera.transform.parent);
            P.UseHidingPlace(hide);
            Assert.Equal(AITargetType.None, Seen());
            P.LeaveHidingPlace(hide);
            // A default one-unit box at (0, 1.5, 2) sits between the enemy at z 4 and the player
            // and blocks the view; it is destroyed before the last check, so that check tests only
            // the player's death.
            var wall = S.Add<BoxCollider>("Wall", V(0f, 1.5f, 2f));
            Assert.Equal(AITargetType.None, Seen());
            Object.Destroy(wall.gameObject);
            P.TakeDamage(100f);
            Assert.Equal(AITargetType.None, Seen());
        }

        [Fact]
        public void Senses_TauntReadyAfterCooldownOutsideMeleeRangeAndTwiceMeleeDistance()
        {
            Start();
            // The first call after Start returns ready and the call straight after does not, so a
            // ready result starts the cooldown.
            Assert.True(Z.GetIsTauntReady() && !Z.GetIsTauntReady());
            E.ClearTarget();
            P.transform.position = At(9f);
            Engine.Tick();
            // With the player at z 9, the enemy is in melee range and not ready to taunt.
            Assert.True(Z.inMeleeRange && !Z.GetIsTauntReady());
            P.transform.position = O;
            Engine.Tick();
            Assert.False(Z.inMeleeRange);
            E.TeleportTo(At(2.9f));
            // 2.9 is refused and 3 accepted, so the distance limit lies between them.
            Assert.False(Z.GetIsTauntReady());
            E.TeleportTo(At(3f));
            Assert.True(Z.GetIsTauntReady());
        }

        [Fact]
        public void Moves_SetDestinationSamplesNavMeshPathValidityAndTrapSpawning()
        {
            Start(setup: AddTrap);
            // SetDestination returns the point it accepted: (0, 1, 31.5) maps to z 30, and At(40)
            // gives the zero vector.
            Assert.Equal(At(30f), Z.SetDestination(V(0f, 1f, 31.5f)));
            Assert.Equal(O, Z.SetDestination(At(40f)));
            Engine.Run(1f);
            // z rising from 10 to 13.5 shows that the refused z 40 request did not replace the z
            // 30 goal.
            Assert.Equal(13.5f, E.Position.z, 1);
            Assert.True(Z.IsPathValid(V(3f, 0f, 3f)) && !Z.IsPathValid(At(35f)));

            Assert.Null(Z.SpawnTrap(At(40f)));
            var trap = Z.SpawnTrap(V(1f, 0.5f, 3f));
            // A reachable point gives an active trap set on the ground at y 0 with a spawn
            // planned; an unreachable one gives null.
            Assert.True(trap.IsActive && Z.IsTrapSpawnPlanned);
            Assert.Equal(V(1f, 0f, 3f), trap.transform.position);
            // A second spawn while one is planned returns null and clears the plan.
            Assert.True(Z.SpawnTrap(At(3f)) == null && !Z.IsTrapSpawnPlanned);
        }
}
}
