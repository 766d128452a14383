/*
 * Sorts integer message ids into fixed numeric ranges. Each check is a static predicate that
 * shares no state with the others, so one id can be tested against several ranges in any order.
 */
namespace CommonComponent
{
    public class NetworkMessageIdUtil
    {
        public static bool UnreliableMessageFilter(int messageId)
        {
            // Any id below 200 passes, including zero and negative ids, except the two excluded
            // values. So 172 returns true, while 173 and 200 return false.
            if (messageId < 200
                && messageId != 173
                && messageId != 174)
            {
                return true;
            }
            return false;
        }

        public static bool IsCommonMultiplayerMessage(int messageId)
        {
            if (messageId >= 201 &&
                messageId <= 300)
            {
                return true;
            }

            return false;
        }

        public static bool IsCommonUnreliableMultiplayerMessage(int messageId)
        {
            if (messageId >= 41 &&
                messageId <= 60)
            {
                return true;
            }

            return false;
        }

        public static bool IsAppMessage(int messageId)
        {
            if (messageId >= 1001 &&
                messageId <= 2000)
            {
                return true;
            }

            return false;
        }
    }
}
