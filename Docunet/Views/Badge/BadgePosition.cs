/*
 * Lists nine places a badge can sit: four corners, four edge centres and the centre.
 */
namespace Docunet.Views.Badge
{
    public enum BadgePosition
    {
        PositionTopRight,
        PositionTopLeft,
        PositionBottomRight,
        PositionBottomLeft,
        PositionCenter,
        PositionTopCenter,
        PositionBottomCenter,
        PositionLeftCenter,
        PositionRightCenter
    }
}
