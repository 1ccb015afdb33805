// Stand-in for the Unity engine: Animator (parameters, IK goals, bones, state machine behaviours) and its types.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3,
    }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot,
        Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm,
        LeftLowerArm, RightLowerArm, LeftHand, RightHand, LeftToes, RightToes, LeftEye, RightEye, Jaw,
        UpperChest = 54,
    }

    public class Animator : Behaviour
    {
        private readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        private readonly Dictionary<AvatarIKGoal, Vector3> m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>();
        private readonly Dictionary<AvatarIKGoal, float> m_IKWeights = new Dictionary<AvatarIKGoal, float>();
        private readonly List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();

        public AnimatorControllerParameter[] parameters => m_Parameters.ToArray();

        // stand-in: the controller asset's parameter list, declared by the scene.
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            int hash = StringToHash(name);
            if (!m_Values.ContainsKey(hash))
                m_Values[hash] = type == AnimatorControllerParameterType.Float ? 0f
                    : type == AnimatorControllerParameterType.Int ? (object)0 : false;
        }

        // stand-in: the state machine behaviours of the controller's states.
        public void AddBehaviour(StateMachineBehaviour behaviour) => m_Behaviours.Add(behaviour);

        // stand-in: the last state handed to Play (hash), 0 if none.
        public int lastPlayedState { get; private set; }

        // FNV-1a over the UTF-16 code units: stable across runs.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? "")
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }

        private T Get<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T t ? t : default;

        /// <summary>
        /// Setting a name that was never added stores it anyway; Unity logs a warning for a
        /// parameter the controller lacks.
        /// </summary>
        public void SetBool(string name, bool value) => m_Values[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Values[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public void SetFloat(int id, float value) => m_Values[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetInteger(int id, int value) => m_Values[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        /// <summary>
        /// The trigger stays true because no transition consumes it; Unity clears a trigger once a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(int id) => m_Values[id] = true;

        // stand-in: whether a trigger is set (nothing consumes triggers here).
        public bool GetTrigger(string name) => Get<bool>(StringToHash(name));

        /// <summary>
        /// Play only records the hash; Unity moves the layer into that state.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            lastPlayedState = stateNameHash;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // Bones are found by matching child names to the enum name; Unity looks them up
            // through the humanoid Avatar's bone mapping.
            string boneName = humanBoneId.ToString();
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name == boneName) return t;
            return null;
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_IKPositions[goal] = goalPosition;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_IKWeights[goal] = value;

        // stand-in: what the IK pass was given, for tests to observe.
        public Vector3 GetIKPosition(AvatarIKGoal goal) => m_IKPositions.TryGetValue(goal, out var p) ? p : Vector3.zero;

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var result = new List<T>();
            foreach (var b in m_Behaviours)
                if (b is T t) result.Add(t);
            return result.ToArray();
        }
    }
}
