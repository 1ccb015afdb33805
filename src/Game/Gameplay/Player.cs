/*
 * Runs the first-person player agent. OnInitialized caches its components and the camera's
 * original parent, which the hiding code later moves the camera away from and back to. Crouching,
 * hiding, paralysis and item holding are flag-driven states that route movement and look changes
 * through the scene's input controller and announce themselves through Messages. Breathing audio
 * and camera shake run as coroutines whose handles are kept so that a new start can stop the old
 * one. OnSpawn and ResetAgent clear these states for a fresh life.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Game.Gameplay
{
    public class Player : Agent, IAttractivePoint
    {
        private const float CROUCH_TEST_INTERVAL = 0.25f;

        /// <summary>
        /// Holds the sound set from which breathing clips are picked at random.
        /// </summary>
        [Serializable]
        public class Breating
        {
            public SoundData Sounds;
        }

        /// <summary>
        /// The standing and crouching heights are written straight into the CharacterController
        /// height.
        /// </summary>
        [SerializeField] private float m_StandingHeight = 1.8f;
        [SerializeField] private float m_CrouchingHeight = 0.9f;
        /// <summary>
        /// Amount the first-person model is shifted up on crouching and down on standing.
        /// </summary>
        [SerializeField] private float m_CrouchModelOffset = 0.45f;
        [SerializeField] private Transform m_ItemHolder;
        [SerializeField] private GameObject m_FPVModel;
        [SerializeField] private GameObject m_3PVModel;
        [SerializeField] private Transform m_TargetPosition;
        [SerializeField] private Breating m_BreathingData;

        /// <summary>
        /// Level time before which the next headroom test is skipped; its starting value of zero
        /// lets the first test run at once.
        /// </summary>
        private float m_NextCrouchTestTime;

        /// <summary>
        /// Original parent of the camera, captured at initialization and restored when leaving a
        /// hiding place.
        /// </summary>
        private Transform m_CameraHolder;

        /// <summary>
        /// Handles of the running coroutines, null when idle; each coroutine clears its own handle
        /// when it ends.
        /// </summary>
        private Coroutine m_BreathingCoroutine;
        private Coroutine m_CameraShakeCoroutine;

        public Game.Settings.PlayerSettings Settings { get; private set; }

        public HDK_DigitalCamera DigitalCamera { get; private set; }

        public HDK_PlayerHealth PlayerHealth { get; private set; }
        public HDK_WeaponsManager WeaponManager { get; private set; }
        public HDK_MouseLook MouseLook { get; private set; }
        public CharacterController CharacterController { get; private set; }
        public PlayerAnimationComponent AnimationComponent { get; private set; }
        public Camera Camera { get; private set; }
        public Animator CameraAnimator { get; private set; }
        public IPlayerItem HoldingItem { get; private set; }

        /// <summary>
        /// Returns a transform where the item should be placed.
        /// </summary>
        public Transform ItemHolder { get { return m_ItemHolder; } }

        /// <summary>
        /// Returns the position that an enemy AI can look at and attack.
        /// It can vary if the player is crouching or not.
        /// </summary>
        public Vector3 TargetPosition { get { return GetTargetPosition(); } }

        public HidingPlace HidingPlace { get; private set; }
        public AudioSource AudioSource { get; private set; }
        public Collider Collider { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is crouching.
        /// </summary>
        public bool IsCrouching { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can stand.
        /// </summary>
        public bool CanStand { get; private set; }
        /// <summary>
        /// True between UseHidingPlace and LeaveHidingPlace, and blocks both taking and dropping
        /// items.
        /// </summary>
        public bool IsHidden { get; private set; }
        /// <summary>
        /// Set by Paralyze and cleared on spawn, so repeated paralysis calls are ignored until
        /// then.
        /// </summary>
        public bool IsParalyzed { get; private set; }
        public bool IsInsideTrap { get; set; }

        public void TakeItem(IPlayerItem item)
        {
            if (this.IsHidden)
                return;

            // Storable items are taken without becoming the held item, so they never replace
            // HoldingItem.
            if(!(item is IStorableItem))
                HoldingItem = item;

            item.Take(this);
            Messages.Send(MessageID.Player.ItemTaken, this, item);
        }

        public void DropItem()
        {
            if (HoldingItem == null)
                return;

            if (this.IsHidden)
                return;

            // The item is kept in a local so the message can still carry it after HoldingItem is
            // cleared.
            IPlayerItem droppedItem = HoldingItem;
            HoldingItem.Drop(this);
            HoldingItem = null;

            Messages.Send(MessageID.Player.ItemDropped, this, droppedItem);
        }

        /// <summary>
        /// The camera moves to the hiding place's holder, and movement is disabled with control
        /// visibility affected, before the models are hidden.
        /// </summary>
        public void UseHidingPlace(HidingPlace hidingPlace)
        {
            this.HidingPlace = hidingPlace;
            hidingPlace.Use();
            SetCameraParent(hidingPlace.CameraHolder);
            this.AnimationComponent.IsStopped = true;

            DisableMovement(true);
            ShowPlayer(false);

            this.IsHidden = true;
        }

        /// <summary>
        /// Reverses UseHidingPlace: it returns the camera, restarts animation, shows the models and
        /// re-enables movement.
        /// </summary>
        public void LeaveHidingPlace(HidingPlace hidingPlace)
        {
            hidingPlace.Leave();
            this.HidingPlace = null;
            ReturnCamera();
            this.AnimationComponent.IsStopped = false;

            ShowPlayer(true);
            EnableMovement();
            // Runs after ReturnCamera, so it acts on the player's own camera holder.
            ResetCameraAngle();

            this.IsHidden = false;
        }

        public void EnableMovement()
        {
            this.GameplayDirector.Scene.InputController.EnableMovementControl(true, false);
        }

        /// <summary>
        /// The flag is passed on as the input controller's visibility argument, whereas
        /// EnableMovement always passes false.
        /// </summary>
        public void DisableMovement(bool affectControlVisibility = false)
        {
            this.GameplayDirector.Scene.InputController.EnableMovementControl(false, affectControlVisibility);
        }

        /// <summary>
        /// Crouch the player.
        /// </summary>
        /// <param name="force">If set to <c>true</c> it will force the movement.</param>
        public void Crouch(bool force = false)
        {
            // The model's current world position is read first, so the offset is applied relative
            // to it in either direction.
            Vector3 crouchModelPosition = m_FPVModel.transform.position;

            // Crouching always succeeds: with the default values the height 1.8 becomes 0.9, the
            // speed drops to CrouchSpeed and the model rises by 0.45.
            if (IsCrouching == false)
            {
                CharacterController.height = m_CrouchingHeight;
                SetMovementSpeed(this.GameplayDirector.GameSettings.Player.CrouchSpeed);

                crouchModelPosition.y += m_CrouchModelOffset;
                m_FPVModel.transform.position = crouchModelPosition;

                IsCrouching = true;

                Messages.Send(MessageID.Player.Crouch, this, IsCrouching);
                return;
            }

            // Check if the player can stand
            if (CanStand || force == true)
            {
                // Reached only when there is headroom or force is set; otherwise the call leaves
                // the player crouched. Standing restores the height and walk speed and lowers the
                // model by the same offset.
                CharacterController.height = m_StandingHeight;
                SetMovementSpeed(this.GameplayDirector.GameSettings.Player.WalkSpeed);

                crouchModelPosition.y -= m_CrouchModelOffset;
                m_FPVModel.transform.position = crouchModelPosition;

                IsCrouching = false;

                Messages.Send(MessageID.Player.Crouch, this, IsCrouching);
            }
        }

        public void Paralyze(Enemy enemy)
        {
            // A second call while paralyzed does nothing, so only one forced look runs.
            if (this.IsParalyzed)
                return;

            this.IsParalyzed = true;
            Kill(false, false, false);

            {
                // Movement, with its controls hidden, and looking are both disabled, so
                // ForceLookAt alone turns the player toward the enemy's LookAt point.
                var inputController = this.GameplayDirector.Scene.InputController;
                inputController.EnableMovementControl(false, true);
                inputController.EnableLookControl(false);
            }

            Messages.Send(MessageID.Player.Paralyzed, this, null);
            StartCoroutine(ForceLookAt(enemy.LookAt));
        }

        public void StartBreathing(float duration, float initialDelay = 0f)
        {
            // Any breathing already running is stopped first, so only one breathing coroutine
            // plays at a time.
            if(m_BreathingCoroutine != null)
            {
                StopBreathing();
            }

            m_BreathingCoroutine = StartCoroutine(Breathing_Coroutine(duration, initialDelay));
        }

        public void StopBreathing()
        {
            StopCoroutine(m_BreathingCoroutine);
            m_BreathingCoroutine = null;
        }

        public void StartCameraShake(float duration, float delay)
        {
            // When there is a camera animator, ResetPlayerCamera stops any shake in progress, so a
            // new shake replaces the old one.
            ResetPlayerCamera();
            m_CameraShakeCoroutine = StartCoroutine(CameraShake_Coroutine(duration, delay));
        }

        #region IAttractablePoint

        Transform IAttractivePoint.Transform { get { return transform; } }

        #endregion

        #region Agent

        /// <summary>
        /// Health is read from the health component, so it reflects the damage applied through
        /// OnTakeDamage.
        /// </summary>
        public override float Health { get { return PlayerHealth.Health; } }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            DigitalCamera = GetComponent<HDK_DigitalCamera>();

            PlayerHealth = GetComponent<HDK_PlayerHealth>();
            Camera = GetComponentInChildren<Camera>(true);
            // CameraAnimator comes from the first camera found in the children, inactive ones
            // included; it may be null, which the shake code checks.
            CameraAnimator = Camera.GetComponent<Animator>();
            WeaponManager = GetComponentInChildren<HDK_WeaponsManager>(true);
            MouseLook = GetComponentInChildren<HDK_MouseLook>(true);
            CharacterController = GetComponent<CharacterController>();
            AudioSource = GetComponent<AudioSource>();
            AnimationComponent = GetComponent<PlayerAnimationComponent>();

            // Captured before any hiding, so ReturnCamera has the original holder to put the
            // camera back under.
            m_CameraHolder = Camera.transform.parent;
            Settings = this.GameplayDirector.GameSettings.Player;
            Collider = GetComponent<Collider>();
        }

        protected override void ResetAgent()
        {
            base.ResetAgent();

            // A player killed to zero or below is revived.
            if (PlayerHealth.Health <= 0f)
                PlayerHealth.Revive();

            // The player is then reactivated, camera shake and tilt are cleared, and the trap flag
            // is reset.
            SetActive(true);
            ResetPlayerCamera();
            IsInsideTrap = false;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            UpdateCrouchingState();
        }

        protected override void OnSpawn(SpawnPoint spawnPoint)
        {
            base.OnSpawn(spawnPoint);

            IsParalyzed = false;
            IsInsideTrap = false;

            // Standing is forced so a respawned player stands even without headroom.
            if(IsCrouching)
                Crouch(true);

            if (WeaponManager.currentGun != null)
                WeaponManager.gun_Putdown(false, true);

            SetMovementSpeed(this.GameplayDirector.GameSettings.Player.WalkSpeed);

            // Both forwards pass through To2D before LookRotation, and a 360-degree step makes
            // RotateTowards snap fully to the spawn point's heading.
            Quaternion currentForward = Quaternion.LookRotation(this.transform.forward.To2D());
            Quaternion spawnPointForward = Quaternion.LookRotation(spawnPoint.Forward.To2D());
            Quaternion targetForward = Quaternion.RotateTowards(currentForward, spawnPointForward, 360f);

            this.transform.rotation = targetForward;
        }

        protected override void OnTakeDamage(float damage)
        {
            base.OnTakeDamage(damage);

            // Any held item is dropped before the damage reaches the health component.
            DropItem();

            PlayerHealth.TakeDamage(damage);
        }

        protected override void OnAttack()
        {
            base.OnAttack();
            
            // Only a fire weapon fires; with none equipped the attack does nothing here.
            HDK_FireWeapon weapon = WeaponManager.CurrentFireWeapon;

            if (weapon == null)
                return;

            weapon.FireSemi();
        }

        #endregion

        #region Coroutines

        private IEnumerator ForceLookAt(Transform toTransform)
        {
            // True once the heading is within 10 degrees of the enemy.
            bool isFacingTarget = false;
            // The turn lasts until the player is within 10 degrees of the target or one second has
            // passed, whichever comes first.
            float remainingTime = 1f;

            // The direction is fixed at the start, so the turn does not follow the enemy if it
            // moves.
            Vector3 toTransformDir = toTransform.position - this.transform.position;
            
            // Reset the player camera to avoid any weird rotation effect.
            ResetPlayerCamera();

            while (!isFacingTarget && remainingTime > 0f)
            {
                this.transform.rotation = RotateToDirection(toTransformDir, Time.deltaTime);
                float theta = Vector3.Angle(this.Forward.To2D(), toTransformDir.To2D());

                isFacingTarget = theta < 10f;
                remainingTime -= Time.deltaTime;
                yield return null;
            }

            // After the turn the player waits two seconds; if still alive then, it takes damage
            // equal to its full current health.
            remainingTime = 2f;

            while (remainingTime > 0f && this.IsAlive)
            {
                remainingTime -= Time.deltaTime;
                yield return null;
            }

            if (remainingTime <= 0f && this.IsAlive)
                TakeDamage(this.Health);
        }

        /// <summary>
        /// The Lerp factor is 10 times deltaTime: at 0.02 seconds a frame, each step covers about a
        /// fifth of the remaining angle, so the turn slows as it closes.
        /// </summary>
        private Quaternion RotateToDirection(Vector3 targetDir, float deltaTime)
        {
            Quaternion currentForward = Quaternion.LookRotation(this.transform.forward.To2D());
            Quaternion targetRotation = Quaternion.LookRotation(targetDir.To2D());
            return Quaternion.Lerp(currentForward, targetRotation, 10f * deltaTime);

        }

        #endregion

        #region Crouching

        private bool GetCanStand()
        {
            // Get the double of the CharacterController height, 
            // if something is there, then the player can't stand
            float distance = this.CharacterController.height * 2f;

            RaycastHit hitInfo;
            // The ray starts at Position, ignores triggers and hits only the Default layer; while
            // crouched at 0.9 it checks 1.8 units up.
            bool hit = Physics.Raycast(Position, Vector3.up, out hitInfo, distance, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore);

            return !hit;
        }

        private void UpdateCrouchingState()
        {
            // Headroom is tested only while crouching, and CanStand keeps its last value
            // otherwise.
            if (IsCrouching == false)
                return;

            float currTime = Time.timeSinceLevelLoad;

            if (m_NextCrouchTestTime > currTime)
                return;

            // Example: a test at 3.0 seconds schedules the next one for 3.25, so CanStand can lag
            // behind by up to a quarter second.
            m_NextCrouchTestTime = currTime + CROUCH_TEST_INTERVAL;
            CanStand = GetCanStand();
        }

        #endregion

        #region Hiding

        private void SetCameraParent(Transform parent)
        {
            // The camera is zeroed on the new parent and takes its rotation, and horizontal look
            // then turns that parent.
            Camera.transform.SetParent(parent);
            Camera.transform.localPosition = Vector3.zero;
            Camera.transform.rotation = parent.rotation;
            this.GameplayDirector.InputController.SetHorizontalLookTransform(parent);
        }

        private void ReturnCamera()
        {
            SetCameraParent(m_CameraHolder);
            // This overrides the look transform that SetCameraParent just set, so horizontal look
            // turns the player body again.
            this.GameplayDirector.InputController.SetHorizontalLookTransform(this.transform);
        }

        private void ShowPlayer(bool show)
        {
            m_FPVModel.SetActive(show);

            // The third-person model is touched only when third-person animation is enabled.
            if (AnimationComponent.IsEnabledThirdPerson)
                m_3PVModel.SetActive(show);
        }

        #endregion

        #region Movement

        private void SetMovementSpeed(float speed)
        {
            this.GameplayDirector.Scene.InputController.SetMovementSpeed(speed);
        }

        #endregion

        #region Position

        private Vector3 GetTargetPosition()
        {
            // When standing, enemies aim at the camera; when crouched, they aim at the
            // controller's centre above Position, or at Position if there is no controller.
            if(this.IsCrouching == false)
                return this.Camera.transform.position;

            if (this.CharacterController == null)
                return this.Position;

            return this.Position + this.CharacterController.center;
        }

        #endregion

        #region Breating

        private IEnumerator Breathing_Coroutine(float duration, float delay)
        {
            if(delay > 0f)
                yield return new WaitForSeconds(delay);

            AudioSource breathingSource = GameplayDirector.AudioManager.Breath;
            float breathClipDuration = 0f;
            // Volume rises by deltaTime each frame, reaching full in about one second, and falls
            // the same way once the duration runs out.
            breathingSource.volume = 0f;

            while(duration > 0f)
            {
                float deltaTime = Time.deltaTime;

                if (breathingSource.volume < 1f)
                    breathingSource.volume += deltaTime;

                // The breath can't be played again until the clip's 
                // duration is over.
                if (breathClipDuration <= 0f)
                {
                    AudioClip breathClip = m_BreathingData.Sounds.GetRandomClip();
                    // Each pick sets the timer to that clip's length, so clips of different
                    // lengths still play back to back.
                    breathClipDuration = breathClip.length;
                    breathingSource.PlayOneShot(breathClip);
                }

                breathClipDuration -= deltaTime;
                duration -= deltaTime;
                yield return null;
            }

            while (breathingSource.volume > 0f)
            {
                breathingSource.volume -= Time.deltaTime;
                yield return null;
            }

            // Clearing the handle lets StartBreathing know that nothing is running.
            m_BreathingCoroutine = null;
        }

        #endregion

        #region Camera shake

        private IEnumerator CameraShake_Coroutine(float duration, float delay)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            // The camera Animator's shake bool stays on for duration seconds after the delay.
            SetCameraShake(true);
            yield return new WaitForSeconds(duration);
            SetCameraShake(false);
            m_CameraShakeCoroutine = null;
        }

        private void SetCameraShake(bool shake)
        {
            if (CameraAnimator == null)
                return;

            CameraAnimator.SetBool("shake", shake);
        }

        private void ResetPlayerCamera()
        {
            // The angle is reset even without a camera animator; only the shake handling needs
            // one.
            ResetCameraAngle();

            if (CameraAnimator == null)
                return;

            if (m_CameraShakeCoroutine != null)
            {
                StopCoroutine(m_CameraShakeCoroutine);
                m_CameraShakeCoroutine = null;
            }

            SetCameraShake(false);
        }

        #endregion

        #region Camera angle

        private void ResetCameraAngle()
        {
            if (Camera == null)
                return;

            if (Camera.transform.parent == null)
                return;

            // Clears the x component of the parent's local rotation quaternion and leaves y, z and
            // w as they are.
            var parentRotation = Camera.transform.parent.localRotation;
            parentRotation.x = 0f;
            Camera.transform.parent.localRotation = parentRotation;
        }

        #endregion
    }
}
