/*
 * Pushes configured physics objects when activated. For each entry it fires an attached hanging
 * noise item, then turns a kinematic rigidbody dynamic with gravity. It then applies an impulse of
 * the entry's Force along the unit direction from the object toward its force point. Editor gizmos
 * mark each force point and draw an arrow toward it.
 */
using System;
using UnityEngine;

namespace Game.Gameplay
{
	public class PhysicalScaryObject : ScaryObject
	{
		public override bool IsRunning
		{
			get { return false; }
		}

		[Serializable]
		public class ObjectData
		{
			public GameObject	GameObject;
			public Transform	ForcePoint;
			public float		Force;
		}

		[SerializeField]
		ObjectData[] Data;

		protected override void OnActivate( Collider playerCollider )
		{
			base.OnActivate( playerCollider );

			foreach (var data in Data)
				AddForce( data, playerCollider );
		}

		void AddForce( ObjectData data, Collider playerCollider )
		{
			if (data.GameObject == null)
				return;

			var hangingItem = data.GameObject.GetComponent<HangingNoiseMakingItem>();
			if (hangingItem != null)
				hangingItem.ForceActivation( playerCollider );

			Rigidbody rigidbody = data.GameObject.GetComponent<Rigidbody>();
			if (rigidbody == null)
				return;

			// A kinematic body ignores forces, so it is made dynamic first. This happens even
			// without a force point, which lets the object simply fall.
			if (rigidbody.isKinematic)
			{
				rigidbody.isKinematic = false;
				rigidbody.useGravity = true;
			}

			if (data.ForcePoint == null)
				return;

			var dir = (data.ForcePoint.position - data.GameObject.transform.position).normalized;
			var force = dir * data.Force;
			rigidbody.AddForce( force, ForceMode.Impulse );
		}

		void OnDrawGizmos()
		{
			for (int i = 0; i < Data.SafeLength(); i++)
			{
				var data = Data[i];

				if (data.ForcePoint == null)
					continue;

				GizmoUtils.DrawWireSphere( data.ForcePoint.position, 0.1f, Color.red );

				if (data.GameObject == null)
					continue;

				GizmoUtils.DrawArrowForGizmo(
					data.GameObject.transform.position,
					data.ForcePoint.position - data.GameObject.transform.position,
					0.25f, 20 );
			}
		}
	}
}
