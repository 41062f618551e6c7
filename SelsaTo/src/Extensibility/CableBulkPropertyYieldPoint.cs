/*
 * Exposes a cable's yield point along one direction as a bulk property. It supplies the
 * CableBulkProperty hooks for the range, the read and the write, each keyed by the stored cable
 * direction.
 */
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
  public class CableBulkPropertyYieldPoint : CableBulkProperty
  {
    public CableBulkPropertyYieldPoint(CableDirection cableDirection) :
      base(cableDirection, () => Properties.Resources.CableBulkPropertiesYieldPointText)
    {
    }

    protected override Interval GetInterval()
    {
      return Interval.YieldPointInterval;
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      return wrapper.GetYieldPoint(m_cableDirection);
    }

    /// <summary>
    /// Reports success unconditionally; the wrapper setter returns no status.
    /// </summary>
    protected override bool SetDoubleValue(CableWrapper wrapper, double value)
    {
      wrapper.SetYieldPoint(value, m_cableDirection);
      return true;
    }
  }
}
