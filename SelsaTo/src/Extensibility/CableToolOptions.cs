/*
 * Defines the numeric option boxes for the cable tool, each with a default from CableWrapper and
 * its own Interval. Radius and maximum segment length are single boxes that present values as
 * lengths. Break point, Poisson's ratio, yield point and Young's modulus derive from
 * BulkPropertyTextBox, which keeps one box per CableDirection. Their command name is built by
 * putting the direction into a format string. Only Young's modulus returns a unit presentation
 * among the bulk properties; the other three return null.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using static SelsaTo.OptionUtils;
using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility
{
	public class RadiusTextBox : DynamicsTextBox<RadiusTextBox>
	{
		private const string commandName = "SelsaTo.CableTool.Options.Radius";

		public RadiusTextBox() : 
			base(commandName, CableWrapper.DEFAULT_RADIUS)
		{ }

		/// <summary>
		/// The units argument is ignored; the length presentation is always returned.
		/// </summary>
		public override INumericPresentation NumericPresentation(Units units)
		{
			return UnitHelper.Length;
		}

		protected override Interval GetInterval()
		{
			return Interval.RadiusInterval;
		}
	}

	public class MaxSegmentLengthTextBox : DynamicsTextBox<MaxSegmentLengthTextBox>
	{
		private const string commandName = "SelsaTo.CableTool.Options.MaxSegmentLength";

		public MaxSegmentLengthTextBox() : 
			base(commandName, CableWrapper.DEFAULT_MAX_SEGMENT_LENGTH)
		{ }

		public override INumericPresentation NumericPresentation(Units units)
		{
			return UnitHelper.Length;
		}

		protected override Interval GetInterval()
		{
			return Interval.MaxSegmentLengthInterval;
		}
	}

	// Since we have multiple objects of this type (one per CableDirection) we need to keep track of CableDirections state.
	// This is implemented with a singleton factory function and one private static property per type because we want to use the TranslationCommandCapsule singleton functionality.

	public abstract class BulkPropertyTextBox<T> : DynamicsTextBox<T> where T : BulkPropertyTextBox<T>, new()
	{
		/// <summary>
		/// Static fields in a generic class are separate for each closed type, so each subclass has
		/// its own six slots. The slots are indexed by the CableDirection value cast to int, so a
		/// value outside 0 to 5 throws IndexOutOfRangeException.
		/// </summary>
		private static T[] s_instances = new T[6];

		/// <summary>
		/// Creates each box lazily on first request and returns that same box afterwards.
		/// Activator.CreateInstance with one argument selects the subclass constructor that takes a
		/// CableDirection.
		/// </summary>
		public static T GetInstance(CableDirection cableDirection)
		{
			if (s_instances[(int)cableDirection] == null)
			{
				s_instances[(int)cableDirection] = (T)Activator.CreateInstance(typeof(T), cableDirection);
			}
			return s_instances[(int)cableDirection];
		}

		/// <summary>
		/// String.Format writes the enum name into {0}. For example, BreakPointTextBox with
		/// AllDirections gets the command name
		/// "SelsaTo.CableTool.Options.AllDirections.BreakPoint".
		/// </summary>
		public BulkPropertyTextBox(CableDirection cableDirection, string commandName , double initValue) : 
			base(String.Format(commandName, cableDirection), initValue)
		{ }
	}

	public class BreakPointTextBox : BulkPropertyTextBox<BreakPointTextBox>
	{
		private const string commandName = "SelsaTo.CableTool.Options.{0}.BreakPoint";

		/// <summary>
		/// This parameterless constructor satisfies the new() constraint and defaults to
		/// AllDirections. A box made this way is not stored in the GetInstance slots.
		/// </summary>
		public BreakPointTextBox() :
			this(CableDirection.AllDirections)
		{ }

		public BreakPointTextBox(CableDirection cableDirection) :
			base(cableDirection, commandName, CableWrapper.DEFAULT_BREAK_POINT)
		{ }

		public override INumericPresentation NumericPresentation(Units units)
		{
			return null;
		}

		protected override Interval GetInterval()
		{
			return Interval.BreakPointInterval;
		}
	}

	public class PoissonsRatioTextBox : BulkPropertyTextBox<PoissonsRatioTextBox>
	{
		private const string commandName = "SelsaTo.CableTool.Options.{0}.PoissonsRatio";

		public PoissonsRatioTextBox() :
			this(CableDirection.AllDirections)
		{ }

		public PoissonsRatioTextBox(CableDirection cableDirection) :
			base(cableDirection, commandName, CableWrapper.DEFAULT_POISSONS_RATIO)
		{ }

		public override INumericPresentation NumericPresentation(Units units)
		{
			return null;
		}

		protected override Interval GetInterval()
		{
			return Interval.PoissonsRatioInterval;
		}
	}

	public class YieldPointTextBox : BulkPropertyTextBox<YieldPointTextBox>
	{
		private const string commandName = "SelsaTo.CableTool.Options.{0}.YieldPoint";

		public YieldPointTextBox() :
			this(CableDirection.AllDirections)
		{ }

		public YieldPointTextBox(CableDirection cableDirection) :
			base(cableDirection, commandName, CableWrapper.DEFAULT_YIELD_POINT)
		{ }

		public override INumericPresentation NumericPresentation(Units units)
		{
			return null;
		}

		protected override Interval GetInterval()
		{
			return Interval.YieldPointInterval;
		}
	}

	public class YoungsModulusTextBox : BulkPropertyTextBox<YoungsModulusTextBox>
	{
		private const string commandName = "SelsaTo.CableTool.Options.{0}.YoungsModulus";

		public YoungsModulusTextBox() :
			this(CableDirection.AllDirections)
		{ }

		public YoungsModulusTextBox(CableDirection cableDirection) :
			base(cableDirection, commandName, CableWrapper.DEFAULT_YOUNGS_MODULUS)
		{ }

		/// <summary>
		/// This is the only bulk property with a unit presentation: a pressure unit built from the
		/// units passed in.
		/// </summary>
		public override INumericPresentation NumericPresentation(Units units)
		{
			return new PressureMeasurementUnit(units);
		}

		protected override Interval GetInterval()
		{
			return Interval.YoungsModulusInterval;
		}
	}
}
