
/*
 * Represents a range of doubles whose two ends can each be open or closed, tests whether a value
 * lies inside it, and prints it in bracket notation. The public static presets give fixed ranges
 * for physical quantities. The bounds are stored once by the constructor and only read afterwards
 * through properties.
 */
namespace SelsaTo.Utils.Physics
{
    public class Interval
    {
        /// <summary>
        /// Each preset reads (min, max, minInclusive, maxInclusive). With infinite bounds the flags
        /// decide only whether the infinities pass: ForceIntervalMin accepts negative infinity but
        /// not positive infinity, and EnergyInterval rejects both while accepting every finite
        /// value.
        /// </summary>
        public static Interval ForceIntervalMin    =  new Interval(double.NegativeInfinity, double.PositiveInfinity, true, false);
        public static Interval ForceIntervalMax    =  new Interval(double.NegativeInfinity, double.PositiveInfinity, false, true);
        public static Interval EnergyInterval      =  new Interval(double.NegativeInfinity, double.PositiveInfinity, false, false);
        public static Interval TorqueIntervalMin   =  new Interval(double.NegativeInfinity, double.PositiveInfinity, true, false);
        public static Interval TorqueIntervalMax   =  new Interval(double.NegativeInfinity, double.PositiveInfinity, false, true);
        public static Interval VelocityInterval    =  new Interval(double.NegativeInfinity, double.PositiveInfinity, false, false);
        /// <summary>
        /// Finite bounds, so 1e30 is accepted and 1e31 or either infinity is rejected.
        /// </summary>
        public static Interval ConveyorBeltVelocityInterval = new Interval(-1e30d, 1e30d, true, true);
        public static Interval TimeInterval        =  new Interval(0, double.PositiveInfinity, true, false);
        public static Interval DampingInterval     =  new Interval(0, double.PositiveInfinity, false, false);
        public static Interval MassInterval        =  new Interval(0, double.PositiveInfinity, false, false);
        public static Interval ElasticityInterval  =  new Interval(0, double.PositiveInfinity, false, true);
        public static Interval PositionInterval    =  new Interval(double.NegativeInfinity, double.PositiveInfinity, false, false);
        public static Interval RangeInterval       =  new Interval(double.NegativeInfinity, double.PositiveInfinity, true, true);
        public static Interval LengthInterval      =  new Interval(0, double.PositiveInfinity, true, false);
        /// <summary>
        /// Accepts zero and every finite negative value, but not negative infinity.
        /// </summary>
        public static Interval InverseLengthInterval      =  new Interval(double.NegativeInfinity, 0, false, true);
        public static Interval ExistingLengthInterval      =  new Interval(0, double.PositiveInfinity, true, false);
        public static Interval DeviationInterval   =  new Interval(0, double.PositiveInfinity, false, false);
        /// <summary>
        /// Closed at 1, so 1 is accepted and 0.999 is rejected.
        /// </summary>
        public static Interval AspectRatioInterval =  new Interval(1, double.PositiveInfinity, true, true);
        /// <summary>
        /// Half-open (0, 10]: 0 is rejected and 10 is accepted.
        /// </summary>
        public static Interval SpeedFactorInterval =  new Interval(0, 10, false, true);
        public static Interval OverlapInterval     =  new Interval(double.NegativeInfinity, double.PositiveInfinity, false, false);
        public static Interval HalfCircleInterval  =  new Interval(0, System.Math.PI, true, true);
        public static Interval GravityInterval     =  new Interval(0, double.PositiveInfinity, true, false);
        /// <summary>
        /// The smallest accepted step is 1e-8, so a zero step fails.
        /// </summary>
        public static Interval TimeStepInterval    =  new Interval(0.00000001, double.PositiveInfinity, true, false);
        public static Interval RestitutionInterval =  new Interval(0, 1, true, true);
        public static Interval FrictionInterval    =  new Interval(0, double.PositiveInfinity, true, false);
        public static Interval YoungsModulusInterval =new Interval(0, double.PositiveInfinity, false, false);
        public static Interval AdhesionInterval    =  new Interval(double.NegativeInfinity, double.PositiveInfinity, true, true);
        public static Interval AdhesiveOverlapInterval =  new Interval(double.NegativeInfinity, double.PositiveInfinity, true, true);
        public static Interval PenetrationDepthInterval =  new Interval(0, double.PositiveInfinity, false, false);
        public static Interval RadiusInterval      =  new Interval(0, double.PositiveInfinity, false, false);
        public static Interval MaxSegmentLengthInterval      =  new Interval(0, double.PositiveInfinity, false, false);
        public static Interval DensityInterval     =  new Interval(0, double.PositiveInfinity, false, false);
        public static Interval BreakPointInterval  =  new Interval(0, double.PositiveInfinity, false, true);
        public static Interval PoissonsRatioInterval = new Interval(0, double.PositiveInfinity, false, false);
        public static Interval YieldPointInterval  =  new Interval(0, double.PositiveInfinity, false, true);
        public static Interval RollingResistanceInterval = new Interval(0, double.PositiveInfinity, true, false);
        public static Interval TwistingResistanceInterval = new Interval(0, double.PositiveInfinity, true, false);
        public static Interval RateInterval   = new Interval(0, double.PositiveInfinity, true, false);
        public static Interval MassStopInterval   = new Interval(0, double.PositiveInfinity, true, true);
        public static Interval PrecentInterval   = new Interval(0, 100, true, true);

