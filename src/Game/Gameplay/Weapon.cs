/*
 * Abstract base for agent weapons. It caches the agent's AudioSource at initialization, exposes
 * Attack as the public entry to a subclass's OnAttack hook, and plays clips through that cached
 * source.
 */
using UnityEngine;

namespace Game.Gameplay
{
    public abstract class Weapon : AgentComponent
    {
        protected AudioSource Audio { get; private set; }

        protected virtual void OnAttack()
        {
            // NOP
        }

        public void Attack()
        {
            OnAttack();
        }

        protected override void OnInitialize(Agent agent)
        {
            base.OnInitialize(agent);

            // Audio stays unset until this runs, so subclasses should not touch it earlier.
            Audio = GetComponent<AudioSource>();
        }

        protected void PlaySound(AudioClip clip, bool isLoop = false)
        {
            Audio.PlayClip(clip, isLoop);
        }
    }
}
