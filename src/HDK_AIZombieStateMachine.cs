/*
 * Drives a zombie AI on top of HDK_AIStateMachine. Each frame it stops the AI unless the gameplay
 * director is running and not waiting for the tutorial, then pushes speed, feeding, seeking,
 * attack, state and taunt values into the Animator and drains satisfaction by speed. TakeDamage
 * either plays a directional hit reaction or switches the body to ragdoll, and Kill does the same
 * for death, using a Dead animator parameter when the controller has one. Both death routes start
 * the Reanimate coroutine. It announces the knockdown and waits the difficulty's respawn time,
 * then either clears the dead animation or captures the ragdoll pose so that LateUpdate can set
 * the root on the ground and blend back to animation before entering the Alerted state. The rest
 * covers navigation helpers, trap spawning, player auto-detection, the taunt cooldown and a damage
 * readout that fades with distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Settings;
using Game.Gameplay;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class HDK_AIZombieStateMachine : HDK_AIStateMachine
{
    /// <summary>
    /// Field of view in degrees, limited to 10–360 in the Inspector and exposed read-only through
    /// fov.
    /// </summary>
    [SerializeField]
	[Range(10, 360)]
	private float _fov = 50;

    [SerializeField]
	[Range(0, 1)]
	private float _sight = 0.5f;

	[SerializeField]
	[Range(0, 1)]
	private float _hearing = 1;

	[SerializeField]
	[Range(0, 1)]
	private float _aggression = 0.5f;

    [SerializeField]
	[Range(0, 100)]
	private int _health = 100;

    /// <summary>
    /// Lower-body damage at or above this value makes isCrawling true, sets the Crawling animator
    /// bool and turns the lower-body readout red; with the default 90, nine hits of 10 damage are
    /// enough.
    /// </summary>
    [SerializeField]
    [Range(0, 100)]
    private int _crawlThreshold = 90;

    /// <summary>
    /// Accumulated from hits on colliders tagged Lower Body with no cap, so it can pass the
    /// Inspector's 100 range.
    /// </summary>
    [SerializeField]
    [Range(0, 100)]
    private int _lowerBodyDamage = 0;

    /// <summary>
    /// Accumulated from hits on colliders tagged Upper Body, without a cap.
    /// </summary>
    [SerializeField]
    [Range(0, 100)]
    private int _upperBodyDamage = 0;

    [SerializeField]
	[Range(0, 1)]
	private float _intelligence = 0.5f;

    /// <summary>
    /// Drained every frame in Update in proportion to speed cubed and floored at zero; it can also
    /// be set from outside through satisfaction.
    /// </summary>
    [SerializeField]
	[Range(0, 1)]
	private float _satisfaction = 1;

	[SerializeField]
	private float _replenishRate = 0.5f;

	/// <summary>
	/// Scales the satisfaction loss; see the worked example in Update.
	/// </summary>
	[SerializeField]
	private float _depletionRate = 0.1f;

    /// <summary>
    /// Seconds that the ragdoll pose takes to blend into the animated pose in LateUpdate, after the
    /// short transition window.
    /// </summary>
    [SerializeField]
	private float _reanimationBlendTime = 1.5f;

	[SerializeField]
	private float _reanimationWaitTime = 3;

	/// <summary>
	/// Layers hit by the downward ground raycast while the body is realigned after a ragdoll.
	/// </summary>
	[SerializeField]
	private LayerMask _geometryLayers = 0;

	/// <summary>
	/// Seconds between taunts once GetIsTauntReady has returned true.
	/// </summary>
	[SerializeField]
	private float _tauntReuseTime = 30;

    /// <summary>
    /// When true, setting speed also writes it to the NavMeshAgent; otherwise the value only feeds
    /// the Animator.
    /// </summary>
    [SerializeField]
    private bool _updateNavAgentSpeed = false;

	/// <summary>
	/// One entry per transform under the root bone, filled in Start; Reanimate stores each bone's
	/// ragdoll pose here for LateUpdate to blend from.
	/// </summary>
	private List<BodyPartSnapshot> _bodyPartSnapShots = new List<BodyPartSnapshot>();

	/// <summary>
	/// Set in Reanimate when the ragdoll is handed back to the Animator; LateUpdate measures its
	/// ground snap and blend from this time.
	/// </summary>
	private float _ragdollEndTime = float.MinValue;

	/// <summary>
	/// Seconds after _ragdollEndTime during which LateUpdate keeps re-seating the root on the
	/// ground before the pose blend starts.
	/// </summary>
	private float _mecanimTransitionTime = 0.1f;

	private int _seeking = 0;

	private bool _feeding = false;

	private bool _crawling = false;

	private int _attackType = 0;

	private int _tauntType = 0;

	private float _speed;

	/// <summary>
	/// Animator parameter IDs are hashed once so per-frame Set calls avoid string lookups; the
	/// names must match the controller's parameters.
	/// </summary>
	private int _speedHash = Animator.StringToHash("Speed");

	private int _seekingHash = Animator.StringToHash("Seeking");

	private int _feedingHash = Animator.StringToHash("Feeding");

	private int _attackHash = Animator.StringToHash("Attack");

	private int _crawlingHash = Animator.StringToHash("Crawling");

	private int _hitTriggerHash = Animator.StringToHash("Hit");

	private int _hitTypeHash = Animator.StringToHash("HitType");

	private int _lowerBodyDamageHash = Animator.StringToHash("Lower Body Damage");

	private int _upperBodyDamageHash = Animator.StringToHash("Upper Body Damage");

	private int _reanimateFromBackHash = Animator.StringToHash("Reanimate From Back");

	private int _reanimateFromFrontHash = Animator.StringToHash("Reanimate From Front");

	private int _stateHash = Animator.StringToHash("State");

	private int _tauntHash = Animator.StringToHash("Taunt");

	private float _tauntTime = 0;

	/// <summary>
	/// TakeDamage and Kill switch this to Ragdoll, Reanimate to RagdollToAnim, and LateUpdate back
	/// to Animated when the blend finishes.
	/// </summary>
	private AIBoneControlType _boneControlType = AIBoneControlType.Animated;

	/// <summary>
	/// Hip, feet and head positions recorded when the ragdoll ends; LateUpdate uses them to place
	/// and turn the body so the animated pose lines up with where the ragdoll lay.
	/// </summary>
	private Vector3 _ragdollHipPosition;

	private Vector3 _ragdollFeetPosition;

	private Vector3 _ragdollHeadPosition;

    /// <summary>
    /// Found by name in Start; Update measures the distance from it to drive the damage readout
    /// fade.
    /// </summary>
    private GameObject Player;
    private float distance;

	/// <summary>
	/// Handle to the running Reanimate coroutine so SetReanimation can stop it before starting a
	/// new one.
	/// </summary>
	private IEnumerator _reanimationCoroutine = null;

    public bool canTaunt { get; private set; }

	/// <summary>
	/// True when the Animator has a Dead parameter; death then plays an animation instead of
	/// switching to ragdoll.
	/// </summary>
	private bool _useDeadAnimation = false;

    /// <summary>
    /// Reset at the start of each TakeDamage call and set when the hit should end in ragdoll.
    /// </summary>
    private bool shouldRagdoll = false;

    public bool ShowDamageCanvas = false;

    /// <summary>
    /// Player distance within which the damage readout fades in.
    /// </summary>
    public float distanceToShow;
    public GameObject DamageCanvas;
    public Text headDamageText;
    public Text lowerDamageText;
    public Text upperDamageText;

    public float replenishRate
	{
		get
		{
			return _replenishRate;
		}
	}

	public float fov
	{
		get
		{
			return _fov;
		}
	}

	public float hearing
	{
		get
		{
			return _hearing;
		}
	}

	public float sight
	{
		get
		{
			return _sight;
		}
	}

    public bool crawling
    {
        get
        {
            return _crawling;
        }
    }

    // Checks if the zombie is crawling

    public bool isCrawling
    {
        get
        {
            if(_lowerBodyDamage >= _crawlThreshold)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public float intelligence
	{
		get
		{
			return _intelligence;
		}
	}

	public float satisfaction
	{
		get
		{
			return _satisfaction;
		}
		set
		{
			_satisfaction = value;
		}
	}

	public float aggression
	{
		get
		{
			return _aggression;
		}
		set
		{
			_aggression = value;
		}
	}

	public int health
	{
		get
		{
			return _health;
		}
		set
		{
			_health = value;
		}
	}

	public int attackType
	{
		get
		{
			return _attackType;
		}
		set
		{
			_attackType = value;
		}
	}

	public int tauntType
	{
		get
		{
			return _tauntType;
		}
		set
		{
			_tauntType = value;
		}
	}

	public bool feeding
	{
		get
		{
			return _feeding;
		}
		set
		{
			_feeding = value;
		}
	}

	public int seeking
	{
		get
		{
			return _seeking;
		}
		set
		{
			_seeking = value;
		}
	}

	public float speed
	{
		get
		{
			return _speed;
		}
		set
		{
			SetSpeed(value);
		}
	}

	public bool IsTrapSpawnPlanned { get; set; }

	private void SetSpeed(float speed)
	{
		_speed = speed;

		if (_updateNavAgentSpeed == false)
		{
			return;
		}

		_navAgent.speed = speed;
	}

	/// <summary>
	/// Snaps the position onto the NavMesh within one unit using the agent's area mask and asks the
	/// director's TrapsManager to spawn there. Returns null when no NavMesh point is close enough,
	/// and sets IsTrapSpawnPlanned by whether a trap came back.
	/// </summary>
	public Trap SpawnTrap(Vector3 position)
	{
		TrapsManager trapsManager = Owner.GameplayDirector.TrapsManager;
		NavMeshHit hitInfo = default(NavMeshHit);

		bool isSuccess = NavMesh.SamplePosition(position, out hitInfo, 1, navAgent.areaMask);
		if (isSuccess == false)
		{
			return null;
		}

		Trap trap = trapsManager.SpawnTrap(hitInfo.position);

		IsTrapSpawnPlanned = (trap != null);

		return trap;
	}

	/// <summary>
	/// True only for a complete path with at most two corners, meaning the agent can walk straight
	/// from its position to the target without turning.
	/// </summary>
	public bool IsPathValid(Vector3 position)
	{
		NavMeshPath path = new NavMeshPath();

		bool isStatusSuccess = (navAgent.CalculatePath(position, path) == true && path.status == NavMeshPathStatus.PathComplete);

		return (isStatusSuccess == true && path.corners.SafeLength() <= 2);
	}

	protected override void Start()
	{
		base.Start();
		
		// GetComponentsInChildren also returns the root bone itself, so it gets a snapshot too,
		// which LateUpdate needs for its position blend.
		if (_rootBone != null)
		{
			Transform[] bones = _rootBone.GetComponentsInChildren<Transform>();

			foreach (Transform bone in bones)
			{
				BodyPartSnapshot snapShot = new BodyPartSnapshot();

				snapShot.transform = bone;

				_bodyPartSnapShots.Add(snapShot);
			}
		}

        // Pushes the serialized damage values into the Animator, so a zombie configured above the
        // crawl threshold starts out crawling.
        UpdateAnimatorDamage();

        // Destroying the canvas makes DamageCanvas compare equal to null, so UpdateDamageCanvas
        // returns early from then on.
        if (ShowDamageCanvas == false)
        {
            Destroy(DamageCanvas);
        }

        // Probing the controller's parameters picks the death style and enables taunts only for
        // controllers that define them.
        _useDeadAnimation = Array.Exists(animator.parameters, (parameter) => parameter.name == "Dead");

		canTaunt = Array.Exists(animator.parameters, (parameter) => parameter.name == "Taunt");

        Player = GameObject.Find("Player");
    }

	protected override void Update()
    {
        // With no director, a stopped game or a pending tutorial, the agent is halted and the base
        // AI update is skipped for this frame; the tutorial case also drops all targets.
        GameplayDirector gameplayDirector = (Owner != null) ? Owner.GameplayDirector : null;

        if (gameplayDirector == null)
        {
            StopNavMeshAgent();
            return;
        }

        // Just in case: ignore the script logic when the game is not running

        bool isGameRunning = gameplayDirector.IsGameRunning;

        if (isGameRunning == false)
        {
            StopNavMeshAgent();
            return;
        }

        if (gameplayDirector.WaitForTutorial == true)
        {
            ClearAllTargets();
            StopNavMeshAgent();
            return;
        }

        // Animator parameters are written after base.Update so values changed during it reach the
        // Animator in the same frame.
        base.Update();

        if (_animator != null)
        {
            _animator.SetFloat(_speedHash, _speed);
            _animator.SetBool(_feedingHash, _feeding);
            _animator.SetInteger(_seekingHash, _seeking);
            _animator.SetInteger(_attackHash, _attackType);
            _animator.SetInteger(_stateHash, (int)_currentStateType);

            if (canTaunt == true)
            {
                _animator.SetInteger(_tauntHash, _tauntType);
            }
        }
        
        // Worked example: depletion 0.1, a 0.02 s frame and speed 2 give 0.1 × 0.02 / 100 × 8 =
        // 0.00016 lost; at speed 0 nothing is lost.
        _satisfaction = Mathf.Max(0, _satisfaction - (_depletionRate * Time.deltaTime / 100 * Mathf.Pow(_speed, 3)));

        // Cached for UpdateDamageCanvas.
        distance = Vector3.Distance(Player.transform.position, transform.position);
        UpdateDamageCanvas();
    }

    // Updates the animator damage values separately from the initial
    // start method

    protected void UpdateAnimatorDamage()
    {
        if (_animator == null)
        {
            return;
        }

        // Crawling follows lower-body damage against the threshold, so every damage change has to
        // call this to keep the Animator in step.
        _animator.SetBool(_crawlingHash, this.isCrawling);

        _animator.SetInteger(_lowerBodyDamageHash, _lowerBodyDamage);

        _animator.SetInteger(_upperBodyDamageHash, _upperBodyDamage);
    }

    /// <summary>
    /// Leaves the state machine in None with navigation and collision off. It then either plays the
    /// Dead animation with the Animator still enabled, or frees every rigidbody into ragdoll. Both
    /// routes start the reanimation timer.
    /// </summary>
    public void Kill()
    {
        // Set the health to zero an make it impossible to transition into another state.

        health = 0;

        if (_currentState)
        {
            _currentState.OnExitState();
            _currentState = null;
            _currentStateType = AIStateType.None;
        }

        if (_navAgent)
        {
            _navAgent.enabled = false;
        }

        if (_collider)
        {
            _collider.enabled = false;
        }

        if (_useDeadAnimation == false && _animator != null)
        {
            _animator.enabled = false;
        }

        if (_useDeadAnimation == true)
        {
            PlayDeadAnimation();
            SetReanimation();
        }
        else
        {
            foreach (Rigidbody bodyPart in _bodyParts)
            {
                if (bodyPart)
                {
                    bodyPart.isKinematic = false;
                }
            }

            _boneControlType = AIBoneControlType.Ragdoll;
            SetReanimation();
        }
    }

    private void SetReanimation()
    {
        // Stopping the previous routine keeps a second hit or kill from running two respawn timers
        // at once.
        if (_reanimationCoroutine != null)
            StopCoroutine(_reanimationCoroutine);

        _reanimationCoroutine = Reanimate();
        StartCoroutine(_reanimationCoroutine);
    }

    public void PlayDeadAnimation()
    {
        _animator.SetBool("Dead", true);
    }

    public void ResetDeadAnimation()
    {
        _animator.SetBool("Dead", false);
    }

	/// <summary>
	/// With a Dead parameter, any hit kills outright. Otherwise a zombie already in ragdoll takes
	/// the impulse and damage by tag, and reanimation restarts when head damage brings health to
	/// zero. An animated zombie either plays a directional hit reaction or drops into ragdoll; a
	/// lower-body hit, crawling, cinematic mode or any non-animated bone state forces ragdoll.
	/// </summary>
	public override void TakeDamage(Vector3 position, Vector3 force, int damage, Rigidbody bodyPart, int hitDirection = 0)
	{
		shouldRagdoll = false;

		if (_useDeadAnimation == true)
		{
			Kill();
			return;
		}

		float magnitude = force.magnitude;

        // Check if in ragdoll mode

		if (_boneControlType == AIBoneControlType.Ragdoll)
		{
            // Update the damage values

			if (bodyPart != null)
			{
				// Forces of magnitude 1 or less are not applied as impulses.
				if (magnitude > 1)
				{
					bodyPart.AddForce(force, ForceMode.Impulse);
				}

                // Only head hits reduce health, floored at 0; body hits raise that part's damage
                // counter instead.
                if (bodyPart.CompareTag("Head"))
                {
                    _health = Mathf.Max(_health - damage, 0);
                }
                else if (bodyPart.CompareTag("Upper Body"))
                {
                    _upperBodyDamage += damage;
                }
                else if (bodyPart.CompareTag("Lower Body"))
                {
                    _lowerBodyDamage += damage;
                }

                UpdateAnimatorDamage();

                // Each fatal head hit while down restarts the reanimation timer.
                if (_health <= 0)
                {
                    SetReanimation();
                }
			}
			return;
		}

        // Check if enemy has entered crawl mode

        if (bodyPart != null)
        {
            // Outside ragdoll, head hits change no counter and only select a reaction animation
            // below.
            if (bodyPart.CompareTag("Upper Body"))
            {
                _upperBodyDamage += damage;

                UpdateAnimatorDamage();
            }
            else if(bodyPart.CompareTag("Lower Body"))
            {
                _lowerBodyDamage += damage;

                UpdateAnimatorDamage();

                shouldRagdoll = true;
            }
        }
        
        // The bone state can still be RagdollToAnim here, so hits during the blend back to
        // animation also ragdoll.
        if(_boneControlType != AIBoneControlType.Animated || isCrawling || this.cinematicEnabled)
        {
            shouldRagdoll = true;
        }

        if(shouldRagdoll == false)
		{
			float angle = 0;
            Vector3 normalized;
            Vector3 damageVector;

            // A non-zero hitDirection skips the angle math and leaves angle at 0, so only the
            // hitDirection tests pick the side.
            if (hitDirection == 0)
			{
				damageVector = position - this.transform.position;
				normalized = damageVector.normalized;

				angle = HDK_AIState.FindSignedAngle(normalized, this.transform.forward);
			}
			
			int animationSection = 0;

			// Example: a head hit at angle −15 gives section 3, at +15 gives 1, and at 5 gives 2;
			// upper-body hits use ±20 with sections 4–6, and any other part leaves section 0.
			if (bodyPart != null && bodyPart.gameObject.CompareTag("Head"))
			{
				if (angle < -10 || hitDirection == -1)
				{
					animationSection = 3;
				}
				else if (angle > 10 || hitDirection == 1)
				{
					animationSection = 1;
				}
				else
				{
					animationSection = 2;
				}
			}
			else if (bodyPart != null && bodyPart.gameObject.CompareTag("Upper Body"))
			{
				if (angle < -20 || hitDirection == -1)
				{
					animationSection = 4;
				}
				else if (angle > 20 || hitDirection == 1)
				{
					animationSection = 6;
				}
				else
				{
					animationSection = 5;
				}
			}

			if (_animator)
			{
				_animator.SetInteger(_hitTypeHash, animationSection);
				_animator.SetTrigger(_hitTriggerHash);
			}
		}
		else
		{
			// Health at zero records Dead as the state type, which UpdateDamageCanvas uses to fade
			// the readout; otherwise None is recorded, and LateUpdate enters Alerted after the
			// blend back to animation.
			if (_currentState)
			{
                if (health <= 0)
                {
                    _currentState.OnExitState();
                    _currentState = null;
                    _currentStateType = AIStateType.Dead;
                }
                else
                {
                    _currentState.OnExitState();
                    _currentState = null;
                    _currentStateType = AIStateType.None;
                }
            }

			if (_navAgent)
			{
				_navAgent.enabled = false;
			}

			if (_animator)
			{
				_animator.enabled = false;
			}

			if (_collider)
			{
				_collider.enabled = false;
			}

			// Every rigidbody turns non-kinematic before the impulse so the force acts on a
			// simulated body.
			foreach (Rigidbody part in _bodyParts)
			{
				if (part)
				{
					part.isKinematic = false;
				}
			}

			if (magnitude > 1 && bodyPart != null)
			{
				bodyPart.AddForce(force, ForceMode.Impulse);
			}

			_boneControlType = AIBoneControlType.Ragdoll;

            SetReanimation();
		}
	}

	/// <summary>
	/// Clears the taunt cooldown and, if an Idle state is registered, exits the current state and
	/// enters Idle.
	/// </summary>
	public void ClearState()
	{
		HDK_AIState state = null;

        _tauntTime = 0;

        if (_states.TryGetValue(AIStateType.Idle, out state))
		{
			if (_currentState != null)
			{
				_currentState.OnExitState();
			}

			_currentState = state;
			_currentState.OnEnterState();
		}
	}

	/// <summary>
	/// Snaps the target onto the agent's NavMesh areas within 2 units. If no path can be
	/// calculated, it snaps again within 1.5 units of that point and retries. A complete path goes
	/// to the snapped point and a partial one to its last reachable corner. The chosen point is
	/// returned, and Vector3.zero means no destination was set.
	/// </summary>
	public Vector3 SetDestination(Vector3 position)
	{
		NavMeshHit navMeshHit;

		bool hit = NavMesh.SamplePosition(position, out navMeshHit, 2f, _navAgent.areaMask);

		if (hit == false)
		{
			return Vector3.zero;
		}

		position = navMeshHit.position;

		NavMeshPath navMeshPath = new NavMeshPath();

		bool isValid = _navAgent.CalculatePath(position, navMeshPath);

		if (isValid == false)
		{
			hit = NavMesh.SamplePosition(position, out navMeshHit, 1.5f, _navAgent.areaMask);

			if (hit == false)
			{
				return Vector3.zero;
			}

			position = navMeshHit.position;

			isValid = _navAgent.CalculatePath(navMeshHit.position, navMeshPath);
		}

		if (navMeshPath.status == NavMeshPathStatus.PathInvalid)
		{
			return Vector3.zero;
		}

		if (navMeshPath.status == NavMeshPathStatus.PathComplete)
		{
			_navAgent.SetDestination(position);

			return position;
		}

		if (navMeshPath.status == NavMeshPathStatus.PathPartial && navMeshPath.corners.SafeLength() > 0)
		{
			position = navMeshPath.corners[navMeshPath.corners.Length - 1];

			_navAgent.SetDestination(position);

			return position;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Does nothing unless the zombie is down by dead animation or ragdoll and has an Animator.
	/// </summary>
	protected IEnumerator Reanimate()
	{
        if((this._useDeadAnimation == true ||
           this._boneControlType == AIBoneControlType.Ragdoll) && _animator != null)
        {
            DificultySettings difficulty = Owner.GameplayDirector.Difficulty;

            // Wait until the enemy respawn timer
            
            Messages.Send(MessageID.Enemy.KnockedDown, this, difficulty.EnemyRespawnTime);

            // Example: a respawn time of 5 waits 4 s, sends Reanimated, then waits 1 s more, so
            // the body rises at the time announced with KnockedDown.
            yield return new WaitForSeconds(difficulty.EnemyRespawnTime - 1);
            
            // Send a signal off so that the level manager can respawn this entity

            Messages.Send(MessageID.Enemy.Reanimated, Owner);

            // Wait an extra second to make sure the new instance is in the same state as this one.

            yield return new WaitForSeconds(1);

            // Re establish the health

            _health = 100;

            if (_useDeadAnimation == true)
            {
                ResetDeadAnimation();
            }
            else
            {
                // From here LateUpdate takes over. The bodies go kinematic and the current ragdoll
                // bone poses are captured, then enabling the Animator lets it pose the bones that
                // LateUpdate blends toward.
                _ragdollEndTime = Time.time;

                foreach (Rigidbody bodyPart in _bodyParts)
                {
                    bodyPart.isKinematic = true;
                }

                _boneControlType = AIBoneControlType.RagdollToAnim;

                foreach (BodyPartSnapshot snapShot in _bodyPartSnapShots)
                {
                    snapShot.position = snapShot.transform.position;
                    snapShot.rotation = snapShot.transform.rotation;
                }

                _ragdollHeadPosition = _animator.GetBoneTransform(HumanBodyBones.Head).position;
                _ragdollFeetPosition = (_animator.GetBoneTransform(HumanBodyBones.LeftFoot).position + _animator.GetBoneTransform(HumanBodyBones.RightFoot).position) * 0.5f;
                if (_rootBone != null) _ragdollHipPosition = _rootBone.position;
                _animator.enabled = true;

                if (_rootBone != null)
                {
                    float alignment;

                    // The world vertical component of the configured root-bone axis picks the
                    // get-up clip; e.g. 0.8 triggers Reanimate From Back and −0.8 Reanimate From
                    // Front.
                    switch (_rootBoneAlignment)
                    {
                        case AIBoneAlignmentType.ZAxis: alignment = _rootBone.forward.y; break;
                        case AIBoneAlignmentType.ZAxisInverted: alignment = -_rootBone.forward.y; break;
                        case AIBoneAlignmentType.YAxis: alignment = _rootBone.up.y; break;
                        case AIBoneAlignmentType.YAxisInverted: alignment = -_rootBone.up.y; break;
                        case AIBoneAlignmentType.XAxis: alignment = _rootBone.right.y; break;
                        case AIBoneAlignmentType.XAxisInverted: alignment = -_rootBone.right.y; break;
                        default: alignment = _rootBone.forward.y; break;
                    }

                    if (alignment >= 0)
                    {
                        _animator.SetTrigger(_reanimateFromBackHash);
                    }
                    else
                    {
                        _animator.SetTrigger(_reanimateFromFrontHash);
                    }
                }
            }
        }
	}

	/// <summary>
	/// Runs after the Animator, so its writes to bone transforms override the animated pose for
	/// this frame.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (_boneControlType == AIBoneControlType.RagdollToAnim)
		{
			// For the first _mecanimTransitionTime seconds (0.1 by default), the root is re-seated
			// under the ragdoll's hips each frame.
			if (Time.time <= _ragdollEndTime + _mecanimTransitionTime)
			{
				Vector3 hipOffset = _rootBone != null ? _ragdollHipPosition - this._rootBone.position : Vector3.zero;
				Vector3 groundPosition = transform.position + hipOffset;

				// Rays start 0.25 above the point, and hits on the zombie's own colliders are
				// skipped, leaving the highest other surface as ground.
				RaycastHit[] groundHits = Physics.RaycastAll(groundPosition + Vector3.up * 0.25f, Vector3.down, float.MaxValue, _geometryLayers);

				groundPosition.y = float.MinValue;

				foreach (RaycastHit raycastHit in groundHits)
				{
					if (!raycastHit.transform.IsChildOf(this.transform))
					{
						groundPosition.y = Mathf.Max(raycastHit.point.y, groundPosition.y);
					}
				}

				NavMeshHit navMeshHit;
				Vector3 baseOffset = Vector3.zero;

				if (_navAgent)
				{
					baseOffset.y = _navAgent.baseOffset;
				}

				// Snapping to the NavMesh within 25 units places the body where the agent can be
				// re-enabled; the agent's baseOffset is added back.
				if (NavMesh.SamplePosition(groundPosition, out navMeshHit, 25, NavMesh.AllAreas))
				{
					transform.position = navMeshHit.position + baseOffset;
				}
				else
				{
					transform.position = groundPosition + baseOffset;
				}

				// Turns the character about the vertical so its animated feet-to-head direction,
				// flattened to the ground plane, matches the ragdoll's.
				Vector3 ragdollFeetToHead = this._ragdollHeadPosition - this._ragdollFeetPosition;
				ragdollFeetToHead.y = 0f;

				Vector3 animatedFeetPosition = 0.5f * (this._animator.GetBoneTransform(HumanBodyBones.LeftFoot).position + this._animator.GetBoneTransform(HumanBodyBones.RightFoot).position);
				Vector3 animatedFeetToHead = this._animator.GetBoneTransform(HumanBodyBones.Head).position - animatedFeetPosition;
				animatedFeetToHead.y = 0f;

				this.transform.rotation *= Quaternion.FromToRotation(animatedFeetToHead.normalized, ragdollFeetToHead.normalized);
			}

			// Example: with a blend time of 1.5, at 0.85 s after _ragdollEndTime the weight is
			// (0.85 − 0.1) / 1.5 = 0.5; during the first 0.1 s it clamps to 0 and holds the
			// ragdoll pose.
			float blendWeight = Mathf.Clamp01((Time.time - _ragdollEndTime - _mecanimTransitionTime) / _reanimationBlendTime);
			
			foreach (BodyPartSnapshot snapShot in this._bodyPartSnapShots)
			{
				// Only the root bone is moved; all other bones are blended by rotation alone.
				if (snapShot.transform == this._rootBone)
				{
					snapShot.transform.position = Vector3.Lerp(snapShot.position, snapShot.transform.position, blendWeight);
				}
				snapShot.transform.rotation = Quaternion.Slerp(snapShot.rotation, snapShot.transform.rotation, blendWeight);
			}

			// The clamp makes the weight reach exactly 1, so this test ends the blend once the
			// blend time has passed.
			if (blendWeight == 1)
			{
				_boneControlType = AIBoneControlType.Animated;

				if (this._navAgent)
				{
					this._navAgent.enabled = true;
				}

				if (this._collider)
				{
					this._collider.enabled = true;
				}

				HDK_AIState state;

				// After getting up, the zombie enters Alerted if that state is registered.
				if (this._states.TryGetValue(AIStateType.Alerted, out state))
				{
					if (this._currentState != null)
						this._currentState.OnExitState();

					state.OnEnterState();

					this._currentState = state;
                    _currentStateType = AIStateType.Alerted;
                }
			}
		}
    }
    
    /// <summary>
    /// Fades the readout in near the player and out otherwise, and refreshes the three percentages.
    /// </summary>
    private void UpdateDamageCanvas()
    {
        if(DamageCanvas == null)
        {
            return;
        }

        if (ShowDamageCanvas == false)
        {
            return;
        }

        // Alpha moves by 2 per second, so a full fade takes half a second; in the Dead state this
        // extra decrease cancels the fade-in while the player is close.
        if (_currentStateType == AIStateType.Dead)
        {
            DamageCanvas.GetComponent<CanvasGroup>().alpha -= Time.deltaTime * 2;
        }

        if (distance <= distanceToShow)
        {
            DamageCanvas.GetComponent<CanvasGroup>().alpha += Time.deltaTime * 2;
        }
        else
        {
            DamageCanvas.GetComponent<CanvasGroup>().alpha -= Time.deltaTime * 2;
        }

        // Head damage is shown as health lost from 100; e.g. health 25 reads 75 % and turns red at
        // the 70 threshold.
        int headDamage = 100 - health;

        headDamageText.text = headDamage.ToString("F0") + " %";
        upperDamageText.text = _upperBodyDamage.ToString("F0") + " %";
        lowerDamageText.text = _lowerBodyDamage.ToString("F0") + " %";

        if (headDamage >= 70)
        {
            headDamageText.color = Color.red;
        }

        if (_upperBodyDamage >= 70)
        {
            upperDamageText.color = Color.red;
        }

        // The lower-body text turns red at the crawl threshold rather than at 70.
        if (_lowerBodyDamage >= _crawlThreshold)
        {
            lowerDamageText.color = Color.red;
        }
    }

    /// <summary>
    /// Gives the zombie a visual threat on the player without a field-of-view test. This happens
    /// when a living, unhidden player is within _autoDetectRange of the eyes and a thin sphere cast
    /// along that line first hits a Player-tagged collider; the audio threat is then cleared.
    /// </summary>
    public void CheckIsPlayerInAutoDetectRange(int layerMask)
    {
        Player player = Owner.GameplayDirector.Player;

        if (player == null)
        {
            return;
        }

        if (player.IsAlive == false)
        {
            return;
        }

        if (player.IsHidden == true)
        {
            return;
        }

        Vector3 toPlayer = player.TargetPosition - this.eyes.position;
        
        float distance = toPlayer.magnitude;

        bool isInDetectRange = (distance <= _autoDetectRange);

        if (isInDetectRange == false)
        {
            return;
        }

        RaycastHit raycastHit;

        // The 0.1-radius cast stops at the player's distance and ignores triggers, so any solid
        // collider in the given layers between the eyes and the target blocks detection.
        bool isHit = Physics.SphereCast(this.eyes.position, 0.1f, toPlayer.normalized, out raycastHit, toPlayer.magnitude, layerMask, QueryTriggerInteraction.Ignore);

        if (isHit == false)
        {
            return;
        }

        if (raycastHit.collider.CompareTag("Player") == false)
        {
            return;
        }

        VisualThreat.Set(AITargetType.Visual_Player, raycastHit.collider, raycastHit.point, distance);

        AudioThreat.Clear();
    }

    /// <summary>
    /// Returns true at most once per _tauntReuseTime and starts the cooldown itself. Example: with
    /// _meleeRange 1.5 the player must be at least 3 units away, and a true result at 12 s since
    /// level load blocks taunts until 42 s.
    /// </summary>
    public bool GetIsTauntReady()
    {
        if (canTaunt == false)
        {
            return false;
        }

        if (inMeleeRange == true)
        {
            return false;
        }

        float distanceToPlayer = Vector3.Distance(this.Owner.GameplayDirector.Player.Position, this.Owner.Position);

        if (distanceToPlayer < _meleeRange * 2)
        {
            return false;
        }

        if (_tauntTime > Time.timeSinceLevelLoad)
        {
            return false;
        }

        _tauntTime = Time.timeSinceLevelLoad + _tauntReuseTime;

        return true;
    }

    /// <summary>
    /// Disabled agents are left alone; the death and ragdoll paths disable the agent, so this halts
    /// only an active one.
    /// </summary>
    private void StopNavMeshAgent()
    {
        if (this.navAgent.enabled == false)
        {
            return;
        }

        this.navAgent.isStopped = true;
    }
}
