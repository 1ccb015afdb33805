/*
 * Coroutine that moves a NavMeshAgent across an off-mesh link by hand, turning it toward the link
 * end and stepping it at the agent speed each frame. It stops on arrival, on a timeout of distance
 * over speed, or when the agent leaves the link. Only the first two endings snap it to the end and
 * complete the link.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

namespace Game.Gameplay.AI
{
    public static class AIUtils
    {
        public static IEnumerator TraverseOffMeshLink(Agent agent, OffMeshLinkData data)
        {
            if (agent == null)
                yield break;

            if (agent.NavMeshAgent == null)
                yield break;

            NavMeshAgent navAgent = agent.NavMeshAgent;
            Vector3 direction = data.endPos - navAgent.transform.position;
            float distance = direction.magnitude;

            // A non-positive speed falls back to 2, so the timeout stays finite: a 4-unit gap at
            // speed 2 allows 2 seconds.
            float navAgentSpeed = navAgent.speed <= 0f ? 2f : navAgent.speed;
            float timeout = navAgentSpeed <= 0f ? 0f : distance / navAgentSpeed;

            // Rotation is driven by hand here and is restored on every exit after this point.
            navAgent.updateRotation = false;

            Vector3 dirNormalized = direction.normalized;

            if (dirNormalized.magnitude > 0f)
            {
                Quaternion targetRotation = Quaternion.LookRotation(direction.normalized);
                // A 360-degree step limit lets RotateTowards turn fully in one call.
                navAgent.transform.rotation = Quaternion.RotateTowards(navAgent.transform.rotation, targetRotation, 360f);
            }

            // The loop runs while the agent is farther than 0.1 and time remains. It exits early if
            // the agent leaves the link, and rotation updates are turned back on when it does.
            while (distance > 0.1f && timeout > 0f)
            {
                if (!navAgent.isOnOffMeshLink)
                {
                    navAgent.updateRotation = true;
                    yield break;
                }

                direction = data.endPos - navAgent.transform.position;
                navAgent.transform.position += direction.normalized * navAgentSpeed * Time.deltaTime;

                if (direction.normalized.magnitude > 0f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(direction.normalized);
                    navAgent.transform.rotation = Quaternion.RotateTowards(navAgent.transform.rotation, targetRotation, 360f);
                }

                distance = Vector3.Distance(navAgent.transform.position, data.endPos);
                timeout -= Time.deltaTime;

                yield return null;
            }

            // Snapping removes the leftover distance under 0.1 units, or any shortfall left when
            // the timeout ran out.
            navAgent.transform.position = data.endPos;

            navAgent.updateRotation = true;

            if(navAgent.enabled)
                navAgent.CompleteOffMeshLink();
        }
    }
}
