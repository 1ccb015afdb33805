/*
 * Drives an interactive object when activated. An openable object is forced open or closed
 * depending on the action type and its current state. Any other object gets a remote interaction
 * with a null argument. For openables, readiness also requires the current state to suit the
 * action, so an Open-type object waits until its target is closed.
 */
using UnityEngine;

namespace Game.Gameplay
{
	public class InteractionScaryObject : ScaryObject
	{
		public override bool IsRunning
		{
			get { return false; }
		}

		public enum EOpenActionType
		{
			Any,
			Open,
			Close,
		}

		[SerializeField]
		InteractiveObject m_Interaction;

		[SerializeField]
		EOpenActionType m_OpenType;

		protected override void OnInitialize()
		{
			base.OnInitialize();
		}

		protected override void OnActivate( Collider playerCollider )
		{
			base.OnActivate( playerCollider );

			if (TryActivateOpenable())
				return;

			m_Interaction.RemoteInteraction( null );
		}

		protected override bool GetIsActivationReady()
		{
			if (!base.GetIsActivationReady())
				return false;

			OpenableInteractiveObject openable = m_Interaction as OpenableInteractiveObject;
			if (openable == null)
				return true;

			if (m_OpenType == EOpenActionType.Close)
				return openable.IsOpen;

			if (m_OpenType == EOpenActionType.Open)
				return openable.IsOpen == false;

			return true;
		}

		bool TryActivateOpenable()
		{
			OpenableInteractiveObject openable = m_Interaction as OpenableInteractiveObject;
			if (openable == null)
				return false;

			// With Any, a closed openable is opened and an open one is closed, so each activation
			// toggles it.
			if (openable.IsOpen == false)
			{
				if (m_OpenType != EOpenActionType.Close)
					openable.ForceOpen();
			}
			else
			{
				if (m_OpenType != EOpenActionType.Open)
					openable.ForceClose();
			}

			return true;
		}
	}
}
