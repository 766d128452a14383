/*
 * Gives the interacting object a trigger sphere of radius 0.045 at local offset (0.015, -0.02,
 * -0.015), reusing any existing SphereCollider. It also puts the object on the Ignore Raycast
 * layer.
 */
using UnityEngine;

namespace CommonComponent
{

	public class HorusTouchInteractor : IInteractor
	{
		private SphereCollider sphereCollider;

		protected override void CreateCollider()
		{
			sphereCollider = gameObject.GetComponent<SphereCollider>();
			if (sphereCollider == null)
			{
				sphereCollider = gameObject.AddComponent<SphereCollider>();
			}
			sphereCollider.center = new Vector3(0.015f, -0.02f, -0.015f);
			sphereCollider.radius = 0.045f;
			sphereCollider.isTrigger = true;

			gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		}

		protected override void DestroyCollider()
		{
			// Removes only the collider, and the object keeps the Ignore Raycast layer.
			Destroy(sphereCollider);
		}
	}
}
