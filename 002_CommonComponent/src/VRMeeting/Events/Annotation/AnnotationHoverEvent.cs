using CommonComponent;

namespace VRMeeting.Events.Annotation
{
    /// <summary>
    /// A hand's pointer entered or left an annotation.
    /// </summary>
    public class AnnotationHoverEvent
    {
        public Hand hand;
        public bool enter;
        public bool isPublished;

        public AnnotationHoverEvent(Hand hand, bool enter, bool isPublished)
        {
            this.hand = hand;
            this.enter = enter;
            this.isPublished = isPublished;
        }
    }
}
