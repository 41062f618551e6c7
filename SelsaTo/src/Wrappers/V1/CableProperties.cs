/*
 * Supplies the default per-direction bulk values for a new cable and turns the cable enums into
 * display text and into the physics library's direction values. BulkProperties holds four arrays
 * of six entries, one per CableDirection index 0 to 5, each filled with the matching CableWrapper
 * default. The CableWrapper creation constructor copies each array, so later edits to a
 * BulkProperties do not reach an existing cable. The three extension methods are independent
 * switches that fall back to an empty string or NONE for values they do not list.
 */
using System.Linq;

using SpaceClaim.Api.V251;

using agxModel;

using SelsaTo.Wrappers;

namespace SelsaTo.Wrappers.V1
{
  /// <summary>
  /// Six values per property, one for each cable direction in the default order.
  /// </summary>
  public class BulkProperties
  {
    /// <summary>
    /// Each field initializer builds its own array, so two BulkProperties instances never share
    /// storage.
    /// </summary>
    public double[] BreakPoint = Enumerable.ToArray(Enumerable.Repeat(CableWrapper.DEFAULT_BREAK_POINT, 6));
    public double[] PoissonsRatio = Enumerable.ToArray(Enumerable.Repeat(CableWrapper.DEFAULT_POISSONS_RATIO, 6));
    public double[] YieldPoint = Enumerable.ToArray(Enumerable.Repeat(CableWrapper.DEFAULT_YIELD_POINT, 6));
    public double[] YoungsModulus = Enumerable.ToArray(Enumerable.Repeat(CableWrapper.DEFAULT_YOUNGS_MODULUS, 6));
  }

  public static class CableExtensions
  {
    /// <summary>
    /// Values not listed map to an empty string.
    /// </summary>
    public static string ToTranslatedString(this AttachmentType type)
    {
      switch (type)
      {
        case AttachmentType.BallJoint:
          return (SelsaTo.Properties.Resources.BallJointType);
        case AttachmentType.Lock:
          return (SelsaTo.Properties.Resources.LockType);
        case AttachmentType.Hinge:
          return (SelsaTo.Properties.Resources.HingeType);
        case AttachmentType.Prismatic:
          return (SelsaTo.Properties.Resources.PrismaticType);
        // AttachmentType.None lands here, so an unattached segment has an empty label.
        default:
          return ("");
      }
    }

    /// <summary>
    /// Both shear directions share one translated label, with " X" or " Y" appended.
    /// </summary>
    public static string ToTranslatedString(this CableDirection type)
    {
      switch (type)
      {
        case CableDirection.Lateral:
          return (SelsaTo.Properties.Resources.CableDirectionLateralText);
        case CableDirection.Vertical:
          return (SelsaTo.Properties.Resources.CableDirectionVerticalText);
        case CableDirection.Torsional:
          return (SelsaTo.Properties.Resources.CableDirectionTorsionalText);
        case CableDirection.Tensile:
          return (SelsaTo.Properties.Resources.CableDirectionTensileText);
        case CableDirection.ShearX:
          return (SelsaTo.Properties.Resources.CableDirectionShearText +" X");
        case CableDirection.ShearY:
          return (SelsaTo.Properties.Resources.CableDirectionShearText + " Y");
        default:
          return ("");
      }
    }

    /// <summary>
    /// Lateral maps to BENDING and Vertical to BENDING_V; values not listed give NONE.
    /// </summary>
    public static agxModel.Deformable1DBulkProperties.Direction ToAgXEnum(this CableDirection direction)
    {
      switch (direction)
      {
        case CableDirection.Lateral:
          return agxModel.Deformable1DBulkProperties.Direction.BENDING;
        case CableDirection.Vertical:
          return agxModel.Deformable1DBulkProperties.Direction.BENDING_V;
        case CableDirection.Torsional:
          return agxModel.Deformable1DBulkProperties.Direction.TWIST;
        case CableDirection.Tensile:
          return agxModel.Deformable1DBulkProperties.Direction.STRETCH;
        case CableDirection.ShearX:
          return agxModel.Deformable1DBulkProperties.Direction.SHEAR_X;
        case CableDirection.ShearY:
          return agxModel.Deformable1DBulkProperties.Direction.SHEAR_Y;
      }

      // AllDirections reaches this line, since no case above handles it.
      return agxModel.Deformable1DBulkProperties.Direction.NONE;
    }
  }
}
