/*
 * Declares eight fade directions: four move from one edge to the opposite edge, and four move
 * diagonally between opposite corners.
 */
namespace iMobility.WPFExtensions
{
    public enum FadeDirection
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft,
        TopLeftToBottomRight,
        BottomRightToTopLeft,
        TopRightToBottomLeft,
        BottomLeftToTopRight
    }
}
