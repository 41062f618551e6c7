/*
 * Numbers the constraint kinds; the property classes compare a wrapper's integer CType against
 * these values.
 */
namespace SelsaTo
{
    namespace Wrappers.V1
    {
        /// <summary>
        /// The type of constraint.
        /// </summary>
        public enum ConstraintType
        {
            Hinge = 0,
            Prismatic = 1,
            Cylindrical = 2,
            Lock = 3,
            Cable = 4,
            Distance = 5
        }
    }

}
