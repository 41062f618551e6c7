/*
 * Holds the constraint wrapper's shared lookup tables, constant sets and data migration steps,
 * plus two lookups that map a document object to its wrapper. Static colours cover three families
 * (constraint, world, motor) in unselected, preselected and selected states, each with an enabled
 * and a disabled variant, plus one colour per axis. Parallel string and integer tables pair
 * localized labels with constraint and solver codes. The nested Updater edits the wrapper's fields
 * through a series of version-to-version steps; the largest step merges separate minimum and
 * maximum sequence operations into single operations that carry both values.
 * TryGetConstraintWrapper resolves either a constraint object or one of its hooks to the same
 * wrapper.
 */
using System;
using SC = SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Wrappers.V1
{
    public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
    {
        /// <summary>
        /// Enabled colours for ordinary constraints, all at alpha 200: one fill per selection
        /// state, plus a halo for the preselected and selected states. They are static, so every
        /// wrapper instance shares the same values.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedColorEnabled = Color.FromArgb(200, 127, 87, 127);
        [NonSerialized]
        private static Color m_preSelectedColorEnabled = Color.FromArgb(200, 225, 218, 232);
        [NonSerialized]
        private static Color m_preSelectedHaloColorEnabled = Color.FromArgb(200, 105, 70, 139);
        [NonSerialized]
        private static Color m_selectedColorEnabled = Color.FromArgb(200, 77, 53, 104);
        [NonSerialized]
        private static Color m_selectedHaloColorEnabled = Color.FromArgb(200, 158, 117, 224);

        /// <summary>
        /// The same five-slot layout as the set above, for the world family, again at alpha 200
        /// throughout.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedWorldColorEnabled = Color.FromArgb(200, 127, 127, 87);
        [NonSerialized]
        private static Color m_preSelectedWorldColorEnabled = Color.FromArgb(200, 234, 234, 220);
        [NonSerialized]
        private static Color m_preSelectedWorldHaloColorEnabled = Color.FromArgb(200, 141, 141, 70);
        [NonSerialized]
        private static Color m_selectedWorldColorEnabled = Color.FromArgb(200, 104, 102, 53);
        [NonSerialized]
        private static Color m_selectedWorldHaloColorEnabled = Color.FromArgb(200, 226, 213, 117);

        /// <summary>
        /// The same five-slot layout for the motor family, at alpha 200.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedMotorColorEnabled = Color.FromArgb(200, 226, 125, 68);
        [NonSerialized]
        private static Color m_preSelectedMotorColorEnabled = Color.FromArgb(200, 234, 214, 200);
        [NonSerialized]
        private static Color m_preSelectedMotorHaloColorEnabled = Color.FromArgb(200, 171, 141, 70);
        [NonSerialized]
        private static Color m_selectedMotorColorEnabled = Color.FromArgb(200, 144, 102, 53);
        [NonSerialized]
        private static Color m_selectedMotorHaloColorEnabled = Color.FromArgb(200, 226, 183, 117);

        /// <summary>
        /// Disabled variants. The unselected fill, preselected fill and selected halo use LightGray
        /// at alpha 100, while the preselected halo and selected fill share one dark gray at alpha
        /// 200.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedColorDisabled = Color.FromArgb(100, Color.LightGray);
        [NonSerialized]
        private static Color m_preSelectedColorDisabled = Color.FromArgb(100, Color.LightGray);
        [NonSerialized]
        private static Color m_preSelectedHaloColorDisabled = Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static Color m_selectedColorDisabled = Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static Color m_selectedHaloColorDisabled = Color.FromArgb(100, Color.LightGray);

        /// <summary>
        /// The world disabled set repeats the constraint disabled values exactly, so a disabled
        /// constraint looks the same whatever its family.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedWorldColorDisabled = Color.FromArgb(100, Color.LightGray);
        [NonSerialized]
        private static Color m_preSelectedWorldColorDisabled = Color.FromArgb(100, Color.LightGray);
        [NonSerialized]
        private static Color m_preSelectedWorldHaloColorDisabled = Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static Color m_selectedWorldColorDisabled = Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static Color m_selectedWorldHaloColorDisabled = Color.FromArgb(100, Color.LightGray);

        /// <summary>
        /// The motor disabled set repeats the same disabled values.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedMotorColorDisabled = Color.FromArgb(100, Color.LightGray);
        [NonSerialized]
        private static Color m_preSelectedMotorColorDisabled = Color.FromArgb(100, Color.LightGray);
        [NonSerialized]
        private static Color m_preSelectedMotorHaloColorDisabled = Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static Color m_selectedMotorColorDisabled = Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static Color m_selectedMotorHaloColorDisabled = Color.FromArgb(100, Color.LightGray);

        /// <summary>
        /// Pure red, green and blue for the X, Y and Z axes, each at alpha 200.
        /// </summary>
        [NonSerialized]
        private static Color m_xAxisColor = Color.FromArgb(200, Color.Red);
        [NonSerialized]
        private static Color m_yAxisColor = Color.FromArgb(200, Color.Green);
        [NonSerialized]
        private static Color m_zAxisColor = Color.FromArgb(200, Color.Blue);
        /// <summary>
        /// A single counter shared by every instance; it starts at zero when the type loads.
        /// </summary>
        [NonSerialized]
        private static int m_numGenerated = 0;

        /// <summary>
        /// The labels are in the same order as typeArray. Because the ConstraintType codes 0-5
        /// equal their positions, a code can index this array directly; for example, LOCK (3) gives
        /// the LockType label. Reordering either array breaks this pairing.
        /// </summary>
        [NonSerialized]
        public static string[] typeStringArray = new string[] {
            Properties.Resources.HingeType,
            Properties.Resources.PrismaticType,
            Properties.Resources.CylindricalType,
            Properties.Resources.LockType,
            Properties.Resources.BallJointType,
            Properties.Resources.DistanceType
        };

        /// <summary>
        /// The List constructor copies the array's contents when static initializers run. Those
        /// initializers run in textual order within this file, so this line must stay below
        /// typeStringArray; otherwise the constructor receives null and type initialization fails.
        /// Later changes to array elements do not show up in the list.
        /// </summary>
        [NonSerialized]
        public static System.Collections.Generic.List<string> typeStringList = new System.Collections.Generic.List<string>(typeStringArray);

        /// <summary>
        /// Five threshold labels, ordered from lowest to highest. No integer table accompanies them
        /// here, so their position 0 to 4 is the only code they carry.
        /// </summary>
        [NonSerialized]
        public static string[] thresholdStringArray = new string[] {
            Properties.Resources.LowestText,
            Properties.Resources.LowText,
            Properties.Resources.MediumText,
            Properties.Resources.HighText,
            Properties.Resources.HighestText
        };

        /// <summary>
        /// A copy built the same way as typeStringList, and it has the same requirement to stay
        /// below its source array.
        /// </summary>
        [NonSerialized]
        public static System.Collections.Generic.List<string> thresholdStringList = new System.Collections.Generic.List<string>(thresholdStringArray);

        /// <summary>
        /// Integer codes in the same order as typeStringArray, so typeArray[i] is the code for
        /// label i.
        /// </summary>
        [NonSerialized]
        public static int[] typeArray = new int[] {
            ConstraintType.HINGE,
            ConstraintType.PRISMATIC,
            ConstraintType.CYLINDRICAL,
            ConstraintType.LOCK,
            ConstraintType.BALL,
            ConstraintType.DISTANCE
        };

        /// <summary>
        /// Solver labels in the same order as solverTypeArray. The SolverTypes codes 0-2 also equal
        /// these positions.
        /// </summary>
        [NonSerialized]
        public static string[] solverTypeStringArray = new string[] {
            Properties.Resources.DirectSolverType,
            Properties.Resources.IterativeSolverType,
            Properties.Resources.DirectAndIterativeSolverType
        };

        /// <summary>
        /// A copy of solverTypeStringArray, which must stay below it for the same
        /// static-initializer reason as typeStringList.
        /// </summary>
        [NonSerialized]
        public static System.Collections.Generic.List<string> solverTypeStringList = new System.Collections.Generic.List<string>(solverTypeStringArray);

        /// <summary>
        /// The codes that match solverTypeStringArray entry by entry.
        /// </summary>
        [NonSerialized]
        public static int[] solverTypeArray = new int[]
        {
            SolverTypes.DIRECT,
            SolverTypes.ITERATIVE,
            SolverTypes.DIRECT_AND_ITERATIVE
        };

        /// <summary>
        /// Migration steps for stored constraint data. Each override edits m_wrapper's fields
        /// directly, and Commit hands the result to the wrapper's own Commit.
        /// </summary>
        public class Updater : VersionUtils.Updater<ConstraintWrapper>
        {
            public override void Commit()
            {
                m_wrapper.Commit();
            }

            /// <summary>
            /// Data without a design-to-follow moniker falls back to the attachment moniker; an
            /// existing moniker is left as it is.
            /// </summary>
            public override void UpdateFrom_1_1_5_to_1_1_6(SC.Document document)
            {
                if (m_wrapper.m_designToFollowMoniker == null)
                {
                    m_wrapper.m_designToFollowMoniker = m_wrapper.m_attachmentMoniker;
                }
            }

            public override void UpdateFrom_1_1_6_to_1_1_7(SC.Document document)
            {
                // Pads m_sequenceUseStates with false until it has one entry per sequence
                // attribute. For example, 3 use states and 5 attributes gets two false entries
                // added. If there are already 5 or more use states, the loop body never runs and
                // nothing is removed.
                for (int i = m_wrapper.m_sequenceUseStates.Count; i < m_wrapper.m_sequenceAttributes.Count; i++)
                {
                    m_wrapper.m_sequenceUseStates.Add(false);
                }
            }

            public override void UpdateFrom_1_1_8_to_1_1_9(SC.Document document)
            {
                // Both motor lock-at-zero-speed flags are set to true whatever their previous
                // value was.
                m_wrapper.m_angularMotorLockAtZeroSpeed = true;
                m_wrapper.m_lineMotorLockAtZeroSpeed = true;
            }

            public override void UpdateFrom_1_1_16_to_1_1_17(SC.Document document)
            {
                // Each missing hook is created on its own, so a wrapper that already has one hook
                // keeps it and only gets the other. Both new hooks are placed in the main part of
                // the subject's own document, using the wrapper's current transformation, and the
                // step keeps only each hook's Subject.
                if (m_wrapper.GetBaseHook(false) == null)
                {
                    m_wrapper.BaseHook = HookWrapper.Create(m_wrapper.Subject.Document.MainPart, m_wrapper.Subject,
                        m_wrapper.GetTransformation()).Subject;
                }

                if (m_wrapper.GetAttachHook(false) == null)
                {
                    m_wrapper.AttachHook = HookWrapper.Create(m_wrapper.Subject.Document.MainPart, m_wrapper.Subject,
                        m_wrapper.GetTransformation()).Subject;
                }
            }

            public override void UpdateFrom_1_1_17_to_1_1_18(SC.Document document)
            {
                // Overwrites both lock dampings with DEFAULT_DAMPING unconditionally.
                m_wrapper.m_lineLockDamping = DEFAULT_DAMPING;
                m_wrapper.m_angularLockDamping = DEFAULT_DAMPING;
            }

            /// <summary>
            /// Operations arrive newest first, so currTime is never greater than oldTime. The
            /// previously kept operation of the same kind is queued for removal only when it has
            /// the same time as this one and one exists (lastIndex
            /// &gt;= 0).
            /// </summary>
            private void AddIfShouldRemove(double currTime, double oldTime, int lastIndex, System.Collections.Generic.List<int> toRemove)
            {
                // Times within 1E-10 count as equal, so two operations whose times differ only by
                // rounding still merge. A lastIndex of -1 means no operation of this kind has been
                // seen yet. That stops the first operation of a kind from queuing a removal, even
                // when its time matches the initial 0.0.
                if (Math.Abs(currTime - oldTime) < 1E-10 && lastIndex >= 0)
                {
                    toRemove.Add(lastIndex);
                }
            }

            /// <summary>
            /// Passes the pair's current First and Second to SetOperationValue for this operation's
            /// index, then returns this operation's time and index. The caller's tracking variables
            /// then point at the most recently written operation of this kind. The pair is a shared
            /// reference, so any value still held from an earlier visit is written as well.
            /// </summary>
            private void UpdateValues(Operation operation, Pair<double, double> range, out double newTime, out int newIndex)
            {
                m_wrapper.SetOperationValue(null, operation.Index, range.First, range.Second, true);
                newTime = operation.Time;
                newIndex = operation.Index;
            }

            /// <summary>
            /// Runs in three stages: it rebuilds the secondary-values list, visits the operations
            /// newest first while merging each min/max kind, and finally removes the operations
            /// that were superseded.
            /// </summary>
            public override void UpdateFrom_1_2_8_to_1_2_9(SC.Document document)
            {
                // Starts a fresh secondary-values list with one 0.0 per sequence attribute, so its
                // length matches m_sequenceAttributes before any operation is rewritten.
                m_wrapper.m_sequenceSecondaryValues = new System.Collections.Generic.List<double>();
                for (int i = 0; i < m_wrapper.m_sequenceAttributes.Count; ++i)
                {
                    m_wrapper.m_sequenceSecondaryValues.Add(0.0);
                }

                var sorted = m_wrapper.GetOperations(true);
                // The comparator returns 1 when a is earlier, so later times sort first. List.Sort
                // is not stable, so operations that share a time can arrive in either order. The
                // merge below ends with the same pair for both orders: if MAX comes before FORCE
                // at one time, MAX's operation gets (stored min, 7) and is later queued, and
                // FORCE's operation gets (-5, 7).
                sorted.Sort((a, b) =>
                {
                    if (a.Time < b.Time)
                    {
                        return 1;
                    }
                    else if (a.Time > b.Time)
                    {
                        return -1;
                    }
                    return 0;
                });

                // Holds the indexes of operations superseded by a later-visited operation of the
                // same kind at the same time. They are removed together after the loop.
                System.Collections.Generic.List<int> indicesToRemove = new System.Collections.Generic.List<int>();

                // Each min/max kind keeps three pieces of state. The first is a Pair seeded from
                // the wrapper's stored minimum and maximum. The second is the time of the last
                // operation of that kind, and the third is its index, where -1 means none seen
                // yet. The pairs, not the stored fields, carry values from one visited operation
                // to the next.
                Pair<double, double> lineMotorMinMax = new Pair<double, double>(m_wrapper.m_lineMotorMinForce, m_wrapper.m_lineMotorMaxForce);
                double lineMotorTime = 0.0;
                int lineMotorIndex = -1;

                Pair<double, double> angularMotorMinMax = new Pair<double, double>(m_wrapper.m_angularMotorMinForce, m_wrapper.m_angularMotorMaxForce);
                double angularMotorTime = 0.0;
                int angularMotorIndex = -1;

                // The unsuffixed motor pair is seeded through the MotorMinForce and MotorMaxForce
                // properties, whereas the linear and angular pairs read fields directly.
                Pair<double, double> motorMinMax = new Pair<double, double>(m_wrapper.MotorMinForce, m_wrapper.MotorMaxForce);
                double motorTime = 0.0;
                int motorIndex = -1;

                Pair<double, double> lineLockMinMax = new Pair<double, double>(m_wrapper.m_lineLockMinForce, m_wrapper.m_lineLockMaxForce);
                double lineLockTime = 0.0;
                int lineLockIndex = -1;

                Pair<double, double> angularLockMinMax = new Pair<double, double>(m_wrapper.m_angularLockMinForce, m_wrapper.m_angularLockMaxForce);
                double angularLockTime = 0.0;
                int angularLockIndex = -1;

                // The unsuffixed lock pair is seeded through the LockMinForce and LockMaxForce
                // properties.
                Pair<double, double> lockMinMax = new Pair<double, double>(m_wrapper.LockMinForce, m_wrapper.LockMaxForce);
                double lockTime = 0.0;
                int lockIndex = -1;

                Pair<double, double> lineRangeMinMax = new Pair<double, double>(m_wrapper.m_lineRangeMinForce, m_wrapper.m_lineRangeMaxForce);
                double lineRangeTime = 0.0;
                int lineRangeIndex = -1;

                Pair<double, double> angularRangeMinMax = new Pair<double, double>(m_wrapper.m_angularRangeMinForce, m_wrapper.m_angularRangeMaxForce);
                double angularRangeTime = 0.0;
                int angularRangeIndex = -1;

                // The unsuffixed range-force pair is seeded through the RangeMinForce and
                // RangeMaxForce properties.
                Pair<double, double> rangeMinMax = new Pair<double, double>(m_wrapper.RangeMinForce, m_wrapper.RangeMaxForce);
                double rangeTime = 0.0;
                int rangeIndex = -1;

                // The last three pairs hold the range limits themselves rather than forces, and
                // they serve the RANGE_RANGE codes.
                Pair<double, double> lineMinMax = new Pair<double, double>(m_wrapper.m_lineRangeMin, m_wrapper.m_lineRangeMax);
                double lineTime = 0.0;
                int lineIndex = -1;

                Pair<double, double> angularMinMax = new Pair<double, double>(m_wrapper.m_angularRangeMin, m_wrapper.m_angularRangeMax);
                double angularTime = 0.0;
                int angularIndex = -1;

                Pair<double, double> minMax = new Pair<double, double>(m_wrapper.RangeMin, m_wrapper.RangeMax);
                double minMaxTime = 0.0;
                int minMaxIndex = -1;

                // Worked example: MOTOR_FORCE -5 at t=2 and MOTOR_FORCE_MAX 7 at t=1. The t=2
                // operation is visited first and receives (-5, stored max). The t=1 operation is
                // visited next: t=2 is kept because the times differ, and t=1 receives (-5, 7) and
                // is relabelled MOTOR_FORCE. Operations of one kind merge only at the same time.
                foreach (Operation operation in sorted)
                {
                    // Every min/max kind follows the same three steps. It queues the previous
                    // same-kind operation if that one shares this time, sets First (for a minimum
                    // code) or Second (for a maximum code) on the kind's pair, and writes the
                    // whole pair to this operation. Maximum codes are then relabelled to their
                    // minimum code, so only minimum codes remain for these kinds. Example at one
                    // time: MOTOR_FORCE -5 at index 4, then MOTOR_FORCE_MAX 7 at index 9, both at
                    // t=3. Index 4 gets (-5, stored max) and is then queued, while index 9 gets
                    // (-5, 7) and becomes MOTOR_FORCE.
                    switch (operation.Attribute)
                    {
                        case SequenceAttributes.MOTOR_FORCE:
                            AddIfShouldRemove(operation.Time, motorTime, motorIndex, indicesToRemove);
                            motorMinMax.First = operation.Value;
                            UpdateValues(operation, motorMinMax, out motorTime, out motorIndex);
                            break;
                        case SequenceAttributes.MOTOR_FORCE_MAX:
                            AddIfShouldRemove(operation.Time, motorTime, motorIndex, indicesToRemove);
                            motorMinMax.Second = operation.Value;
                            UpdateValues(operation, motorMinMax, out motorTime, out motorIndex);
                            // The relabelling comes after UpdateValues, so the operation still
                            // carries its maximum code when SetOperationValue runs for it.
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.MOTOR_FORCE;
                            break;
                        case SequenceAttributes.MOTOR_FORCE_LINEAR:
                            AddIfShouldRemove(operation.Time, lineMotorTime, lineMotorIndex, indicesToRemove);
                            lineMotorMinMax.First = operation.Value;
                            UpdateValues(operation, lineMotorMinMax, out lineMotorTime, out lineMotorIndex);
                            break;
                        case SequenceAttributes.MOTOR_FORCE_MAX_LINEAR:
                            AddIfShouldRemove(operation.Time, lineMotorTime, lineMotorIndex, indicesToRemove);
                            lineMotorMinMax.Second = operation.Value;
                            UpdateValues(operation, lineMotorMinMax, out lineMotorTime, out lineMotorIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.MOTOR_FORCE_LINEAR;
                            break;
                        case SequenceAttributes.MOTOR_FORCE_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularMotorTime, angularMotorIndex, indicesToRemove);
                            angularMotorMinMax.First = operation.Value;
                            UpdateValues(operation, angularMotorMinMax, out angularMotorTime, out angularMotorIndex);
                            break;
                        case SequenceAttributes.MOTOR_FORCE_MAX_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularMotorTime, angularMotorIndex, indicesToRemove);
                            angularMotorMinMax.Second = operation.Value;
                            UpdateValues(operation, angularMotorMinMax, out angularMotorTime, out angularMotorIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.MOTOR_FORCE_ANGULAR;
                            break;
                        case SequenceAttributes.LOCK_FORCE:
                            AddIfShouldRemove(operation.Time, lockTime, lockIndex, indicesToRemove);
                            lockMinMax.First = operation.Value;
                            UpdateValues(operation, lockMinMax, out lockTime, out lockIndex);
                            break;
                        case SequenceAttributes.LOCK_FORCE_MAX:
                            AddIfShouldRemove(operation.Time, lockTime, lockIndex, indicesToRemove);
                            lockMinMax.Second = operation.Value;
                            UpdateValues(operation, lockMinMax, out lockTime, out lockIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.LOCK_FORCE;
                            break;
                        case SequenceAttributes.LOCK_FORCE_LINEAR:
                            AddIfShouldRemove(operation.Time, lineLockTime, lineLockIndex, indicesToRemove);
                            lineLockMinMax.First = operation.Value;
                            UpdateValues(operation, lineLockMinMax, out lineLockTime, out lineLockIndex);
                            break;
                        case SequenceAttributes.LOCK_FORCE_MAX_LINEAR:
                            AddIfShouldRemove(operation.Time, lineLockTime, lineLockIndex, indicesToRemove);
                            lineLockMinMax.Second = operation.Value;
                            UpdateValues(operation, lineLockMinMax, out lineLockTime, out lineLockIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.LOCK_FORCE_LINEAR;
                            break;
                        case SequenceAttributes.LOCK_FORCE_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularLockTime, angularLockIndex, indicesToRemove);
                            angularLockMinMax.First = operation.Value;
                            UpdateValues(operation, angularLockMinMax, out angularLockTime, out angularLockIndex);
                            break;
                        case SequenceAttributes.LOCK_FORCE_MAX_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularLockTime, angularLockIndex, indicesToRemove);
                            angularLockMinMax.Second = operation.Value;
                            UpdateValues(operation, angularLockMinMax, out angularLockTime, out angularLockIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.LOCK_FORCE_ANGULAR;
                            break;
                        case SequenceAttributes.RANGE_FORCE:
                            AddIfShouldRemove(operation.Time, rangeTime, rangeIndex, indicesToRemove);
                            rangeMinMax.First = operation.Value;
                            UpdateValues(operation, rangeMinMax, out rangeTime, out rangeIndex);
                            break;
                        case SequenceAttributes.RANGE_FORCE_MAX:
                            AddIfShouldRemove(operation.Time, rangeTime, rangeIndex, indicesToRemove);
                            rangeMinMax.Second = operation.Value;
                            UpdateValues(operation, rangeMinMax, out rangeTime, out rangeIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.RANGE_FORCE;
                            break;
                        case SequenceAttributes.RANGE_FORCE_LINEAR:
                            AddIfShouldRemove(operation.Time, lineRangeTime, lineRangeIndex, indicesToRemove);
                            lineRangeMinMax.First = operation.Value;
                            UpdateValues(operation, lineRangeMinMax, out lineRangeTime, out lineRangeIndex);
                            break;
                        case SequenceAttributes.RANGE_FORCE_MAX_LINEAR:
                            AddIfShouldRemove(operation.Time, lineRangeTime, lineRangeIndex, indicesToRemove);
                            lineRangeMinMax.Second = operation.Value;
                            UpdateValues(operation, lineRangeMinMax, out lineRangeTime, out lineRangeIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.RANGE_FORCE_LINEAR;
                            break;
                        case SequenceAttributes.RANGE_FORCE_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularRangeTime, angularRangeIndex, indicesToRemove);
                            angularRangeMinMax.First = operation.Value;
                            UpdateValues(operation, angularRangeMinMax, out angularRangeTime, out angularRangeIndex);
                            break;
                        case SequenceAttributes.RANGE_FORCE_MAX_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularRangeTime, angularRangeIndex, indicesToRemove);
                            angularRangeMinMax.Second = operation.Value;
                            UpdateValues(operation, angularRangeMinMax, out angularRangeTime, out angularRangeIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.RANGE_FORCE_ANGULAR;
                            break;
                        case SequenceAttributes.RANGE_RANGE:
                            AddIfShouldRemove(operation.Time, minMaxTime, minMaxIndex, indicesToRemove);
                            minMax.First = operation.Value;
                            UpdateValues(operation, minMax, out minMaxTime, out minMaxIndex);
                            break;
                        case SequenceAttributes.RANGE_RANGE_MAX:
                            AddIfShouldRemove(operation.Time, minMaxTime, minMaxIndex, indicesToRemove);
                            minMax.Second = operation.Value;
                            UpdateValues(operation, minMax, out minMaxTime, out minMaxIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.RANGE_RANGE;
                            break;
                        case SequenceAttributes.RANGE_RANGE_LINEAR:
                            AddIfShouldRemove(operation.Time, lineTime, lineIndex, indicesToRemove);
                            lineMinMax.First = operation.Value;
                            UpdateValues(operation, lineMinMax, out lineTime, out lineIndex);
                            break;
                        case SequenceAttributes.RANGE_RANGE_MAX_LINEAR:
                            AddIfShouldRemove(operation.Time, lineTime, lineIndex, indicesToRemove);
                            lineMinMax.Second = operation.Value;
                            UpdateValues(operation, lineMinMax, out lineTime, out lineIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.RANGE_RANGE_LINEAR;
                            break;
                        case SequenceAttributes.RANGE_RANGE_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularTime, angularIndex, indicesToRemove);
                            angularMinMax.First = operation.Value;
                            UpdateValues(operation, angularMinMax, out angularTime, out angularIndex);
                            break;
                        case SequenceAttributes.RANGE_RANGE_MAX_ANGULAR:
                            AddIfShouldRemove(operation.Time, angularTime, angularIndex, indicesToRemove);
                            angularMinMax.Second = operation.Value;
                            UpdateValues(operation, angularMinMax, out angularTime, out angularIndex);
                            m_wrapper.m_sequenceAttributes[operation.Index] = SequenceAttributes.RANGE_RANGE_ANGULAR;
                            break;
                        // The enabled, velocity, position, elasticity and damping codes have no
                        // min/max partner and are left untouched, as is any code not listed here.
                        default:
                            break;
                    }
                }

                // Removal waits until every operation has been visited, so the indexes held in
                // sorted and in the tracking variables are not changed while the loop still reads
                // them.
                m_wrapper.RemoveOperations(null, indicesToRemove);
            }

            public override void UpdateFrom_1_to_2(SC.Document document)
            {
                // Sets all six per-axis lock dampings, plus the line and angular motor and range
                // dampings, to DEFAULT_DAMPING, overwriting any value already present.
                m_wrapper.m_lockDampingXTranslation = DEFAULT_DAMPING;
                m_wrapper.m_lockDampingYTranslation = DEFAULT_DAMPING;
                m_wrapper.m_lockDampingZTranslation = DEFAULT_DAMPING;
                m_wrapper.m_lockDampingXRotation = DEFAULT_DAMPING;
                m_wrapper.m_lockDampingYRotation = DEFAULT_DAMPING;
                m_wrapper.m_lockDampingZRotation = DEFAULT_DAMPING;
                m_wrapper.m_lineMotorDamping = DEFAULT_DAMPING;
                m_wrapper.m_lineRangeDamping = DEFAULT_DAMPING;
                m_wrapper.m_angularMotorDamping = DEFAULT_DAMPING;
                m_wrapper.m_angularRangeDamping = DEFAULT_DAMPING;
            }

            public override void UpdateFrom_5_to_6(SC.Document document)
            {
                // Every wrapper migrated through this step becomes rigid, with a violation
                // tolerance of 2.
                m_wrapper.m_isRigid = true;
                m_wrapper.m_violationTolerance = 2;
            }

            public override void UpdateFrom_10_to_11(SC.Document document)
            {
                // This step only calls UpdateDisplayImage(false) and sets no field itself.
                m_wrapper.UpdateDisplayImage(false);
            }

            //U T I L I T Y        C L A S S E S
            ///////////////////////////////////////
            // Utility class to simply hold two objects
            private class Pair<T, U>
            {
                /// <summary>
                /// A mutable reference holder. The migration passes the same Pair to UpdateValues
                /// on every visit of one kind, so a value set on one visit is still there on the
                /// next. The parameterless constructor leaves First and Second at default(T) and
                /// default(U).
                /// </summary>
                public Pair()
                {
                }

                public Pair(T first, U second)
                {
                    this.First = first;
                    this.Second = second;
                }

                public T First { get; set; }
                public U Second { get; set; }
            }
        }

        //S E Q U E N C E        A T T R I B U T E S
        ///////////////////////////////////////
        public static class SequenceAttributes
        {
            /// <summary>
            /// Integer codes for sequence attributes. The unsuffixed codes use 1-17 and their
            /// LINEAR and ANGULAR variants use 19-50; for example, MOTOR_FORCE 3 pairs with 23 and
            /// 24. The DAMPING triples take 51-59, and 18 is not assigned here. Values must stay
            /// unique, because ValueType and the migration switch on them.
            /// </summary>
            public const int MOTOR_ENABLED = 1;
            public const int MOTOR_ENABLED_LINEAR = 19;
            public const int MOTOR_ENABLED_ANGULAR = 20;
            public const int MOTOR_VELOCITY = 2;
            public const int MOTOR_VELOCITY_LINEAR = 21;
            public const int MOTOR_VELOCITY_ANGULAR = 22;
            public const int MOTOR_FORCE = 3;
            public const int MOTOR_FORCE_LINEAR = 23;
            public const int MOTOR_FORCE_ANGULAR = 24;
            public const int MOTOR_FORCE_MAX = 4;
            public const int MOTOR_FORCE_MAX_LINEAR = 25;
            public const int MOTOR_FORCE_MAX_ANGULAR = 26;
            public const int MOTOR_ELASTICITY = 5;
            public const int MOTOR_ELASTICITY_LINEAR = 27;
            public const int MOTOR_ELASTICITY_ANGULAR = 28;
            public const int MOTOR_DAMPING = 51;
            public const int MOTOR_DAMPING_LINEAR = 52;
            public const int MOTOR_DAMPING_ANGULAR = 53;
            public const int LOCK_ENABLED = 6;
            public const int LOCK_ENABLED_LINEAR = 29;
            public const int LOCK_ENABLED_ANGULAR = 30;
            public const int LOCK_POSITION = 7;
            public const int LOCK_POSITION_LINEAR = 31;
            public const int LOCK_POSITION_ANGULAR = 32;
            public const int LOCK_FORCE = 8;
            public const int LOCK_FORCE_LINEAR = 33;
            public const int LOCK_FORCE_ANGULAR = 34;
            public const int LOCK_FORCE_MAX = 9;
            public const int LOCK_FORCE_MAX_LINEAR = 35;
            public const int LOCK_FORCE_MAX_ANGULAR = 36;
            public const int LOCK_ELASTICITY = 10;
            public const int LOCK_ELASTICITY_LINEAR = 37;
            public const int LOCK_ELASTICITY_ANGULAR = 38;
            public const int LOCK_DAMPING = 54;
            public const int LOCK_DAMPING_LINEAR = 55;
            public const int LOCK_DAMPING_ANGULAR = 56;
            public const int RANGE_ENABLED = 11;
            public const int RANGE_ENABLED_LINEAR = 39;
            public const int RANGE_ENABLED_ANGULAR = 40;
            public const int RANGE_RANGE = 12;
            public const int RANGE_RANGE_LINEAR = 41;
            public const int RANGE_RANGE_ANGULAR = 42;
            public const int RANGE_RANGE_MAX = 13;
            public const int RANGE_RANGE_MAX_LINEAR = 43;
            public const int RANGE_RANGE_MAX_ANGULAR = 44;
            public const int RANGE_FORCE = 14;
            public const int RANGE_FORCE_LINEAR = 45;
            public const int RANGE_FORCE_ANGULAR = 46;
            public const int RANGE_FORCE_MAX = 15;
            public const int RANGE_FORCE_MAX_LINEAR = 47;
            public const int RANGE_FORCE_MAX_ANGULAR = 48;
            public const int RANGE_ELASTICITY = 16;
            public const int RANGE_ELASTICITY_LINEAR = 49;
            public const int RANGE_ELASTICITY_ANGULAR = 50;
            public const int RANGE_DAMPING = 57;
            public const int RANGE_DAMPING_LINEAR = 58;
            public const int RANGE_DAMPING_ANGULAR = 59;
            public const int GENERAL_ENABLED = 17;

            /// <summary>
            /// Only the ten ENABLED codes report BOOL. Every other input, including a number that
            /// matches no constant, falls through to DOUBLE.
            /// </summary>
            public static int ValueType(int attribute)
            {
                switch (attribute)
                {
                    case MOTOR_ENABLED:
                    case MOTOR_ENABLED_LINEAR:
                    case MOTOR_ENABLED_ANGULAR:
                    case LOCK_ENABLED:
                    case LOCK_ENABLED_LINEAR:
                    case LOCK_ENABLED_ANGULAR:
                    case RANGE_ENABLED:
                    case RANGE_ENABLED_LINEAR:
                    case RANGE_ENABLED_ANGULAR:
                    case GENERAL_ENABLED:
                        return ValueTypes.BOOL;
                    default:
                        return ValueTypes.DOUBLE;
                }
            }

            public static class ValueTypes
            {
                /// <summary>
                /// The two results ValueType can return.
                /// </summary>
                public const int DOUBLE = 1;
                public const int BOOL = 2;
            }
        }

        //B O O L        C O N V E R T E R
        ///////////////////////////////////////
        public static class BoolAttribute
        {
            /// <summary>
            /// Carries a bool as a double, with true encoded as 1.0 and false as -1.0.
            /// </summary>
            public const double TRUE = 1.0;
            public const double FALSE = -1.0;

            /// <summary>
            /// Any value above zero reads as true, so 0.0, negatives and NaN all read as false.
            /// Converting either bool to a double and back returns the same bool.
            /// </summary>
            public static bool Convert(double val)
            {
                return val > 0;
            }

            public static double Convert(bool val)
            {
                return val ? TRUE : FALSE;
            }
        }

        //S E Q U E N C E        C L A S S
        ///////////////////////////////////////
        // Utility Class to help with Sequences
        public class Operation
        {
            /// <summary>
            /// One sequence entry with public, mutable fields. Attribute holds a SequenceAttributes
            /// code, and Index is the entry's position in the wrapper's per-attribute lists; the
            /// migration uses it to index m_sequenceAttributes directly.
            /// </summary>
            public int Attribute;
            public int Index;
            public double Time;
            public double Value;
            public double SecondaryValue;
            public bool UseState;
        }

        //C O N S T R A I N T        T Y P E
        ///////////////////////////////////////
        public static class ConstraintType
        {
            /// <summary>
            /// Codes 0-5 equal their positions in typeArray and typeStringArray, and IndexImage
            /// compares CType against them.
            /// </summary>
            public const int HINGE = 0;
            public const int PRISMATIC = 1;
            public const int CYLINDRICAL = 2;
            public const int LOCK = 3;
            public const int BALL = 4;
            public const int DISTANCE = 5;
        }

        //E S T I M A T E        S P R I N G        M O D I F I E R S
        ///////////////////////////////////////
        [Flags]
        public enum Modifier
        {
            /// <summary>
            /// MOTOR, RANGE, SPRING, LINEAR, ANGULAR and NONE each take their own bit. Each
            /// combined member is the bitwise OR of a direction and one of the first three: for
            /// example, ANGULAR_MOTOR 0x11 is ANGULAR 0x10 | MOTOR 0x01, and LINEAR_SPRING 0x0c is
            /// LINEAR 0x08 | SPRING 0x04. NONE is 0x20 rather than zero, so it is tested as a bit
            /// like the others, and a value of 0 matches no member.
            /// </summary>
            MOTOR = 0x0001,
            RANGE = 0x0002,
            SPRING = 0x0004,
            LINEAR = 0x0008,
            ANGULAR = 0x0010,
            NONE = 0x0020,
            ANGULAR_MOTOR = 0x0011,
            ANGULAR_RANGE = 0x0012,
            ANGULAR_SPRING = 0x0014,
            LINEAR_MOTOR = 0x0009,
            LINEAR_RANGE = 0x000a,
            LINEAR_SPRING = 0x000c,
        }

        //S O L V E R        T Y P E
        ///////////////////////////////////////
        public static class SolverTypes
        {
            /// <summary>
            /// Codes 0-2 equal their positions in solverTypeArray and solverTypeStringArray.
            /// </summary>
            public const int DIRECT = 0;
            public const int ITERATIVE = 1;
            public const int DIRECT_AND_ITERATIVE = 2;
        }

        /// <summary>
        /// Picks a 16x16 icon under common/ according to CType, with DISTANCE reusing the linear
        /// spring icon. Any code outside ConstraintType gives null, so callers must allow for
        /// having no image. Each get makes a fresh GetResourceImage call.
        /// </summary>
        public System.Windows.Media.ImageSource IndexImage
        {
            get
            {
                switch (CType)
                {
                    case ConstraintType.BALL:
                        return SpaceClaimUtils.GetResourceImage("Ball16x16.png", "common/");
                    case ConstraintType.CYLINDRICAL:
                        return SpaceClaimUtils.GetResourceImage("Cylindrical16x16.png", "common/");
                    case ConstraintType.DISTANCE:
                        return SpaceClaimUtils.GetResourceImage("LinearSpring16x16.png", "common/");
                    case ConstraintType.HINGE:
                        return SpaceClaimUtils.GetResourceImage("Hinge16x16.png", "common/");
                    case ConstraintType.LOCK:
                        return SpaceClaimUtils.GetResourceImage("Lock16x16.png", "common/");
                    case ConstraintType.PRISMATIC:
                        return SpaceClaimUtils.GetResourceImage("Prismatic16x16.png", "common/");
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Resolves an object to its constraint wrapper through the custom object's master. A null
        /// input, a non-custom object and a deleted master each return null. Any exception thrown
        /// along the way is logged as a warning and turned into null, so callers only need a null
        /// check.
        /// </summary>
        private static ConstraintWrapper TryGetConstraintWrapperInternal(SC.IDocObject ido)
        {
            try
            {
                if (ido == null) return null;

                SC.ICustomObject iCustomObject = ido as SC.ICustomObject;
                if (iCustomObject == null)
                    return null;

                // The deletion check applies to the master that Master returns, not to ido itself.
                SC.CustomObject customObject = iCustomObject.Master;
                if (customObject.IsDeleted)
                    return null;

                ConstraintWrapper wrapper = SC.CustomWrapper<ConstraintWrapper>.GetWrapper(customObject);
                return wrapper;
            }
            catch (Exception ex)
            {
                Logger.Warning(null, "TryGetWrapper got exception: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Tries ido as a constraint first. If that yields null and ido is a hook, the hook's
        /// Constraint is resolved the same way, so a constraint and its hooks all lead to the same
        /// wrapper. Any other object returns null.
        /// </summary>
        public static ConstraintWrapper TryGetConstraintWrapper(SC.IDocObject ido)
        {
            ConstraintWrapper constraintWrapper = TryGetConstraintWrapperInternal(ido);
            if (constraintWrapper == null)
            {
                HookWrapper hookWrapper = HookWrapper.TryGetWrapper(ido, false);
                if (hookWrapper != null)
                {
                    // A hook whose Constraint is null, not a custom object, or deleted still
                    // yields null here, through the checks in TryGetConstraintWrapperInternal.
                    return TryGetConstraintWrapperInternal(hookWrapper.Constraint);
                }
                return null;
            }

            return constraintWrapper;
        }
    }
}
