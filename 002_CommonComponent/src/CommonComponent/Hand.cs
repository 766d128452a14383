/*
 * Names one of the two hands, left or right.
 */
namespace CommonComponent
{
    public enum Hand
    {
        LEFT,
        RIGHT
    }
}
