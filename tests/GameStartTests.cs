/*
 * Checks how the director starts, restarts and tears down a game, plus basic agent and player
 * controls. Each test calls Start, optionally adding objects in its setup callback so they exist
 * before the first tick. It then drives time with Engine.Run or Engine.Tick and feeds input
 * through Input.SetAxis. Finally it asserts on the Scene's director, player and enemy.
 */
using Game.Gameplay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameStartTests : GameTest
    {
        [Fact]
        public void Director_StartsGameWithBothAgentsSpawnedAtTheirPoints()
        {
            // Declared outside the lambda so the setup callback can assign it and the assertions
            // below can read it.
            var trigger = default(Trigger);
            // The trigger is added inside setup, before Start ticks, so it is expected to be
            // initialized along with the rest of the scene.
            Start(setup: scene => trigger = Example.Scene.Add<Trigger>("Trigger", Vector3.zero));

            Assert.True(Scene.Director.IsGameRunning);
            Assert.True(Scene.Player.IsInitialized && Scene.Player.IsSpawnedAndReady);
            Assert.True(Scene.Enemy.IsInitialized && Scene.Enemy.IsSpawnedAndReady);
            Assert.Equal(Vector3.zero, Scene.Player.Position);
            // The enemy's spawn point is 10 units ahead, and it must face back toward the origin;
            // the 1 degree bound absorbs float rounding.
            Assert.Equal(new Vector3(0f, 0f, 10f), Scene.Enemy.Position);
            Assert.True(Vector3.Angle(Vector3.back, Scene.Enemy.Forward) < 1f);
            // IsInitialized is read through the IGameplayObject interface rather than directly on
            // the Trigger.
            Assert.True(((IGameplayObject)trigger).IsInitialized);
            Assert.Same(Scene.Player, Scene.Director.Player);
        }

        [Fact]
        public void Director_RestartSpawnsParalyzedPlayerAgainAndDestroyDespawnsAndDeinitializes()
        {
            var trigger = default(Trigger);
            Start(setup: scene => trigger = Example.Scene.Add<Trigger>("Trigger", Vector3.zero));
            // A trigger collider at the origin overlaps the player, so the later teardown step can
            // check that no Leave event fires.
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            // The agents are moved and turned away from their spawn poses so that Restart has
            // something to reset.
            Scene.Enemy.TeleportTo(new Vector3(5f, 0f, 5f));
            Scene.Player.transform.SetPositionAndRotation(new Vector3(-2f, 0f, 0f), Quaternion.LookRotation(Vector3.back));
            Scene.Player.Paralyze(Scene.Enemy);
            // 3.5 s is past the point where paralysis deals full damage (PlayerTests expects zero
            // health by 2.5 s), so the player is dead here.
            Engine.Run(3.5f);
            Assert.False(Scene.Player.IsAlive);

            Scene.Director.Restart();
            Assert.True(Scene.Player.IsAlive && !Scene.Player.IsParalyzed);
            Assert.Equal((Vector3.zero, new Vector3(0f, 0f, 10f)), (Scene.Player.Position, Scene.Enemy.Position));
            // Restart must restore the spawn facing (forward), not keep the backward rotation set
            // above.
            Assert.True(Vector3.Angle(Vector3.forward, Scene.Player.Forward) < 1f);
            // Live movement and look input after Restart show that both controls were turned back
            // on after paralysis had blocked them.
            Input.SetAxis("Vertical", 1f);
            Input.SetAxis("Mouse X", 1f);
            Engine.Run(0.5f);
            Assert.True(Scene.Player.Position.magnitude > 0.5f && Vector3.Angle(Vector3.forward, Scene.Player.Forward) > 10f);

            // The player is put back inside the trigger and ticked so the trigger registers it
            // before the Leave counter is hooked.
            Scene.Player.transform.position = Vector3.zero;
            Engine.Tick();
            var left = 0;
            trigger.Leave += (sender, other) => left++;
            // Once the director is destroyed, moving the player far out of the trigger must raise
            // no Leave, because the trigger is expected to be deinitialized.
            Object.Destroy(Scene.Director.gameObject);
            Scene.Player.transform.position = new Vector3(0f, 0f, -20f);
            Engine.Tick();
            Assert.False(Scene.Director.IsGameRunning);
            Assert.True(Scene.Player.SpawnPoint == null && Scene.Enemy.SpawnPoint == null);
            Assert.Equal(0, left);
        }

        [Fact]
        public void Agent_KillPlaysDeathSoundOnceAndNotOnDeadAgent()
        {
            Start();
            var audio = Scene.Player.GetComponent<AudioSource>();

            // Kill, then damage, then a second Kill: only the first call may play the death clip,
            // since the later calls hit a dead agent.
            Scene.Player.Kill(false);
            Scene.Player.TakeDamage(100f);
            Scene.Player.Kill(false);

            Assert.Single(audio.Played, clip => clip.name == "playerDeath");
            Assert.False(Scene.Player.IsAlive);
        }

        [Fact]
        public void Agent_DespawnTurnsRagdollOff()
        {
            Start();
            // Enabling the ragdoll makes the hips rigidbody non-kinematic; Despawn must make it
            // kinematic again and re-enable the Animator.
            Scene.Enemy.EnableRagdoll();
            Assert.False(Scene.Hips.GetComponent<Rigidbody>().isKinematic);

            Scene.Enemy.Despawn();
            Assert.True(Scene.Hips.GetComponent<Rigidbody>().isKinematic);
            Assert.True(Scene.Enemy.Animator.enabled);
        }

        [Fact]
        public void Player_MovesByInputAtWalkSpeedOnlyWhileMovementIsOn()
        {
            Start();
            // Both axes at 1 would give a raw length of about 1.41. The expected distance after 1
            // s is WalkSpeed, so diagonal input must be normalized.
            Input.SetAxis("Vertical", 1f);
            Input.SetAxis("Horizontal", 1f);

            Engine.Run(1f);
            Assert.Equal(Scene.Settings.Player.WalkSpeed, Scene.Player.Position.magnitude, 1);
            // Horizontal is zeroed so the later movement runs along z only, which lets the check
            // below compare just z.
            Input.SetAxis("Horizontal", 0f);

            Scene.Player.DisableMovement();
            var stopped = Scene.Player.Position;
            Engine.Run(0.5f);
            Assert.Equal(stopped, Scene.Player.Position);

            Scene.Player.EnableMovement();
            // With speed set to 1 and 1 s of forward input, z should grow by exactly 1 from the
            // stopped position.
            Scene.Input.SetMovementSpeed(1f);
            Engine.Run(1f);
            Assert.Equal(stopped.z + 1f, Scene.Player.Position.z, 1);
        }

        [Fact]
        public void Player_LookInputTurnsPlayerUntilLookIsOff()
        {
            Start();
            Input.SetAxis("Mouse X", 1f);

            Engine.Run(0.5f);
            Assert.True(Vector3.Angle(Vector3.forward, Scene.Player.Forward) > 10f);

            // Mouse X input stays held, so an unchanged Forward proves the look switch, not the
            // input, stopped the turning.
            Scene.Input.EnableLookControl(false);
            var forward = Scene.Player.Forward;
            Engine.Run(0.5f);
            Assert.Equal(forward, Scene.Player.Forward);
        }
    }
}
