/*
 * Exposes a cable's Young's modulus along one direction as a bulk property. Unlike the Poisson's
 * ratio and yield point variants, it also overrides the unit hook, so values are shown and parsed
 * as pressures.
 */
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility
{
  public class CableBulkPropertyYoungsModulus : CableBulkProperty
  {
    public CableBulkPropertyYoungsModulus(CableDirection cableDirection) :
      base(cableDirection, () => Properties.Resources.CableBulkPropertiesYoungsModulusText)
    {
    }

    protected override Interval GetInterval()
    {
      return Interval.YoungsModulusInterval;
    }

    /// <summary>
    /// Builds the pressure unit from the document's Units each call, so a change of document units
    /// applies the next time the value is formatted.
    /// </summary>
    protected override INumericPresentation GetDoubleUnit(CableWrapper wrapper, SpaceClaim.Api.V251.Units units)
    {
      return new PressureMeasurementUnit(units);
    }

    protected override double GetDoubleValue(CableWrapper wrapper)
    {
      return wrapper.GetYoungsModulus(m_cableDirection);
    }

    protected override bool SetDoubleValue(CableWrapper wrapper, double value)
    {
      wrapper.SetYoungsModulus(value, m_cableDirection);
      return true;
    }
  }
}
