/*
 * Declares animation states; None is 0, so an unassigned value reads None.
 */
namespace iMobility.WPFExtensions
{
    public enum EnumAnimationState
    {
        None,
        Opening,
        Opened,
        Closing,
        Closed
    }

}
