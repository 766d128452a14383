/*
 * Immutable event payload holding an enabled flag and a Hand, both set once by the constructor.
 */
using UnityEngine;

namespace CommonComponent
{
	public class WaveXRTouchPadSwipeAsTouchpadPressEnabledEvent
	{
		public readonly bool enabled;
		public readonly Hand hand;

		public WaveXRTouchPadSwipeAsTouchpadPressEnabledEvent(bool enabled, Hand hand)
		{
			this.enabled = enabled;
			this.hand = hand;
		}
	}
}
