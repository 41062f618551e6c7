/*
 * Edits one end of a min/max pair on a constraint wrapper as a double property. A flag picks the
 * minimum or the maximum end, and subclasses supply getters and setters for both ends. Writes keep
 * the pair ordered by moving the other end along when the new value crosses it. A pair whose two
 * ends are the same infinity is rejected, and the user is warned.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using SpaceClaim.Api.V251;

using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;

namespace SelsaTo.Extensibility
{
    abstract class RangeProperty : DoubleSimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// True when this property edits the minimum end; it is set once by the constructor.
        /// </summary>
        bool m_isMin;

        protected abstract double GetMinDoubleValue(ConstraintWrapper wrapper);
        protected abstract double GetMaxDoubleValue(ConstraintWrapper wrapper);

        protected abstract bool SetMinDoubleValue(ConstraintWrapper wrapper, double value);
        protected abstract bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value);

        /// <summary>
        /// The display name is the min or max resource string, a space, and then the name returned
        /// by the given function.
        /// </summary>
        public RangeProperty(Func<string> category, bool min, Func<string> name) : base(category, () => (min ? SelsaTo.Properties.Resources.MinString : SelsaTo.Properties.Resources.MaxString) + " " + name.Invoke())
        {
            m_isMin = min;
        }

        /// <summary>
        /// Flags a pair where both ends are negative infinity or both are positive infinity. A pair
        /// of negative and positive infinity passes.
        /// </summary>
        private bool BadForceValues(double minForce, double maxForce, ConstraintWrapper wrapper)
        {
            bool bad = false;

            if (double.IsNegativeInfinity(minForce) && double.IsNegativeInfinity(maxForce))
            {
                bad = true;
            }
            else if (double.IsPositiveInfinity(minForce) && double.IsPositiveInfinity(maxForce))
            {
                bad = true;
            }

            if (bad)
            {
                Document document = null;
                // When the wrapper or its subject is missing, the warning is sent with a null
                // document.
                if (wrapper != null && wrapper.Subject is not null)
                {
                    document = wrapper.Subject.Document;
                }
                string errorMessage = Properties.Resources.BadForceValueText;
                Logger.WarnUser(document, errorMessage);
            }

            return bad;
        }

        protected sealed override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            // Sealed, so subclasses only supply the four end accessors and this flag picks which
            // getter answers.
            return m_isMin ? GetMinDoubleValue(wrapper) : GetMaxDoubleValue(wrapper);
        }

        protected sealed override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // The resulting min/max pair is checked before anything is written,
            // so a rejected value changes nothing.
            double newMin = m_isMin ? value : Math.Min(value, GetMinDoubleValue(wrapper));
            // Example: with min 0 and max 5, setting min to 8 checks the pair 8, 8. With max at
            // positive infinity, setting min to positive infinity checks infinity, infinity and is
            // rejected.
            double newMax = m_isMin ? Math.Max(value, GetMaxDoubleValue(wrapper)) : value;
            if (BadForceValues(newMin, newMax, wrapper))
            {
                return false;
            }

            if (m_isMin)
            {
                // The other end is moved first, so if that write fails, false is returned and this
                // end is left unchanged. For example, with min 0 and max 5, setting min to 8
                // writes max 8 and then min 8.
                if (value > GetMaxDoubleValue(wrapper))
                {
                    if (!SetMaxDoubleValue(wrapper, value))
                    {
                        return false;
                    }
                }
                return SetMinDoubleValue(wrapper, value);
            }
            else
            {
                // This is the mirror case: lowering max below min first drops min to the same
                // value before max is written.
                if (value < GetMinDoubleValue(wrapper))
                {
                    if (!SetMinDoubleValue(wrapper, value))
                    {
                        return false;
                    }
                }
                return SetMaxDoubleValue(wrapper, value);
            }
        }

        protected bool IsMin
        {
            get
            {
                return m_isMin;
            }
        }
    }
}
