/*
 * Checks the first-person player and its interaction sensor. It covers taking and dropping
 * collectables, hiding, crouching under a ceiling, paralysis, damage, gun attacks on the zombie,
 * breathing and camera shake, and the sensor's enter, leave and pickup-zone messages. Interactive
 * and Closet place objects with box colliders on the "Interactive" layer. Record and Senders
 * subscribe to MessageID channels to capture what is sent. Subscriptions made before Start also
 * capture messages from the first tick.
 */
using System.Collections.Generic;
using Game.Gameplay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests : GameTest
    {
        /// <summary>
        /// Shortcut to the scene's player, valid only after Start.
        /// </summary>
        private Player P => Scene.Player;

        /// <summary>
        /// An interactive object with a box collider on the interactive layer.
        /// </summary>
        private static T Interactive<T>(Vector3 position, float size = 0.3f) where T : InteractiveObject
        {
            var obj = Example.Scene.Add<T>(typeof(T).Name, position);
            // The layer name must exist in the project; NameToLayer would give -1 otherwise.
            obj.gameObject.layer = LayerMask.NameToLayer("Interactive");
            // The default 0.3 cube gives the sensor a small target; the key in the
            // collectable-preference test is shrunk to 0.2.
            obj.gameObject.AddComponent<BoxCollider>().size = Vector3.one * size;
            return obj;
        }

        private static HidingPlace Closet(float x = 3f)
        {
            var closet = Interactive<HidingPlace>(new Vector3(x, 1f, 0f));
            // The holder sits at local (0, 0.5, 0), so for the default closet at (3, 1, 0) the
            // hidden camera lands at (3, 1.5, 0).
            return Example.Scene.Set(closet, "m_CameraHolder", Example.Scene.Create("Holder", new Vector3(0f, 0.5f, 0f), closet.transform).transform);
        }

        /// <summary>
        /// Records the sender of every message sent with the id.
        /// </summary>
        private static List<object> Senders(int id)
        {
            var sent = new List<object>();
            // Unlike Record, which stores the data and falls back to the sender only for null
            // data, this always stores the sender.
            Messages.Subscribe(id, new GameObject("recorder"), (sender, data) => sent.Add(sender));
            return sent;
        }

        [Fact]
        public void Player_TakesCollectableIntoHolderAndDropsItButNotWhileHidden()
        {
            CollectableInteractiveObject key = null, coin = null;
            HidingPlace closet = null;
            // The key is straight ahead at (0, 1, 1), the coin is off to the side, and the closet
            // is at x = 3.
            Start(setup: s => { key = Interactive<CollectableInteractiveObject>(new Vector3(0f, 1f, 1f)); coin = Interactive<CollectableInteractiveObject>(new Vector3(1f, 1f, 1f)); closet = Closet(); });
            var taken = Record(MessageID.Player.ItemTaken);
            var dropped = Record(MessageID.Player.ItemDropped);

            // Taking the key re-parents it under ItemHolder and sends one ItemTaken carrying the
            // key.
            Assert.True(key.Interact(P));
            Assert.Same(key, P.HoldingItem);
            Assert.Same(P.ItemHolder, key.transform.parent);
            Assert.Equal(new object[] { key }, taken);

            // While hidden, DropItem and taking the coin are both refused, so the key stays held
            // and nothing is dropped.
            closet.Interact(P);
            P.DropItem();
            Assert.False(coin.Interact(P));
            Assert.Same(key, P.HoldingItem);
            Assert.Empty(dropped);

            // A second Interact on the closet leaves it, after which the drop goes through and
            // unparents the key.
            closet.Interact(P);
            P.DropItem();
            Assert.Null(P.HoldingItem);
            Assert.Null(key.transform.parent);
            Assert.Equal(new object[] { key }, dropped);

            key.Interact(P);
            // Taking the coin while holding the key drops the key first, so a second drop of the
            // key is recorded.
            Assert.True(coin.Interact(P));
            Assert.Same(coin, P.HoldingItem);
            Assert.Null(key.transform.parent);
            Assert.Equal(new object[] { key, key }, dropped);
        }

        [Fact]
        public void Player_HidesWithCameraUnderHolderNoMovementAndLeavesBack()
        {
            HidingPlace closet = null, chest = null;
            var controls = new GameObject("Controls");
            // Assigning the controls object to m_MovementControls lets the test watch it being
            // hidden and shown.
            Start(setup: s => { closet = Closet(); chest = Closet(-3f); Example.Scene.Set(s.Input, "m_MovementControls", controls); });
            var holder = P.Camera.transform.parent;
            var model = GameObject.Find("FPVModel");
            // Forward input is held throughout. The player must not move while hidden and must
            // move once out.
            Input.SetAxis("Vertical", 1f);

            Assert.True(closet.Interact(P));
            Engine.Run(0.5f);
            Assert.True(P.IsHidden && P.AnimationComponent.IsStopped);
            Assert.Same(closet.CameraHolder, P.Camera.transform.parent);
            // The camera takes the holder's world position, (3, 1.5, 0), while the player body
            // stays at the origin.
            Assert.Equal(new Vector3(3f, 1.5f, 0f), P.Camera.transform.position);
            Assert.False(model.activeSelf || controls.activeSelf);
            Assert.Equal(Vector3.zero, P.Position);
            // A second hiding place is refused while the player is already hidden.
            Assert.False(chest.Interact(P));

            closet.Interact(P);
            Engine.Run(0.5f);
            Assert.False(P.IsHidden || P.AnimationComponent.IsStopped);
            Assert.Same(holder, P.Camera.transform.parent);
            // On leaving, the camera returns under its original parent with zero local offset.
            Assert.Equal(Vector3.zero, P.Camera.transform.localPosition);
            Assert.True(model.activeSelf && controls.activeSelf);
            // The held forward input moves the player past z = 1 within 0.5 s of leaving.
            Assert.True(P.Position.z > 1f);
            chest.Interact(P);
            Assert.True(P.IsHidden && P.HidingPlace == chest);
        }

        [Fact]
        public void Player_CrouchesAndStandsOnlyWithHeadroomUnlessForced()
        {
            Start();
            var crouch = Record(MessageID.Player.Crouch);
            var model = GameObject.Find("FPVModel").transform;
            // The ceiling at y = 1.5 is below standing height (1.8) but above crouched height
            // (0.9).
            var ceiling = Example.Scene.Add<BoxCollider>("Ceiling", new Vector3(0f, 1.5f, 0f));

            P.Crouch();
            Assert.Equal(0.9f, P.CharacterController.height);
            Assert.Equal(Scene.Settings.Player.CrouchSpeed, Scene.Input.MovementSpeed);
            // The model drops to y = 0.45 while crouched and returns to 0 on standing.
            Assert.Equal(0.45f, model.position.y, 3);
            Engine.Run(0.3f);
            // 0.3 s lets CanStand update. Under the ceiling a plain Crouch keeps crouching, and
            // only Crouch(true) forces a stand.
            Assert.False(P.CanStand);
            P.Crouch();
            Assert.True(P.IsCrouching);
            P.Crouch(true);
            Assert.False(P.IsCrouching);

            P.Crouch();
            ceiling.gameObject.SetActive(false);
            Engine.Run(0.3f);
            Assert.True(P.CanStand);
            P.Crouch();
            Assert.Equal(1.8f, P.CharacterController.height);
            Assert.Equal(Scene.Settings.Player.WalkSpeed, Scene.Input.MovementSpeed);
            Assert.Equal(0f, model.position.y, 3);
            // Crouch messages carry true on crouching and false on standing. The refused stand
            // sent nothing, so four changes remain: crouch, forced stand, crouch, stand.
            Assert.Equal(new object[] { true, false, true, false }, crouch);
        }

        [Fact]
        public void Player_ParalyzedTurnsToEnemyThenTakesFullDamageAfterTwoSeconds()
        {
            Start();
            var paralyzed = Senders(MessageID.Player.Paralyzed);
            // The player faces +x with move and look input held, so turning and not moving must
            // come from the paralysis.
            P.transform.rotation = Quaternion.LookRotation(Vector3.right);
            Input.SetAxis("Vertical", 1f);
            Input.SetAxis("Mouse X", 1f);

            P.Paralyze(Scene.Enemy);
            // A second Paralyze while paralyzed sends no second message.
            P.Paralyze(Scene.Enemy);
            Engine.Run(1f);
            Assert.Equal(new object[] { P }, paralyzed);
            Assert.True(P.IsParalyzed && P.IsAlive);
            // The enemy spawns at (0, 0, 10), so after 1 s the player must have turned to face
            // roughly forward, while z stays 0 despite input.
            Assert.True(Vector3.Angle(Vector3.forward, P.Forward) < 10f);
            Assert.Equal(0f, P.Position.z, 3);

            Engine.Run(1.5f);
            // By 2.5 s in total, the paralysis has dealt full damage.
            Assert.Equal(0f, P.Health);
        }

        [Fact]
        public void Player_DamageDropsHeldItemAndLowersHealth()
        {
            CollectableInteractiveObject key = null;
            Start(setup: s => key = Interactive<CollectableInteractiveObject>(new Vector3(0f, 1f, 1f)));
            key.Interact(P);

            // Health starts at 100, so 30 damage leaves 70, and any damage drops the held item.
            P.TakeDamage(30f);
            Assert.Null(P.HoldingItem);
            Assert.Equal(70f, P.Health);
        }

        [Fact]
        public void Player_AttackFiresOnlyACurrentGunWhoseShotAtTheSpineHitsTheZombie()
        {
            Start();
            var zombie = Scene.Zombie.animator;
            var camera = P.Camera.transform;
            // The camera is aimed straight at the zombie's spine so that a fired shot hits it.
            camera.rotation = Quaternion.LookRotation(Scene.Spine.position - camera.position);
            P.Attack();
            // With no current gun, Attack fires nothing.
            Assert.False(zombie.GetTrigger("Hit"));

            P.WeaponManager.currentGun = Scene.Gun;
            Scene.Gun.SetActive(true);
            P.Attack();
            Assert.True(zombie.GetTrigger("Hit") && zombie.enabled);
            // The hit counts 25 as upper-body damage while the zombie's health stays 100 and its
            // animator stays on.
            Assert.Equal((25, 100), (zombie.GetInteger("Upper Body Damage"), Scene.Zombie.health));
        }

        [Fact]
        public void Player_BreathesForDurationAndShakesCameraAfterDelay()
        {
            Start();
            // Breathing and shake each wait 0.5 s. Shake lasts 1 s, off again by 2 s. Breathing
            // lasts 2.5 s, and volume is expected near 0.5 at 1 s, 1 at 2 s and 0 at 4.5 s, after
            // three clips.
            P.StartBreathing(2.5f, 0.5f);
            P.StartCameraShake(1f, 0.5f);

            Engine.Run(0.4f);
            Assert.Empty(Scene.Breath.Played);
            Assert.False(P.CameraAnimator.GetBool("shake"));
            Engine.Run(0.6f);
            Assert.InRange(Scene.Breath.volume, 0.4f, 0.6f);
            Assert.True(P.CameraAnimator.GetBool("shake"));
            Engine.Run(1f);
            Assert.Equal(1f, Scene.Breath.volume, 1);
            Assert.False(P.CameraAnimator.GetBool("shake"));
            Engine.Run(2.5f);
            Assert.Equal(3, Scene.Breath.Played.Count);
            Assert.Equal(0f, Scene.Breath.volume);
        }

        [Fact]
        public void Sensor_SendsEnterOnceOnLookedAtObjectAndLeaveOnLookAwayOrRange()
        {
            InteractiveObject lever = null;
            // Subscribing before Start catches messages from the first tick.
            var enter = Senders(MessageID.InteractiveObject.Enter);
            var leave = Senders(MessageID.InteractiveObject.Leave);
            var zone = Record(MessageID.InteractiveObject.PickupZoneEnter);
            // The lever sits at eye height 1.5 ahead, in the player's view at spawn.
            Start(setup: s => lever = Interactive<InteractiveObject>(new Vector3(0f, 1.6f, 1.5f)));

            Engine.Run(0.5f);
            Assert.Equal(new object[] { lever }, enter);
            // Turning away sends one Leave for the lever.
            P.transform.rotation = Quaternion.LookRotation(Vector3.back);
            Engine.Run(0.5f);
            Assert.Equal(new object[] { lever }, leave);

            P.transform.rotation = Quaternion.identity;
            Engine.Run(0.5f);
            // Stepping back to z = -3 puts the lever 4.5 away; the second Leave comes from range,
            // not from looking away.
            P.transform.position = new Vector3(0f, 0f, -3f);
            Engine.Run(0.5f);
            Assert.Equal(2, enter.Count);
            Assert.Equal(2, leave.Count);
            // Outside the tutorial no pickup-zone messages are sent.
            Assert.Empty(zone);
        }

        [Fact]
        public void Sensor_PrefersVisibleCollectableAndLeavesItOnceHeld()
        {
            CollectableInteractiveObject key = null;
            var enter = Senders(MessageID.InteractiveObject.Enter);
            var leave = Senders(MessageID.InteractiveObject.Leave);
            // A plain object at z = 2 and a smaller collectable nearer at z = 1.2; only the
            // collectable may get Enter.
            Start(setup: s => { Interactive<InteractiveObject>(new Vector3(0f, 1.6f, 2f)); key = Interactive<CollectableInteractiveObject>(new Vector3(0.15f, 1.6f, 1.2f), 0.2f); });

            Engine.Run(0.5f);
            Assert.Equal(new object[] { key }, enter);
            // Once the key is held, the sensor sends Leave for it.
            key.Interact(P);
            Engine.Run(0.2f);
            Assert.Equal(new object[] { key }, leave);
        }

        [Fact]
        public void Sensor_InTutorialReportsPickupZoneEnterAndLeave()
        {
            CollectableInteractiveObject key = null;
            var enter = Record(MessageID.InteractiveObject.PickupZoneEnter);
            var leave = Record(MessageID.InteractiveObject.PickupZoneLeave);
            // The first argument true builds the tutorial scene, where pickup-zone messages are
            // sent.
            Start(true, s => key = Interactive<CollectableInteractiveObject>(new Vector3(0f, 1f, 1f)));

            Engine.Run(0.5f);
            Assert.Equal(new object[] { key }, enter);
            // Moving to z = -2 puts the key 3 away, which ends the pickup zone without a second
            // Enter.
            P.transform.position = new Vector3(0f, 0f, -2f);
            Engine.Run(0.5f);
            Assert.Equal(new object[] { key }, leave);
            Assert.Single(enter);
        }
    }
}
