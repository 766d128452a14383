/*
 * Gives the interacting object a trigger sphere of radius 0.03, centred 0.03 ahead on local z, and
 * moves the object to the Ignore Raycast layer. It reuses an existing SphereCollider rather than
 * adding a second one.
 */
using UnityEngine;

namespace CommonComponent
{

	public class DefaultTouchInteractor : IInteractor
	{
		private SphereCollider sphereCollider;

		protected override void CreateCollider()
		{
			sphereCollider = gameObject.GetComponent<SphereCollider>();
			if (sphereCollider == null)
			{
				sphereCollider = gameObject.AddComponent<SphereCollider>();
			}
			sphereCollider.center = new Vector3(0, 0, 0.03f);
			sphereCollider.radius = 0.03f;
			sphereCollider.isTrigger = true;
			gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		}

		protected override void DestroyCollider()
		{
			// Only the collider component is removed, and the layer change made in CreateCollider
			// stays in place.
			Destroy(sphereCollider);
		}
	}
}
