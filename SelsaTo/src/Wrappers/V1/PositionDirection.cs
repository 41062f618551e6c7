/*
 * Pairs a point with the unit direction from it toward a following point, set by
 * CalculateDirection and left at default until then.
 */
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo.Wrappers.V1
{
  public struct PositionDirection
  {
    public Point Position;
    public Direction Direction;

    public PositionDirection(Point position)
    {
      Position = position;
      Direction = default(Direction);
    }

    public void CalculateDirection(Point nextPosition)
    {
      Direction = (nextPosition - Position).Direction;
    }
  }
}