        /// <summary>
        /// Half-bounded form: max is positive infinity and inclusive, so new Interval(0, false)
        /// accepts every positive value and positive infinity, but not 0.
        /// </summary>
        public Interval(double min, bool minInclusive) : this(min, double.PositiveInfinity, minInclusive, true) { }

        /// <summary>
        /// With all defaults the interval is the whole real line, infinities included.
        /// </summary>
        public Interval(double min = double.NegativeInfinity, double max = double.PositiveInfinity,
                        bool minInclusive = true, bool maxInclusive = true)
        {
            m_min          = min;
            m_max          = max;
            m_minInclusive = minInclusive;
            m_maxInclusive = maxInclusive;
        }

        /// <summary>
        /// Range checks come first and exclusive-end equality checks second. For
        /// SpeedFactorInterval, 0 passes the first test but fails the second, while 10 passes every
        /// test. A NaN value compares false everywhere, so it reaches the final true.
        /// </summary>
        public bool InInterval(double value)
        {
            if (value < m_min)
                return false;
            if (!m_minInclusive && value == m_min)
                return false;
            if (value > m_max)
                return false;
            if (!m_maxInclusive && value == m_max)
                return false;
            return true;
        }

        /// <summary>
        /// Passes a null unit presentation to the overload below.
        /// </summary>
        public override string ToString() { return ToString(null); }

		/// <summary>
		/// The result is the opening bracket, the formatted min, a comma, the formatted max and the
		/// closing bracket. A half-open range such as TimeInterval therefore starts with "[" and
		/// ends with ")".
		/// </summary>
		public string ToString(SpaceClaim.Api.V251.INumericPresentation unit) {
            return string.Format("{0}{1}, {2}{3}", MinInclusiveString, UnitHelper.SafeFormat(unit, Min),
                                 UnitHelper.SafeFormat(unit, Max), MaxInclusiveString);
        }


        public double Min => m_min;
        public double Max => m_max;
        public bool   MinInclusive => m_minInclusive;
        public bool   MaxInclusive => m_maxInclusive;

        public string MinInclusiveString
        {
            get
            {
                if (!m_minInclusive)
                    return "(";

                return "[";
            }
        }

        public string MaxInclusiveString
        {
            get
            {
                if (!m_maxInclusive)
                    return ")";

                return "]";
            }
        }

        private double m_min;
        private double m_max;
        private bool   m_minInclusive;
        private bool   m_maxInclusive;
    }
}
