// The host's part: what a Unity scene file would hold, built in code on the stand-in engine. The example
// and the tests build their scenes with it.
using Game.Gameplay;
using Game.Settings;
using Game.Utils;
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
    public class Scene
    {
        public GameplayDirector Director;
        public GameSettings Settings;
        public InputController Input;
        public AudioSource Breath, Scary;
        public SpawnPoint PlayerSpawn;
        public SpawnPoint[] EnemySpawns;
        public Player Player;
        public GameObject Gun;
        public Enemy Enemy;
        public HDK_AIZombieStateMachine Zombie;
        public Transform Hips, Head, Spine, LeftFoot;

        public static GameObject Create(string name, Vector3 position, Transform parent = null, string tag = "Untagged")
        {
            var gameObject = new GameObject(name) { tag = tag };
            // Passing false keeps the local transform as it is, and localPosition is set
            // afterwards, so the position is always relative to the parent, or to the world when
            // there is none.
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = position;
            return gameObject;
        }

        public static T Add<T>(string name, Vector3 position, Transform parent = null) where T : Component
        {
            return Create(name, position, parent).AddComponent<T>();
        }

        public static AudioClip Clip(string name, float seconds = 1f)
        {
            // Mono at 1000 samples per second, so the sample count is seconds times 1000: the
            // default 1 s gives 1000 samples and 2.5 s gives 2500.
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        public static SoundData Sounds(params string[] names)
        {
            return new SoundData { Clips = System.Array.ConvertAll(names, name => Clip(name)) };
        }

        /// <summary>
        /// The target comes back, so calls chain as in Set(Set(audio, ...), ...), and a typed
        /// component can be assigned in the same expression that fills it.
        /// </summary>
        public static T Set<T>(T target, string field, object value)
        {
            return SceneData.Set(target, field, value);
        }

        /// <summary>
        /// Hands the spawn manager its NPC prefabs: inactive, as assets outside the scene are.
        /// </summary>
        public void SetNPCPrefabs(params NPC[] prefabs)
        {
            // Deactivated before being handed over, so the prefabs themselves never run as live
            // NPCs in the scene.
            foreach (var prefab in prefabs) prefab.gameObject.SetActive(false);
            Set(Director.GetComponentInChildren<SpawnManager>(), "m_NPCPrefabs", prefabs);
        }

        /// <summary>
        /// A director with its managers, a player at the origin facing +z, the enemy 10 ahead facing
        /// the player and a walkable floor; nothing runs until the first tick.
        /// </summary>
        public Scene(bool isTutorial = false)
        {
            // A 60 by 60 walkable surface centred on the origin, matching the 60 by 60 floor
            // collider below.
            NavMesh.AddSurface(Vector3.zero, new Vector3(60f, 0f, 60f));
            Settings = ScriptableObject.CreateInstance<GameSettings>();

            PlayerSpawn = Add<SpawnPoint>("PlayerSpawn", Vector3.zero);
            // The near spawn is 10 ahead of the player and the far one 20 behind.
            EnemySpawns = new[] { Add<SpawnPoint>("EnemySpawn", new Vector3(0f, 0f, 10f)), Add<SpawnPoint>("EnemySpawnFar", new Vector3(0f, 0f, -20f)) };
            // Faces -z, back toward the player spawn at the origin.
            EnemySpawns[0].transform.rotation = Quaternion.LookRotation(Vector3.back);

            // The player is built first because the input controller below needs its
            // CharacterController. The enemy needs EnemySpawns, which must be set before it.
            BuildPlayer();
            BuildEnemy();
            // The ground the zombie's get-up ray finds under its ragdoll.
            Add<BoxCollider>("Floor", new Vector3(0f, -0.5f, 0f)).size = new Vector3(60f, 1f, 60f);
            // Mask 1 is layer 0 only. The floor keeps the default layer 0, while the player and
            // enemy roots sit on 9 and 10.
            Set(Zombie, "_geometryLayers", (LayerMask)1);

            var sceneObject = Create("Scene", Vector3.zero);
            Input = Set(sceneObject.AddComponent<InputController>(), "m_Character", Player.GetComponent<CharacterController>());
            Set(sceneObject.AddComponent<GameplayScene>(), "m_InputController", Input);

            var director = Create("Director", Vector3.zero);
            Set(Add<SpawnManager>("SpawnManager", Vector3.zero, director.transform), "m_PlayerSpawnPoint", PlayerSpawn);
            Set(director.GetComponentInChildren<SpawnManager>(), "m_EnemySpawnPoints", EnemySpawns);
            Add<TrapsManager>("TrapsManager", Vector3.zero, director.transform);
            // With Min equal to Max, FloatRange.GetValue always returns 0.5, so the interval is
            // not random.
            Set(Add<ScaryObjectManager>("ScaryManager", Vector3.zero, director.transform), "m_ScanInterval", new FloatRange { Min = 0.5f, Max = 0.5f });
            var audio = Add<AudioManager>("Audio", Vector3.zero, director.transform);
            Breath = Add<AudioSource>("Breath", Vector3.zero, audio.transform);
            Scary = Add<AudioSource>("Scary", Vector3.zero, audio.transform);
            Set(Set(audio, "m_Breath", Breath), "m_Scary", Scary);

            // Added after its manager children exist. All its fields are set before the first
            // tick, when its Start looks them up with GetComponentsInChildren.
            Director = director.AddComponent<GameplayDirector>();
            Set(Set(Set(Director, "m_GameSettings", Settings), "m_Scene", sceneObject.GetComponent<GameplayScene>()), "m_IsTutorial", isTutorial);
        }

        private void BuildPlayer()
        {
            var player = Create("Player", Vector3.zero, null, "Player");
            // The player's own layer, off Default, so the headroom ray up from its feet does not hit its own controller.
            player.layer = 9;
            var controller = player.AddComponent<CharacterController>();
            // Height 1.8 with the centre at 0.9 makes the capsule span from the feet at y 0 to y
            // 1.8.
            controller.height = 1.8f;
            controller.radius = 0.3f;
            controller.center = new Vector3(0f, 0.9f, 0f);
            player.AddComponent<HDK_PlayerHealth>();
            player.AddComponent<AudioSource>();
            player.AddComponent<PlayerAnimationComponent>();
            player.AddComponent<HDK_DigitalCamera>();
            player.AddComponent<InteractiveObjectSensor>();
            // What the zombie's melee trigger reacts to.
            player.AddComponent<HDK_MeleeZoneTrigger>();

            // The camera holder is at eye height 1.6, so the camera, weapons and item holder all
            // hang from that point.
            var cameraHolder = Add<HDK_MouseLook>("CameraHolder", new Vector3(0f, 1.6f, 0f), player.transform).transform;
            var camera = Add<Camera>("Camera", Vector3.zero, cameraHolder);
            // The camera animator gets a single bool parameter, "shake".
            camera.gameObject.AddComponent<Animator>().AddParameter("shake", AnimatorControllerParameterType.Bool);
            var weapons = Add<HDK_WeaponsManager>("Weapons", Vector3.zero, camera.transform);
            weapons.gameObject.AddComponent<AudioSource>();
            // The gun hits neither the player's layer (9) nor the enemy's root capsule layer (10), so its shots reach the bones.
            Gun = Set(Add<HDK_FireWeapon>("Gun", Vector3.zero, weapons.transform), "_hitLayers", (LayerMask)~(1 << 9 | 1 << 10)).gameObject;

            Player = player.AddComponent<Player>();
            // Collected items are parented here at local zero: 0.3 right, 0.3 down and 0.5 ahead
            // of the camera.
            Set(Player, "m_ItemHolder", Create("ItemHolder", new Vector3(0.3f, -0.3f, 0.5f), camera.transform).transform);
            Set(Player, "m_FPVModel", Create("FPVModel", Vector3.zero, player.transform));
            Set(Player, "m_3PVModel", Create("3PVModel", Vector3.zero, player.transform));
            Set(Player, "m_BreathingData", new Player.Breating { Sounds = Sounds("breath1", "breath2") });
            Set(Player, "m_DeathSounds", Sounds("playerDeath"));
        }

        private void BuildEnemy()
        {
            // The enemy root stands on the near spawn at (0, 0, 10).
            var enemy = Create("Enemy", EnemySpawns[0].Position);
            enemy.layer = 10;
            var animator = enemy.AddComponent<Animator>();
            animator.AddParameter("Speed", AnimatorControllerParameterType.Float);
            // The animator needs all these parameters by name: one float, seven ints, two bools
            // and three triggers.
            foreach (var name in new[] { "Seeking", "Attack", "HitType", "Lower Body Damage", "Upper Body Damage", "State", "Taunt" }) animator.AddParameter(name, AnimatorControllerParameterType.Int);
            foreach (var name in new[] { "Feeding", "Crawling" }) animator.AddParameter(name, AnimatorControllerParameterType.Bool);
            foreach (var name in new[] { "Hit", "Reanimate From Back", "Reanimate From Front" }) animator.AddParameter(name, AnimatorControllerParameterType.Trigger);
            enemy.AddComponent<NavMeshAgent>();
            var capsule = enemy.AddComponent<CapsuleCollider>();
            // The root capsule is centred 1 up. The gun's mask skips its layer 10.
            capsule.center = new Vector3(0f, 1f, 0f);
            // The melee range: inMeleeRange while the player overlaps it.
            var meleeRange = enemy.AddComponent<SphereCollider>();
            // A trigger sphere with radius 1 around the same centre as the capsule.
            meleeRange.center = capsule.center;
            meleeRange.radius = 1f;
            meleeRange.isTrigger = true;
            enemy.AddComponent<AudioSource>();
            enemy.AddComponent<Ragdoll>();

            // The bone offsets are local. With the enemy at z 10, the hips sit at (0, 1, 10), the
            // spine at y 1.4 and the head at y 1.9. The feet sit 0.9 below the hips, at y 0.1.
            Hips = Bone("Hips", new Vector3(0f, 1f, 0f), enemy.transform, "Untagged");
            Spine = Bone("Spine", new Vector3(0f, 0.4f, 0f), Hips, "Upper Body");
            Head = Bone("Head", new Vector3(0f, 0.5f, 0f), Spine, "Head");
            LeftFoot = Bone("LeftFoot", new Vector3(-0.2f, -0.9f, 0f), Hips, "Lower Body");
            Bone("RightFoot", new Vector3(0.2f, -0.9f, 0f), Hips, "Lower Body");

            // The chainsaw sits 0.4 right, 1 up and 0.5 ahead of the enemy root.
            var chainsaw = Create("Chainsaw", new Vector3(0.4f, 1f, 0.5f), enemy.transform);
            chainsaw.AddComponent<AudioSource>();
            Set(chainsaw.AddComponent<Chainsaw>(), "m_Sounds", new Chainsaw.Sounds { Start = Clip("sawStart"), Running = Clip("sawRunning"), Attack = Clip("sawAttack"), Stop = Clip("sawStop") });

            Enemy = Set(enemy.AddComponent<Enemy>(), "m_LookAt", Head);
            Set(Enemy, "m_DeathSounds", Sounds("enemyDeath"));
            // There are two state components, one set to Idle and one to Alerted.
            Set(enemy.AddComponent<HDK_AIState>(), "_stateType", AIStateType.Idle);
            Set(enemy.AddComponent<HDK_AIState>(), "_stateType", AIStateType.Alerted);
            Zombie = Set(enemy.AddComponent<HDK_AIZombieStateMachine>(), "_rootBone", Hips);
            // The eyes are 1.7 up and 0.1 forward, slightly below the head bone's y 1.9.
            Set(Zombie, "_eyes", Create("Eyes", new Vector3(0f, 1.7f, 0.1f), enemy.transform).transform);
        }

        private static Transform Bone(string name, Vector3 position, Transform parent, string tag)
        {
            var bone = Create(name, position, parent, tag);
            // Each bone gets a kinematic rigidbody, so physics does not move it, and a 0.3 cube
            // collider for hits.
            bone.AddComponent<Rigidbody>().isKinematic = true;
            var collider = bone.AddComponent<BoxCollider>();
            collider.size = new Vector3(0.3f, 0.3f, 0.3f);
            return bone.transform;
        }
    }
}
