/*
 * Builds the rigid-body entries of the property grid. Each class reads a value from a
 * RigidBodyWrapper, or from the active selection of bodies, and turns it into text; the editable
 * ones parse text back and write it to the wrapper. Many getters first ask MassPropertiesCache
 * whether computed mass data exists for a body, and show a placeholder ("0", identity, or empty)
 * when it does not and no user override is set. The total mass and the combined center of mass
 * cover several selected bodies and keep their result on the active SimulationController, which is
 * reused while its "has calculated" flag is set. The combined center of mass also registers a
 * callback with the mass-properties cache, so the value is computed again once missing bodies
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Gui;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using static SelsaTo.PropertyUtils;
using Interval = SelsaTo.Utils.Physics.Interval;

namespace SelsaTo
{
    /// <summary>
    /// Shows the inertia tensor of one body as a 3x3 matrix; the editor control covers every
    /// qualifying body in the active selection at once.
    /// </summary>
    class RigidBodyPropertyInertiaTensor : Matrix3x3Property<RigidBodyWrapper>
    {
        public RigidBodyPropertyInertiaTensor()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
            () => Properties.Resources.InertiaTensorText)
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            // Only the out flag is used. Without cached mass data and without a user-set tensor
            // there is no tensor to show, so "0" stands in for the matrix.
            MassPropertiesCache.TryHasRigidBody(wrapper, out var hasRigidBody);

            if (!hasRigidBody && !wrapper.HasUserDefinedInertiaTensor)
            {
                return "0";
            }

            // The document's dynamics objects are loaded so the wrapper can resolve its tensor;
            // the base-class overload formats the returned double[].
            wrapper.GetInertiaTensor(((DocObject)wrapper.Subject).Document.LoadDynamicsObjects(), out var tensor);
            return GetDynamicsValue(tensor);
        }

        protected override bool SetDynamicsValue(RigidBodyWrapper wrapper, string value)
        {
            return true;
        }

        /// <summary>
        /// Collects every selected body that has cached mass data or a user-defined tensor, and
        /// skips the others silently. If none qualifies, no editor is returned and a warning is
        /// reported against the first selected body.
        /// </summary>
        public override Control GetEditorControl(IPropertyEditorContext context)
        {
            var dynamicsObjects = StructureUtils.LoadActiveDynamicsObjects();
            var selection = StructureUtils.LoadActiveDynamicsObjectsSelection();

            ICollection<RigidBodyWrapper> validWrappers = new List<RigidBodyWrapper>();
            ICollection<double[]> tensors = new List<double[]>();

            ICollection<RigidBodyWrapper> rigidBodies = selection.RigidBodies;
            // The condition groups as (cache lookup && hasRigidBody) || user-defined tensor, so a
            // body with a user-defined tensor is admitted even when the cache has nothing for it.
            foreach (RigidBodyWrapper rb in from b in rigidBodies
                                            where MassPropertiesCache.TryHasRigidBody(b, out bool hasRigidBody) && hasRigidBody || b.HasUserDefinedInertiaTensor
                                            select b)
            {
                validWrappers.Add(rb);
                rb.GetInertiaTensor(dynamicsObjects, out double[] value);
                tensors.Add(value);
            }

            if (tensors.Count > 0)
            {
                // validWrappers and tensors are filled in the same loop, so the i-th matrix in the
                // control belongs to the i-th wrapper.
                var control = SetMatrixControl(tensors);

                foreach (var validRB in validWrappers)
                {
                    // Each body's InertiaMatrixChanged is hooked to the control's Disposed event,
                    // so it runs when the editor control is torn down.
                    control.Disposed += validRB.InertiaMatrixChanged;
                }

                return control;
            }
            else
            {
                var controller = dynamicsObjects == null || dynamicsObjects.Document == null ? null : dynamicsObjects.Document.TryGetSimulationController();
                SimulationController simulationController = dynamicsObjects != null && dynamicsObjects.Document != null ? controller : null;

                // obj stays null when the selection holds no rigid bodies.
                var rb = rigidBodies.Count > 0 ? rigidBodies.First() : null;
                var obj = rb != null ? rb.Subject : null;

                simulationController.ReportDocObj(obj, StatusMessageType.Warning, Properties.Resources.InertiaChangeCurrentlyDisabled);
                return null;
            }
        }
    }

    /// <summary>
    /// Shared base for the X, Y and Z components of a body's center-of-mass offset; m_index, set
    /// from the constructor argument, picks the component. Values are shown in the document's
    /// distance units and limited to PositionInterval.
    /// </summary>
    abstract class RigidBodyPropertyCoMOffset : RigidBodyNonStaticDoubleArraySimpleProperty
    {
        public RigidBodyPropertyCoMOffset(CartesianIndex index)
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions, index,
            () => string.Format(Properties.Resources.RigidBodyPropertiesCenterOfMassOffset, index))
        {
        }

        protected override Interval GetInterval()
        {
            return Interval.PositionInterval;
        }

        /// <summary>
        /// Returns true for every body, so the base-class condition never blocks this field.
        /// </summary>
        protected override bool GetDoubleConditionValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
        {
            return true;
        }

        protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override double GetDoubleValue(RigidBodyWrapper wrapper)
        {
            // The CartesianIndex value is cast to int and used directly as the vector index.
            return wrapper.CenterOfMassOffset[(int)m_index];
        }

        /// <summary>
        /// Vector components are not assigned one at a time here: the three are copied out, one is
        /// replaced, and a new vector is assigned. Example: offset (1, 2, 3), index Y, value 5
        /// gives (1, 5, 3).
        /// </summary>
        protected override bool SetDoubleValue(RigidBodyWrapper wrapper, double value)
        {
            var array = new double[] {
                    wrapper.CenterOfMassOffset.X,
                    wrapper.CenterOfMassOffset.Y,
                    wrapper.CenterOfMassOffset.Z
                };
            array[(int)m_index] = value;
            wrapper.CenterOfMassOffset = Vector.Create(array[0], array[1], array[2]);
            return true;
        }
    }

    /// <summary>
    /// The concrete X, Y and Z entries differ only in the index they pass to the base.
    /// </summary>
    class RigidBodyPropertyCoMOffsetX : RigidBodyPropertyCoMOffset
    {
        public RigidBodyPropertyCoMOffsetX()
            : base(CartesianIndex.X)
        {
        }
    }

    class RigidBodyPropertyCoMOffsetY : RigidBodyPropertyCoMOffset
    {
        public RigidBodyPropertyCoMOffsetY() : base(CartesianIndex.Y) { }
    }

    class RigidBodyPropertyCoMOffsetZ : RigidBodyPropertyCoMOffset
    {
        public RigidBodyPropertyCoMOffsetZ() : base(CartesianIndex.Z) { }
    }

    /// <summary>
    /// Total mass of the selected bodies. It is shown only when two or more rigid bodies make up
    /// the whole selection. Setting it scales every body's mass by the same factor.
    /// </summary>
    class RigidBodyPropertyTotalMass : SimplePropertyDisplay
    {
        public RigidBodyPropertyTotalMass()
            : base(Properties.Resources.RigidBodyMassPropertiesOptions,
                   Properties.Resources.TotalMassText)
        {
        }

        /// <summary>
        /// Sums each wrapper's GetMassIgnoreWarnings; an empty collection gives 0.
        /// </summary>
        private double GetTotalMass(ICollection<RigidBodyWrapper> wrappers)
        {
            var totalMass = 0.0;
            foreach (var wrapper in wrappers)
            {
                totalMass += wrapper.GetMassIgnoreWarnings();
            }
            return totalMass;
        }

        private Interval GetInterval()
        {
            return Interval.MassInterval;
        }

        public override string GetValue(IDocObject obj)
        {
            // With no active simulation, nothing is shown.
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                // The formatted total is kept on the controller and returned unchanged while
                // HasCalculatedTotalMass is true.
                if (!controller.HasCalculatedTotalMass)
                {
                    var selection = StructureUtils.LoadActiveDynamicsObjectsSelection();
                    var selected = Window.ActiveWindow.ActiveContext.Selection;
                    var rigidBodies = selection.RigidBodies;

                    // If the window selection holds anything besides rigid bodies, the two counts
                    // differ and no total is shown.
                    if (selected.Count != rigidBodies.Count)
                    {
                        controller.CalculatedTotalMass = null;
                        return controller.CalculatedTotalMass;
                    }

                    // Only bodies without a user-defined mass are checked, because only their mass
                    // depends on cached computed data. When the check reports false, the total is
                    // left empty.
                    MassPropertiesCache.TryHasRigidBodies(from w in rigidBodies where !w.HasUserDefinedMass select w, out bool hasMass);

                    if (!hasMass)
                    {
                        controller.CalculatedTotalMass = null;
                        return controller.CalculatedTotalMass;
                    }

                    // A single selected body gets no total; the value is stored as null.
                    if (rigidBodies.Count < 2)
                    {
                        controller.CalculatedTotalMass = null;
                    }
                    else
                    {
                        // The sum is formatted in the mass units of the document that owns obj.
                        controller.CalculatedTotalMass = ((IHasDocument)obj).Document.Units.Mass.Format(GetTotalMass(rigidBodies));
                    }
                }

                return controller.CalculatedTotalMass;
            }

            return null;
        }

        public override bool SetValue(IDocObject obj, string value)
        {
            var selection = StructureUtils.LoadActiveDynamicsObjectsSelection();
            var rigidBodies = selection.RigidBodies;

            // Rejects the edit for fewer than two bodies, matching the getter, which shows nothing
            // then.
            if (rigidBodies.Count < 2)
            {
                return false;
            }

            // The text is parsed in document mass units and must fall inside MassInterval;
            // otherwise the edit is rejected.
            if (!UnitHelper.TryParse(value, ((IHasDocument)obj).Document.Units.Mass, out double totalMass, GetInterval()))
                return false;

            MassPropertiesCache.TryHasRigidBodies(from w in rigidBodies where !w.HasUserDefinedMass select w, out bool hasMass);

            // Mass data is missing for a body whose mass comes from computation, so the edit is
            // refused with a status warning.
            if (!hasMass)
            {
                var simctrl = StructureUtils.TryGetSimulationController(((IHasDocument)obj).Document);
                simctrl.ReportDocObj(obj, StatusMessageType.Warning, Properties.Resources.MassChangeCurrentlyDisabled);
                return false;
            }

            // Rescales each body by the ratio of new to current total, which keeps their
            // proportions. Example: masses 2 and 6 (total 8), new total 16, ratio 2, giving 4 and
            // 12.
            var currentTotal = GetTotalMass(rigidBodies);
            var relativeTotal = totalMass / currentTotal;

            foreach (var currentRb in rigidBodies)
            {
                currentRb.Mass = currentRb.GetMassIgnoreWarnings() * relativeTotal;
            }

            return true;
        }
    }

    /// <summary>
    /// Read-only, mass-weighted center of the selected bodies, kept on the controller and shown as
    /// a formatted vector.
    /// </summary>
    class RigidBodyPropertyCombinedCenterOfMass : ReadOnlyPropertyDisplay
    {
        public RigidBodyPropertyCombinedCenterOfMass()
            : base(Properties.Resources.RigidBodyMassPropertiesOptions,
                   Properties.Resources.RigidBodyCombinedCenterOfMass)
        {
        }

        /// <summary>
        /// Keeps a running weighted average over the valid wrappers and skips invalid ones.
        /// Example: mass 2 at (0,0,0), then mass 6 at (4,0,0), gives (2*0 + 6*4)/8 = 3 on X. If no
        /// wrapper is valid the result stays the zero vector; the method returns true in every
        /// case.
        /// </summary>
        private bool GetCombinedCenterOfMass(IEnumerable<RigidBodyWrapper> wrappers,
                                             SimulationData simulationData,
                                             SimulationController controller,
                                             out Vector combinedCenterOfMass)
        {
            var dynamicsObjects = StructureUtils.LoadActiveDynamicsObjects();
            double totalMass = 0.0;
            var first = true;
            combinedCenterOfMass = Vector.Create(0.0, 0.0, 0.0);

            foreach (var wrapper in from w in wrappers where SpaceClaimUtils.IsValid(w) select w)
            {
                // Combines the offset translation with the body's current transform; the
                // translation of the product is the point used as this body's center.
                var transform = Matrix.CreateTranslation(wrapper.CenterOfMassOffset) * wrapper.GetCurrentTransform(dynamicsObjects);
                var center = transform.Translation;
                var mass = wrapper.GetMassIgnoreWarnings();
                // The first body seeds the average and the mass directly, so the blending formula
                // runs only once a prior mass exists.
                if (first)
                {
                    combinedCenterOfMass = center;
                    totalMass = mass;
                    first = false;
                    continue;
                }
                combinedCenterOfMass = (totalMass * combinedCenterOfMass + mass * center) / (totalMass + mass);
                totalMass += mass;
            }
            return true;
        }

        public override string GetValue(IDocObject obj)
        {
            var controller = SimulationController.ActiveSimulationOrNull;

            if (controller != null)
            {
                // When the stored value is stale, an update is attempted. If mass data is still
                // pending, a cache callback is registered, and the stored value (the zero vector
                // while waiting) is shown meanwhile.
                if (!controller.HasCalculatedCombinedCenterOfMass)
                {
                    if (!UpdateCenterOfMass())
                    {
                        RegisterMassPropertiesComplete(controller);
                    }
                }

                return ConversionUtils.ToFormatedString(controller.CalculatedCombinedCenterOfMass);
            }

            return null;
        }

        // Update center of mass if possible
        private bool UpdateCenterOfMass()
        {
            // Returns false only when two or more bodies are selected but their mass data is not
            // cached yet. True covers both a completed update and having nothing to compute (no
            // controller, or fewer than two bodies).
            var controller = SimulationController.ActiveSimulationOrNull;

            if (controller != null)
            {
                var selectedRigidBodies = GetSelectedRigidBodies(controller, out bool hasSubRbInCache);

                if (selectedRigidBodies.Count < 2)
                {
                    return true;
                }

                var simulationWrapper = StructureUtils.LoadActiveSimulationWrapper();

                // The result is stored on the controller, and the simulation view is asked to
                // redraw through UpdateRendering(false).
                if (hasSubRbInCache)
                {
                    GetCombinedCenterOfMass(selectedRigidBodies, controller.SimulationData, controller,
                                            out Vector combinedCenterOfMass);

                    controller.CalculatedCombinedCenterOfMass = combinedCenterOfMass;

                    if (simulationWrapper != null)
                    {
                        simulationWrapper.UpdateRendering(false);
                    }

                    return true;
                }
                else
                {
                    // A zero placeholder is stored until the cache delivers the missing data; the
                    // false return tells callers to wait for it.
                    controller.CalculatedCombinedCenterOfMass = Vector.Create(0.0, 0.0, 0.0);
                    return false;
                }


            }
            return true;
        }

        /// <summary>
        /// Cache callback. It recomputes, and if data is still missing it registers again for the
        /// next missing body, so the waits chain one body at a time until every body is present.
        /// </summary>
        private void MassPropertiesComplete()
        {
            var controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                if (!UpdateCenterOfMass())
                {
                    RegisterMassPropertiesComplete(controller);
                }
            }
        }

        /// <summary>
        /// Registers at most one callback per call: for the first selected body the cache does not
        /// yet have.
        /// </summary>
        private void RegisterMassPropertiesComplete(SimulationController control)
        {
            var selectedRigidBodies = GetSelectedRigidBodies(control, out bool hasSubRbInCache);

            if (selectedRigidBodies.Count < 2)
            {
                return;
            }

            // anyCached holds the first selected body that is not in the cache, or null when all
            // are present, in which case nothing is registered.
            var anyCached = selectedRigidBodies.FirstOrDefault((RigidBodyWrapper body) => !control.MassPropertiesManager.Cache.Has(body));

            if (anyCached != null)
            {
                control.MassPropertiesManager.Cache.Receive(anyCached, () => MassPropertiesComplete());
            }
        }

        /// <summary>
        /// Returns an empty list in passive mode, when the selection contains non-rigid-body items,
        /// or when fewer than two bodies are selected; otherwise it returns all selected bodies.
        /// hasSubRbInCache is false in each empty case.
        /// </summary>
        private ICollection<RigidBodyWrapper> GetSelectedRigidBodies(SimulationController controller, out bool hasSubRbInCache)
        {
            if (controller.IsInPassiveMode)
            {
                hasSubRbInCache = false;
                return new List<RigidBodyWrapper>();
            }

            var selection = StructureUtils.LoadActiveDynamicsObjectsSelection();
            var selected = Window.ActiveWindow.ActiveContext.Selection;
            var rigidBodies = selection.RigidBodies;

            hasSubRbInCache = false;

            if (selected.Count != rigidBodies.Count)
            {
                return new List<RigidBodyWrapper>();
            }

            if (rigidBodies.Count < 2)
            {
                return new List<RigidBodyWrapper>();
            }

            // A body is left out of the cache check only when its transform has changed and its
            // mass is user-defined; every other body must have cached data for the flag to be
            // true.
            MassPropertiesCache.TryHasRigidBodies(from rigidBody in rigidBodies where !rigidBody.HasChangedRigidBodyTransform || !rigidBody.HasUserDefinedMass select rigidBody, out hasSubRbInCache);

            if (!hasSubRbInCache)
            {
                return rigidBodies;
            }

            return rigidBodies;
        }
    }

    /// <summary>
    /// Read-only display of the body's rendered transform: the offset translation combined with the
    /// center reported by the mass-properties manager.
    /// </summary>
    class RigidBodyPropertyRenderedTransformation : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyRenderedTransformation()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => "Rendered Transformation")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasRigidBody);

            // With no cached data, the identity matrix is shown instead of asking the manager.
            if (!hasRigidBody)
            {
                return ConversionUtils.ToString(Matrix.Identity, true);
            }

            var controller = wrapper.Controller;
            var dynamicsObjects = ((DocObject)wrapper.Subject).Document.LoadDynamicsObjects();
            var renderedTransform = controller.MassPropertiesManager.GetRigidBodyCenter(wrapper, dynamicsObjects);
            var translationTransform = Matrix.CreateTranslation(wrapper.CenterOfMassOffset);

            return ConversionUtils.ToString(translationTransform * renderedTransform, true);
        }
    }

    /// <summary>
    /// Read-only display of the wrapper's StartTransform as matrix text.
    /// </summary>
    class RigidBodyPropertyStartTransformation : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyStartTransformation()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => "Start Transformation")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            return ConversionUtils.ToString(wrapper.StartTransform, true);
        }
    }

    /// <summary>
    /// Read-only display of the journal path held by the body's controller.
    /// </summary>
    class RigidBodyPropertyJournalName : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyJournalName()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => "Journal")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            return wrapper.Controller.JournalPath;
        }
    }

    /// <summary>
    /// Read-only display of the wrapper's InitialToCurrent matrix.
    /// </summary>
    class RigidBodyPropertyInitialToCurrent : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyInitialToCurrent()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => "InitialToCurrent")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            return ConversionUtils.ToString(wrapper.InitialToCurrent, true);
        }
    }

    /// <summary>
    /// Read-only display of the center-of-mass transform of the physics body that the simulation
    /// data keeps for this subject.
    /// </summary>
    class RigidBodyPropertyAgxTransformation : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyAgxTransformation()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => "Agx Transformation")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            var agxBody = wrapper.Controller.SimulationData.GetAgxBody(((CustomWrapper)wrapper).Subject);
            if (agxBody != null)
            {
                return ConversionUtils.ToString(ConversionUtils.ConvertMatrix(agxBody.getCmTransform()), true);
            }
            return "<none>";
        }
    }

    /// <summary>
    /// The "auto calculate" flag. Setting it clears user-defined mass properties; clearing it
    /// snapshots the current values through StoreCurrent.
    /// </summary>
    public class RigidBodyPropertyDefaultMassValues : BooleanSimpleProperty<RigidBodyWrapper>
    {

        public RigidBodyPropertyDefaultMassValues()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                () => Properties.Resources.RigidBodyAutoCalculateText)
        {
        }

        protected override bool GetBooleanValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
        {
            // Reads as true only when neither mass nor inertia tensor is user-defined and the
            // offset is effectively zero; 1e-8 absorbs rounding in the vector length.
            if (!wrapper.HasUserDefinedMass && !wrapper.HasUserDefinedInertiaTensor)
            {
                return wrapper.CenterOfMassOffset.Magnitude <= 1e-8;
            }
            else
            {
                return false;
            }
        }

        protected override void SetBooleanValue(RigidBodyWrapper wrapper, bool value, DynamicsObjects dos)
        {
            // Only the out flag is used: it decides whether a snapshot can be taken when the flag
            // is turned off.
            MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasRigidBody);

            if (value)
            {
                wrapper.ResetHasUserDefinedProperties();
            }
            else if (hasRigidBody)
            {
                wrapper.StoreCurrent(dos);
            }
        }
    }

    /// <summary>
    /// Editable display name of the body.
    /// </summary>
    class RigidBodyPropertyName : DynamicsSimpleProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyName()
            : base(() => Properties.Resources.RigidBodyOptions,
                () => Properties.Resources.RigidBodyPropertiesName)
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.Name;
        }

        protected override bool SetDynamicsValue(RigidBodyWrapper wrapper, string value, DynamicsObjects dos)
        {
            // An empty name is rejected and the wrapper keeps its old name.
            if (value == "") return false;
            wrapper.Name = value;
            return true;
        }
    }

    /// <summary>
    /// Enable checkbox. It reads through GetHierarchicalEnable and writes through SetEnable, both
    /// given the same DynamicsObjects.
    /// </summary>
    class RigidBodyPropertyEnable : EnableBooleanSimpleProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyEnable()
            : base(() => Properties.Resources.RigidBodyOptions)
        {
        }

        protected override bool GetBooleanValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.GetHierarchicalEnable(dos);
        }

        protected override void SetBooleanValue(RigidBodyWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.SetEnable(value, dos);
        }
    }

    /// <summary>
    /// Current position of the body's center, taken from its current transform.
    /// </summary>
    class RigidBodyPropertyCenterOfMass : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyCenterOfMass()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
            () => Properties.Resources.RigidBodyCenterOfMass)
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasRigidBody);

            // Without cached data and with an unchanged transform there is nothing to show, so an
            // empty string is returned.
            if (!hasRigidBody && !wrapper.HasChangedRigidBodyTransform)
            {
                return "";
            }

            var dynamicsObjects = ((DocObject)wrapper.Subject).Document.LoadDynamicsObjects();
            // GetRow(3) returns a nullable value; when it has none, the field is empty.
            var translation = wrapper.GetCurrentTransform(dynamicsObjects).GetRow(3);

            if (translation.HasValue)
            {
                return ConversionUtils.ToFormatedString(translation.Value);
            }
            return "";
        }
    }

    /// <summary>
    /// First principal axis: column 0 of the rotation part of the current transform. The Y and Z
    /// entries below read columns 1 and 2.
    /// </summary>
    class RigidBodyPropertyPrincipalAxisX : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyPrincipalAxisX()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => Properties.Resources.RigidBodyPrincipalAxis + " X")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasRigidBody);

            if (!hasRigidBody && !wrapper.HasChangedRigidBodyTransform)
            {
                return "";
            }

            var dynamicsObjects = ((DocObject)wrapper.Subject).Document.LoadDynamicsObjects();
            var rigidBodyTransform = wrapper.GetCurrentTransform(dynamicsObjects);
            // The three entries of column 0 are gathered into a vector and formatted as plain
            // numbers separated by commas.
            var local = Vector.Create(rigidBodyTransform[0, 0], rigidBodyTransform[1, 0], rigidBodyTransform[2, 0]);

            return UnitHelper.Format(local.X) + ", " + UnitHelper.Format(local.Y) + ", " + UnitHelper.Format(local.Z);
        }
    }

    class RigidBodyPropertyPrincipalAxisY : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyPrincipalAxisY()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => Properties.Resources.RigidBodyPrincipalAxis + " Y")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            // Same guard as the X axis: empty without cached data or a changed transform.
            MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasRigidBody);

            if (!hasRigidBody && !wrapper.HasChangedRigidBodyTransform)
            {
                return "";
            }

            var dynamicsObjects = ((DocObject)wrapper.Subject).Document.LoadDynamicsObjects();
            var rigidBodyTransform = wrapper.GetCurrentTransform(dynamicsObjects);
            var local = Vector.Create(rigidBodyTransform[0, 1], rigidBodyTransform[1, 1], rigidBodyTransform[2, 1]);

            return UnitHelper.Format(local.X) + ", " + UnitHelper.Format(local.Y) + ", " + UnitHelper.Format(local.Z);
        }
    }

    class RigidBodyPropertyPrincipalAxisZ : DynamicsReadOnlyProperty<RigidBodyWrapper>
    {
        public RigidBodyPropertyPrincipalAxisZ()
            : base(() => Properties.Resources.RigidBodyMassPropertiesOptions,
                   () => Properties.Resources.RigidBodyPrincipalAxis + " Z")
        {
        }

        protected override string GetDynamicsValue(RigidBodyWrapper wrapper)
        {
            // Same guard as the X axis: empty without cached data or a changed transform.
            MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasRigidBody);

            if (!hasRigidBody && !wrapper.HasChangedRigidBodyTransform)
            {
                return "";
            }

            var dynamicsObjects = ((DocObject)wrapper.Subject).Document.LoadDynamicsObjects();
            var rigidBodyTransform = wrapper.GetCurrentTransform(dynamicsObjects);
            // Column 2 holds the third axis direction; only the index differs from the X and Y
            // entries.
            var local = Vector.Create(rigidBodyTransform[0, 2], rigidBodyTransform[1, 2], rigidBodyTransform[2, 2]);

            return UnitHelper.Format(local.X) + ", " + UnitHelper.Format(local.Y) + ", " + UnitHelper.Format(local.Z);
        }
    }
}
