/*
 * Base for per-geometry mesh settings that are stored as a double, where NaN means "use the
 * document's value". Reading produces display text, and writing parses text, through five hooks
 * the subclasses supply: unit, document default, current value, valid interval and setter. While
 * the simulation uses graphics tessellation, reads return a fixed text and writes are refused.
 * Otherwise an empty or "default" entry stores GeometryWrapper.USE_DOC_DEFAULT, and any other
 * entry must parse within the interval.
 */
using System;

using static SelsaTo.PropertyUtils;

using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

namespace SelsaTo
{
    public abstract class GeometryWrapperProperty : DynamicsSimpleProperty<GeometryWrapper>
	{
        #region Constructors

        public GeometryWrapperProperty(Func<string> category, Func<string> name) : base(category, name)
		{
        }

		#endregion

		#region Private Abstract Functions

		/// <summary>
		/// A subclass may return null here. FormatValue and UnitHelper.TryParse then receive no
		/// unit.
		/// </summary>
		protected abstract INumericPresentation GetDoubleUnit(GeometryWrapper wrapper, Units units);
		protected abstract double GetDoubleDefaultValue(DynamicsObjects dos);
		protected abstract double GetDoubleValue(GeometryWrapper wrapper);
		protected abstract Interval GetInterval();
		protected abstract bool SetDoubleValue(GeometryWrapper wrapper, double value);

		#endregion

		#region Private Functions

		protected sealed override string GetDynamicsValue(GeometryWrapper wrapper, DynamicsObjects dos)
		{
			if (dos.SimWrapper.TessellationSettings.UseGraphicsTessellation)
			{
				return Properties.Resources.GraphicsTesselationText;
			}
			else
			{
				// Both the geometry's value and the document value are passed, so a NaN value
				// displays the document value instead.
				return FormatValue(GetDoubleValue(wrapper), GetDoubleDefaultValue(dos), GetDoubleUnit(wrapper, dos.Document.Units));
			}
		}

		protected sealed override bool SetDynamicsValue(GeometryWrapper wrapper, string value, DynamicsObjects dos)
		{
			if (dos.SimWrapper.TessellationSettings.UseGraphicsTessellation)
			{
				// Returning false rejects the edit without touching the wrapper.
				return false;
			}

			if (IsDefaultValue(value))
			{
				SetDoubleValue(wrapper, GeometryWrapper.USE_DOC_DEFAULT);
				return true;
			}

			double newValue = 0;
			// On a parse failure or a value outside the interval, false is returned and the
			// wrapper is left unchanged.
			if (!UnitHelper.TryParse(value, GetDoubleUnit(wrapper, dos.Document.Units), out newValue, GetInterval()))
			{
				return false;
			}
			
			SetDoubleValue(wrapper, newValue);
			return true;
		}

		#endregion

		#region Public Functions

		public bool IsDefaultValue(string value)
		{
			// Matches an empty string, or "default" in any letter case with surrounding spaces
			// trimmed. A string of spaces only is not a default, because the empty check runs on
			// the untrimmed value.
			return (value == "" || value.ToLower().Trim() == "default");
		}

		public bool IsDefaultValue(double value)
		{
			// NaN marks an unset value. It is tested with IsNaN because NaN never compares equal
			// to itself.
			return Double.IsNaN(value);
		}

		public String FormatValue(double value, double default_)
		{
			if (IsDefaultValue(value))
			{
				// Example: value NaN with default 0.5 gives "document default (0.5)"; value 0.2
				// gives "0.2".
				return "document default (" + default_.ToString() + ")";
			}
			else
			{
				return value.ToString();
			}
		}

		public String FormatValue(double value, double default_, INumericPresentation unit)
		{
			// Without a unit, formatting falls back to the plain ToString overload above.
			if (unit == null)
			{
				return FormatValue(value, default_);
			}

			if (IsDefaultValue(value))
			{
				return "document default (" + unit.Format(default_) + ")";
			}
			return unit.Format(value);
		}
		#endregion
	}
}
