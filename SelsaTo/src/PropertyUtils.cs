/*
 * Binds property-grid rows to simulation wrapper objects so that values can be read and edited as
 * text. Abstract generic bases do the shared work: they find the wrapper `T` for the selected
 * document object, and `DynamicsSimpleProperty` and `DynamicsReadOnlyProperty` can also reach a
 * geometry wrapper through its design body. They then pass the wrapper to typed subclasses that
 * turn boolean, double or int values into strings and back. Each base keeps its category and name
 * as delegates and runs them again when the culture changes, so labels follow the language. The
 * matrix bases format and parse bracketed text for 4x4 transforms and 3x3 inertia tensors.
 */
using System;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Gui;
using Interval = SelsaTo.Utils.Physics.Interval;

namespace SelsaTo
{
    public class PropertyUtils
    {
        /// <summary>
        /// Returns a delegate that yields the empty string, for use as a category or name function.
        /// </summary>
        public static Func<string> EmptyString()
        {
            return new Func<string>(() =>
            {
                return "";
            });
        }

        public enum CartesianIndex
        {
            X,
            Y,
            Z
        }

        /// <summary>
        /// Does the lookup for editable rows: a license check, buffering of the dynamics objects,
        /// the wrapper lookup and a fallback to geometry. Subclasses only convert between a wrapper
        /// value and text.
        /// </summary>
        public abstract class DynamicsSimpleProperty<T> : SimplePropertyDisplay
            where T : DynamicsCustomWrapper<T>
        {
            /// <summary>
            /// The field is static, and static fields in a generic class exist once per closed
            /// type, so one counter is shared by every property built for the same `T`. Each
            /// constructor appends one more zero-width space. The first "Enable" row for a type
            /// keeps "Enable", and the second becomes "Enable" plus one invisible character, so
            /// their name strings differ while looking the same.
            /// </summary>
            private static string m_spaces = "";

            private Func<string> m_categoryFunc;
            private Func<string> m_nameFunc;

            /// <summary>
            /// The name and category delegates run once here for the initial text, and a null
            /// delegate gives an empty string. The suffix appended is the one from before this
            /// constructor adds its own character.
            /// </summary>
            public DynamicsSimpleProperty(Func<string> category, Func<string> name) :
                base(category != null ? category() : "", (name != null ? name() : "") + m_spaces)
            {
                m_spaces += "\u200B";
                m_categoryFunc = category;
                m_nameFunc = name;
                // The culture event is static, so the subscription lasts as long as the event
                // does. The instance is kept reachable through it.
                SpaceClaim.Api.V251.Options.CultureChanged += Options_CultureChanged;
            }

            protected abstract string GetDynamicsValue(T wrapper, DynamicsObjects dos);
            protected abstract bool SetDynamicsValue(T wrapper, string value, DynamicsObjects dos);

            /// <summary>
            /// Returns null to show no value. That happens without a basic license, and when
            /// neither a wrapper nor a geometry fallback is found. Buffering comes first so that
            /// `LoadDynamicsObjects` has data on the first read for a document.
            /// </summary>
            sealed public override string GetValue(IDocObject obj)
            {
                if (!LicenseControl.IsBasicEnabled)
                    return null;

                if (!StructureUtils.IsDynamicsObjectsBuffered(obj.Document))
                    StructureUtils.BufferDynamicsObjects(obj.Document, true);

                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(obj.Document);
                // The object itself may carry the wrapper. Otherwise geometry wrappers are found
                // through the `DynamicsObjects` index below.
                T t = DynamicsCustomWrapper<T>.TryGetWrapper(obj, true);
                if (t != null)
                    return GetDynamicsValue(t, dos);
                else if (typeof(T) == typeof(GeometryWrapper))
                {
                    // Treats the object as a design body first, and if that yields no mesh, as a
                    // design mesh.
                    DesignBodyMesh mesh = (obj as IDesignBody).ToDesignBodyMesh();
                    if (mesh == null)
                        mesh = (obj as IDesignMesh).ToDesignBodyMesh();
                    // The key is built only for a mesh that has a parent.
                    if (mesh != null && mesh.Parent != null)
                    {
                        DesignBodyKey db = new DesignBodyKey(mesh);
                        T dct = dos.GetGeometryFromDesignBodyMesh(db) as T;
                        if (dct != null)
                            return GetDynamicsValue(dct, dos);
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns false for null input, without a simulation controller, for a locked
            /// document, or while the simulation runs. Otherwise it returns whatever the subclass
            /// setter reports.
            /// </summary>
            sealed public override bool SetValue(IDocObject obj, string value)
            {
                if (obj == null || value == null)
                    return false;

                SimulationController sc = StructureUtils.TryGetSimulationController(obj.Document);
                if (sc == null)
                    return false;

                // This runs before the lock and running checks, so it also runs for an edit that
                // is then refused.
                sc.StructuralChange();

                // The edit is refused when the helper reports the document as locked or when the
                // simulation is running.
                if (SpaceClaimUtils.CheckAndJumpBackIfLocked(obj.Document) || sc.IsRunning)
                    return false;

                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(obj.Document);
                T t = DynamicsCustomWrapper<T>.TryGetWrapper(obj, true);

                // Edit existing wrapper
                if (t != null)
                {
                    return SetDynamicsValue(t, value, dos);
                }

                // Try to edit known geometry in special case
                else if (typeof(T) == typeof(GeometryWrapper))
                {
                    DesignBodyMesh mesh = (obj as IDesignBody).ToDesignBodyMesh();
                    if (mesh == null)
                        mesh = (obj as IDesignMesh).ToDesignBodyMesh();
                    if (mesh != null && mesh.Parent != null)
                    {
                        DesignBodyKey db = new DesignBodyKey(mesh);
                        T dct = dos.GetGeometryFromDesignBodyMesh(db) as T;
                        if (dct != null)
                            return SetDynamicsValue(dct, value, dos);
                    }
                }

                return false;
            }

            /// <summary>
            /// Called from the culture event; a null delegate leaves its text as it is. The name
            /// set here carries no zero-width suffix.
            /// </summary>
            private void UpdateLanguage()
            {
                if (m_categoryFunc != null)
                    Category = m_categoryFunc();
                if (m_nameFunc != null)
                    Name = m_nameFunc();
            }

            private void Options_CultureChanged(object sender, EventArgs e)
            {
                UpdateLanguage();
            }
        }

        /// <summary>
        /// The read-only counterpart has no setter and no zero-width suffix. Its geometry fallback
        /// covers only design bodies, not design meshes, and it has no parent check.
        /// </summary>
        public abstract class DynamicsReadOnlyProperty<T> : ReadOnlyPropertyDisplay
           where T : DynamicsCustomWrapper<T>
        {
            private Func<string> m_categoryFunc;
            private Func<string> m_nameFunc;

            public DynamicsReadOnlyProperty(Func<string> category, Func<string> name) :
                base(category != null ? category() : "", name != null ? name() : "")
            {
                m_categoryFunc = category;
                m_nameFunc = name;
                SpaceClaim.Api.V251.Options.CultureChanged += Options_CultureChanged;
            }

            protected abstract string GetDynamicsValue(T wrapper);

            sealed public override string GetValue(IDocObject obj)
            {
                if (!LicenseControl.IsBasicEnabled)
                    return null;

                if (!StructureUtils.IsDynamicsObjectsBuffered(obj.Document))
                    StructureUtils.BufferDynamicsObjects(obj.Document, true);

                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(obj.Document);
                T t = DynamicsCustomWrapper<T>.TryGetWrapper(obj, true);
                if (t != null)
                    return GetDynamicsValue(t);
                // The fallback applies only when the object is a design body and `T` is exactly
                // `GeometryWrapper`.
                if (obj is IDesignBody && typeof(T) == typeof(GeometryWrapper))
                {
                    T dct = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey((obj as IDesignBody).ToDesignBodyMesh())) as T;
                    if (dct != null)
                        return GetDynamicsValue(dct);
                }

                return null;
            }

            private void UpdateLanguage()
            {
                if (m_categoryFunc != null)
                    Category = m_categoryFunc();
                if (m_nameFunc != null)
                    Name = m_nameFunc();
            }

            private void Options_CultureChanged(object sender, EventArgs e)
            {
                UpdateLanguage();
            }
        }

        /// <summary>
        /// Reading gives `bool.ToString()` of the wrapper value. Writing accepts only the exact
        /// localized true or false strings; any other text returns false and leaves the wrapper
        /// unchanged.
        /// </summary>
        public abstract class BooleanSimpleProperty<T> : DynamicsSimpleProperty<T>
            where T : DynamicsCustomWrapper<T>
        {
            public BooleanSimpleProperty(Func<string> category, Func<string> name) :
                base(category, name)
            { }

            protected abstract bool GetBooleanValue(T wrapper, DynamicsObjects dos);
            protected abstract void SetBooleanValue(T wrapper, bool value, DynamicsObjects dos);

            sealed protected override string GetDynamicsValue(T wrapper, DynamicsObjects dos)
            {
                if (GetBooleanConditionValue(wrapper))
                    return GetBooleanValue(wrapper, dos).ToString();
                return null;
            }

            /// <summary>
            /// Subclasses override this to hide the value; false makes the row show nothing.
            /// </summary>
            protected virtual bool GetBooleanConditionValue(T wrapper)
            {
                return true;
            }

            sealed protected override bool SetDynamicsValue(T wrapper, string value, DynamicsObjects dos)
            {
                if (value == Resources.TrueString)
                    SetBooleanValue(wrapper, true, dos);
                else if (value == Resources.FalseString)
                    SetBooleanValue(wrapper, false, dos);
                else
                    return false;

                return true;
            }

            /// <summary>
            /// Offers the two localized strings as the row's choices.
            /// </summary>
            public override ICollection<string> AllowableValues
            {
                get
                {
                    return new string[] { Resources.TrueString, Resources.FalseString };
                }
            }
        }

        public abstract class EnableBooleanSimpleProperty<T> : BooleanSimpleProperty<T>
            where T : DynamicsCustomWrapper<T>
        {
            /// <summary>
            /// The name is a lambda so that it reads the localized "enable" text again after a
            /// culture change.
            /// </summary>
            public EnableBooleanSimpleProperty(Func<string> category) :
                base(category, () => Resources.EnablePropertyText)
            { }
        }

        /// <summary>
        /// Shows a double in the unit that `GetDoubleUnit` picks from the document's units. Input
        /// is parsed against `GetInterval`, and text that does not parse into the interval is
        /// rejected with a warning.
        /// </summary>
        public abstract class DoubleSimpleProperty<T> : DynamicsSimpleProperty<T>
            where T : DynamicsCustomWrapper<T>
        {
            public DoubleSimpleProperty(Func<string> category, Func<string> name) :
                base(category, name)
            { }

            protected abstract double GetDoubleValue(T wrapper);
            protected abstract Interval GetInterval();
            protected abstract bool SetDoubleValue(T wrapper, double value);

            sealed protected override string GetDynamicsValue(T wrapper, DynamicsObjects dos)
            {
                if (GetDoubleConditionValue(wrapper, dos))
                    return UnitHelper.SafeFormat(
                        GetDoubleUnit(wrapper, wrapper.Subject.Document.Units),
                        GetDoubleValue(wrapper)
                    );
                return null;
            }

            protected virtual bool GetDoubleConditionValue(T wrapper, DynamicsObjects dos)
            {
                return true;
            }

            /// <summary>
            /// The default presentation is linear speed; subclasses for other quantities override
            /// it.
            /// </summary>
            protected virtual INumericPresentation GetDoubleUnit(T wrapper, Units units)
            {
                return new LinearSpeedMeasurementUnit(units);
            }

            sealed protected override bool SetDynamicsValue(T wrapper, string value, DynamicsObjects dos)
            {
                double d;
                // Parsing uses the same unit presentation as display, so text is read in the unit
                // it was shown in.
                if (!UnitHelper.TryParse(value, GetDoubleUnit(wrapper, wrapper.Subject.Document.Units), out d, GetInterval()))
                {
                    PrintIllegalValueError(wrapper.Subject.Document, wrapper);
                    return false;
                }
                return SetDoubleValue(wrapper, d);
            }

            /// <summary>
            /// Warns only when a controller exists and its `ShouldWritePropertyWarning` flag is
            /// set. It then clears the flag, so later bad input stays silent until something sets
            /// the flag again.
            /// </summary>
            private void PrintIllegalValueError(Document doc, T wrapper)
            {
                SimulationController sc = StructureUtils.TryGetSimulationController(doc);
                if (sc != null && sc.ShouldWritePropertyWarning)
                {
                    INumericPresentation unit = GetDoubleUnit(wrapper, wrapper.Subject.Document.Units);
                    // The warning shows the allowed interval formatted in the row's unit.
                    Logger.WarnUser(doc, Resources.IllegalValueText, GetInterval().ToString(unit));
                    sc.ShouldWritePropertyWarning = false;
                }
            }
        }

        /// <summary>
        /// Stores which Cartesian component (X, Y or Z) a subclass reads and writes, so one
        /// subclass can serve three rows.
        /// </summary>
        public abstract class DoubleArraySimpleProperty<T> : DoubleSimpleProperty<T>
            where T : DynamicsCustomWrapper<T>
        {
            protected CartesianIndex m_index;

            public DoubleArraySimpleProperty(Func<string> category, CartesianIndex index, Func<string> name) :
            base(category, name)
            {
                m_index = index;
            }
        }

        /// <summary>
        /// Integers are shown with `int.ToString()`. Unparsable input returns false without the
        /// warning that double rows give.
        /// </summary>
        public abstract class IntSimpleProperty<T> : DynamicsSimpleProperty<T>
            where T : DynamicsCustomWrapper<T>
        {
            public IntSimpleProperty(Func<string> category, Func<string> name) :
                base(category, name)
            { }

            protected abstract int GetIntValue(T wrapper);
            protected abstract bool SetIntValue(T wrapper, int value);

            sealed protected override string GetDynamicsValue(T wrapper, DynamicsObjects dos)
            {
                if (GetIntConditionValue(wrapper))
                    return GetIntValue(wrapper).ToString();
                return null;
            }

            protected virtual bool GetIntConditionValue(T wrapper)
            {
                return true;
            }

            sealed protected override bool SetDynamicsValue(T wrapper, string value, DynamicsObjects dos)
            {
                int i;
                if (!int.TryParse(value, out i))
                    return false;
                return SetIntValue(wrapper, i);
            }
        }

        /// <summary>
        /// Read-only double rows use the same unit formatting as editable ones, but their condition
        /// hook gets no `DynamicsObjects`.
        /// </summary>
        public abstract class DoubleReadOnlyProperty<T> : DynamicsReadOnlyProperty<T>
            where T : DynamicsCustomWrapper<T>
        {
            public DoubleReadOnlyProperty(Func<string> category, Func<string> name) :
                base(category, name)
            { }

            protected abstract double GetDoubleValue(T wrapper);

            sealed protected override string GetDynamicsValue(T wrapper)
            {
                if (GetDoubleConditionValue(wrapper))
                    return UnitHelper.SafeFormat(
                        GetDoubleUnit(wrapper, wrapper.Subject.Document.Units),
                        GetDoubleValue(wrapper)
                    );
                return null;
            }

            protected virtual bool GetDoubleConditionValue(T wrapper)
            {
                return true;
            }

            protected virtual INumericPresentation GetDoubleUnit(T wrapper, Units units)
            {
                return new LinearSpeedMeasurementUnit(units);
            }

        }

        /// <summary>
        /// The advanced display does no license check, no buffering and no geometry fallback.
        /// `SetValue` checks only the document lock, not the controller or the running state.
        /// </summary>
        public abstract class DynamicsAdvancedProperyDisplay<T> : AdvancedPropertyDisplay
            where T : DynamicsCustomWrapper<T>
        {
            private Func<string> m_categoryFunc;
            private Func<string> m_nameFunc;

            public DynamicsAdvancedProperyDisplay(Func<string> category, Func<string> name)
                : base(category != null ? category() : "", name != null ? name() : "")
            {
                m_categoryFunc = category;
                m_nameFunc = name;
                SpaceClaim.Api.V251.Options.CultureChanged += Options_CultureChanged;
            }

            protected abstract string GetDynamicsValue(T wrapper);
            protected abstract bool SetDynamicsValue(T wrapper, string value);

            sealed public override string GetValue(IDocObject obj)
            {
                T t = DynamicsCustomWrapper<T>.TryGetWrapper(obj, true);
                if (t != null)
                    return GetDynamicsValue(t);

                return null;
            }

            sealed public override bool SetValue(IDocObject obj, string value)
            {
                if (obj == null || value == null)
                    return false;

                if (SpaceClaimUtils.CheckAndJumpBackIfLocked(obj.Document))
                    return false;

                T t = DynamicsCustomWrapper<T>.TryGetWrapper(obj, true);

                // The setter is called only when a wrapper was found.
                return t != null && SetDynamicsValue(t, value);
            }

            private void UpdateLanguage()
            {
                if (m_categoryFunc != null)
                    Category = m_categoryFunc();
                if (m_nameFunc != null)
                    Name = m_nameFunc();
            }

            private void Options_CultureChanged(object sender, EventArgs e)
            {
                UpdateLanguage();
            }
        }

        public abstract class Matrix4x4Property<T> : DynamicsAdvancedProperyDisplay<T>
            where T : DynamicsCustomWrapper<T>
        {
            private Matrix4x4EditingControl m_control;

            public Matrix4x4Property(Func<string> category, Func<string> name) :
                base(category, name)
            { }


            /// <summary>
            /// Formats the matrix in the engine's layout that the parser below and the editing control
            /// read, the translation in the last row, using ";" between rows and "," between columns.
            /// For example, the identity matrix becomes "[ 1, 0, 0, 0; 0, 1, 0, 0; ... ]".
            /// </summary>
            public string GetDynamicsValue(Matrix mat)
            {
                // The second index picks the group and the first index varies within it, so group
                // k lists `mat[0,k]` to `mat[3,k]`. Numbers use `double.ToString()` with the
                // current culture.
                string mats = "[ " + mat[0, 0].ToString()
                    + ", " + mat[1, 0].ToString()
                    + ", " + mat[2, 0].ToString()
                    + ", " + mat[3, 0].ToString()
                    + "; " + mat[0, 1].ToString()
                    + ", " + mat[1, 1].ToString()
                    + ", " + mat[2, 1].ToString()
                    + ", " + mat[3, 1].ToString()
                    + "; " + mat[0, 2].ToString()
                    + ", " + mat[1, 2].ToString()
                    + ", " + mat[2, 2].ToString()
                    + ", " + mat[3, 2].ToString()
                    + "; " + mat[0, 3].ToString()
                    + ", " + mat[1, 3].ToString()
                    + ", " + mat[2, 3].ToString()
                    + ", " + mat[3, 3].ToString()
                    + " ]";
                return mats;
            }

            /// <summary>
            /// Trims spaces and brackets from the ends, then splits on both ";" and ",", so row
            /// boundaries are not checked and any 16 numbers are accepted. For example,
            /// "[1,0,0,0;0,1,0,0;0,0,1,0;5,6,7,1]" gives 16 values whose last group is 5, 6, 7, 1.
            /// A wrong count or an unparsable entry returns `oldValue` with `hasChanged` set to
            /// false.
            /// </summary>
            public Matrix GetDynamicsValue(string value, Matrix oldValue, out bool hasChanged)
            {
                value = value.Trim(new char[] { ' ', '[', ']' });
                string[] parts = value.Split(new char[] { ';', ',' });
                if (parts.Length != 16)
                {
                    hasChanged = false;
                    return oldValue;
                }

                double[] nums = new double[16];

                for (int i = 0; i < 16; i++)
                {
                    // An empty entry, as in "1,,0", fails `TryParse` and rejects the whole input.
                    // A trailing separator adds a seventeenth part and fails the count check.
                    string s = parts[i].Trim(new char[] { ' ', ',', ';' });
                    if (!double.TryParse(s, out nums[i]))
                    {
                        hasChanged = false;
                        return oldValue;
                    }
                }

                // The values go to the engine matrix in parsed order and are then converted back
                // to the SpaceClaim matrix type.
                agx.AffineMatrix4x4 m = new agx.AffineMatrix4x4(
                    nums[0], nums[1], nums[2], nums[3],
                    nums[4], nums[5], nums[6], nums[7],
                    nums[8], nums[9], nums[10], nums[11],
                    nums[12], nums[13], nums[14], nums[15]);

                hasChanged = true;
                return ConversionUtils.ConvertMatrix(m);
            }

            /// <summary>
            /// Builds a new editing control for the given matrices, replacing any control stored
            /// before, and returns it.
            /// </summary>
            public Matrix4x4EditingControl SetMatrixControl(ICollection<Matrix> matrices)
            {
                m_control = new Matrix4x4EditingControl(matrices);
                return m_control;
            }
        }

        /// <summary>
        /// Shows a 3x3 inertia tensor as nine values in row order, followed by a fixed kilogram
        /// square metre suffix.
        /// </summary>
        public abstract class Matrix3x3Property<T> : DynamicsAdvancedProperyDisplay<T>
            where T : DynamicsCustomWrapper<T>
        {
            private Matrix3x3EditingControl m_control;
            private string InertiaUnitSymbol;

            public Matrix3x3Property(Func<string> category, Func<string> name) :
                base(category, name)
            {
                InertiaUnitSymbol = " kg·m²";
            }

            /// <summary>
            /// Reads nine entries, indexes 0 to 8, in row order. Each is formatted through
            /// `UnitHelper.Format`, and the unit suffix is appended after the closing bracket.
            /// </summary>
            public string GetDynamicsValue(double[] mat)
            {
                string mats = "[ " + UnitHelper.Format(mat[0])
                    + ", " + UnitHelper.Format(mat[1])
                    + ", " + UnitHelper.Format(mat[2])
                    + "; " + UnitHelper.Format(mat[3])
                    + ", " + UnitHelper.Format(mat[4])
                    + ", " + UnitHelper.Format(mat[5])
                    + "; " + UnitHelper.Format(mat[6])
                    + ", " + UnitHelper.Format(mat[7])
                    + ", " + UnitHelper.Format(mat[8])
                    + " ]" + InertiaUnitSymbol;
                return mats;
            }

            public double[] GetDynamicsValue(string value, double[] oldValue, out bool hasChanged)
            {
                // The outer whitespace is trimmed first so that the suffix check sees the real
                // end. The suffix is removed only when it matches exactly, and input without it is
                // parsed the same way. For example, "[ 1, 0, 0; 0, 2, 0; 0, 0, 3 ] kg·m²" gives
                // {1,0,0,0,2,0,0,0,3}.
                value = value.Trim();
                if (value.EndsWith(InertiaUnitSymbol))
                    value = value.Substring(0, value.Length - InertiaUnitSymbol.Length);

                value = value.Trim(new char[] { ' ', '[', ']' });
                string[] parts = value.Split(new char[] { ';', ',' });
                // As in the 4x4 parser, ";" and "," are treated alike, so only the total of nine
                // entries is checked.
                if (parts.Length != 9)
                {
                    hasChanged = false;
                    return oldValue;
                }

                double[] nums = new double[9];

                // `i * 3 + j` walks indexes 0 to 8 in order, so `nums` keeps the order of the
                // text. The values are stored without any unit conversion.
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        string s = parts[i * 3 + j].Trim(new char[] { ' ', ',', ';' });
                        if (!double.TryParse(s, out nums[i * 3 + j]))
                        {
                            hasChanged = false;
                            return oldValue;
                        }
                    }
                }

                hasChanged = true;
                return nums;
            }

            public Matrix3x3EditingControl SetMatrixControl(ICollection<double[]> matrices)
            {
                m_control = new Matrix3x3EditingControl(matrices);
                return m_control;
            }
        }
    }
}
