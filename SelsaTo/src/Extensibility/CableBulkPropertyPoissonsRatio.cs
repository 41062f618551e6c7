/*
 * Lets a cable's Poisson's ratio along one direction be edited as a bulk property. It does this by
 * filling in the range, getter and setter hooks of CableBulkProperty, using the direction the
 * instance was built with.
 */
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
  public class CableBulkPropertyPoissonsRatio : CableBulkProperty
  {
    public CableBulkPropertyPoissonsRatio(CableDirection cableDirection) :
      base(cableDirection, () => Properties.Resources.CableBulkPropertiesPoissonsRatioText)
    {
    }

    protected override Interval GetInterval()
    {
      return Interval.PoissonsRatioInterval;
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      return wrapper.GetPoissonsRatio(m_cableDirection);
    }

    /// <summary>
    /// Returns true every time, because SetPoissonsRatio gives back nothing to check.
    /// </summary>
    protected override bool SetDoubleValue(CableWrapper wrapper, double value)
    {
      wrapper.SetPoissonsRatio(value, m_cableDirection);
      return true;
    }
  }
}
