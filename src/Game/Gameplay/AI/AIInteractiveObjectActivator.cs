/*
 * Lets an enemy use an AI-usable interactive object by walking into this trigger. When an Enemy
 * found on the entering collider or its parents interacts successfully, the enemy is stopped and
 * then resumed half a second later. Missing, non-AI or finished objects are ignored.
 */
using System.Collections;
using UnityEngine;

namespace Game.Gameplay.AI
{
    [RequireComponent(typeof(Collider))]
    public class AIInteractiveObjectActivator : BaseBehaviour
    {
        [SerializeField] private InteractiveObject m_InteractiveObject;

        private void OnTriggerEnter(Collider other)
        {
            if (m_InteractiveObject == null)
                return;

            if (m_InteractiveObject.IsUsableByAI == false)
                return;

            if (m_InteractiveObject.IsFinished == true)
                return;

            var agent = other.gameObject.GetComponentInParent<Enemy>();

            if (agent == null)
                return;

            bool success = m_InteractiveObject.Interact(agent);

            if (success == false)
                return;

            // Only a successful Interact pauses the enemy.
            StartCoroutine(WaitForAnimation_Coroutine(agent));
        }

        private IEnumerator WaitForAnimation_Coroutine(Enemy enemy)
        {
            enemy.Stop();
            yield return new WaitForSeconds(0.5f);
            enemy.Resume();
        }
    }
}
