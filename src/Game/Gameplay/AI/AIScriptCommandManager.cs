/*
 * Runs the NPC's scripted commands in order. Spawning only arms a pending start, and the next
 * update creates the first command from its data type. Each later update ticks the current command
 * by the frame time and moves to the next one once it reports finished. Despawning clears both the
 * pending flag and the current command, and IsRunning stays true until the list is exhausted.
 */
using System;
using UnityEngine;

namespace Game.Gameplay.AI
{
    /// <summary>
    /// Runs the NPC's script when it spawns: the commands one after another, each until it is
    /// finished.
    /// </summary>
    public class AIScriptCommandManager : AgentComponent
    {
        [SerializeField] private AIScriptCommandData[] m_Commands;

        private int m_NextCommandIndex;
        private AIScriptCommand m_Command;
        private bool m_IsStartPending;

        public bool IsRunning => m_IsStartPending || m_Command != null;

        protected override void OnSpawn(Agent agent)
        {
            base.OnSpawn(agent);

            // The first command starts on the next frame, once the NPC stands at its point.
            m_NextCommandIndex = 0;
            m_Command = null;
            // Stays false for a null or empty list, so IsRunning is false from the start.
            m_IsStartPending = m_Commands.SafeLength() > 0;
        }

        protected override void OnDespawn(Agent agent)
        {
            base.OnDespawn(agent);

            m_IsStartPending = false;
            m_Command = null;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (m_IsStartPending)
            {
                m_IsStartPending = false;
                StartNextCommand();
                // Returns so the new command gets its first update on the following frame rather
                // than with zero elapsed time.
                return;
            }

            if (m_Command == null) return;

            m_Command.Update(Time.deltaTime);

            if (!m_Command.IsFinished) return;

            StartNextCommand();
        }

        #region Private Methods

        private void StartNextCommand()
        {
            m_Command = null;

            // Past the end, m_Command stays null, which stops updates and makes IsRunning false.
            if (m_NextCommandIndex >= m_Commands.SafeLength()) return;

            // The post-increment advances the index, so each entry runs once per spawn.
            var data = m_Commands[m_NextCommandIndex++];

            m_Command = CreateCommand(data.Type);
            m_Command.Initialize(Owner);
            m_Command.Activate(data);
        }

        private static AIScriptCommand CreateCommand(ECommandType type)
        {
            switch (type)
            {
                case ECommandType.ActivateObject: return new AIScriptCommandActivateObject();
                case ECommandType.AddForce: return new AIScriptCommandAddForce();
                // Any type without a command class throws here.
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        #endregion
    }
}
