using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Base of the gameplay scripts: transform shortcuts and an overridable per-frame hook.
    /// </summary>
    public class BaseBehaviour : MonoBehaviour
    {
        public Vector3 Position => transform.position;

        public Vector3 Forward => transform.forward;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        protected virtual void OnUpdate() { }

        private void Update()
        {
            OnUpdate();
        }
    }
}
