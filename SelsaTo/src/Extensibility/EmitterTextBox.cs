/*
 * Builds the numeric input boxes for emitter parameters. Two abstract generic bases wrap the
 * OptionUtils dynamics text box and control and override their update handlers with empty bodies.
 * The three concrete boxes derive from ConstraintTextBox. Each passes a fixed command name and a
 * starting value read from EmitterTool, and overrides the allowed interval, the hint text and the
 * unit presentation.
 */
using System;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// The self-referencing constraint lets the generic base name the concrete derived type and
    /// construct it through a parameterless constructor.
    /// </summary>
    public abstract class EmitterTextBox<T> : OptionUtils.DynamicsTextBox<T> where T : EmitterTextBox<T>, new()
    {
        public EmitterTextBox(string commandName, double initValue) : base(commandName, initValue) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
        }

        /// <summary>
        /// The override has an empty body and does not call base, so the base update handling never
        /// runs for these boxes.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
        }

    }

    public abstract class EmitterControl<T> : OptionUtils.DynamicsControl<T> where T : EmitterControl<T>, new()
    {
        public EmitterControl(string commandName) : base(commandName) { }

        protected override void OnInitialized(Command command) { }

        protected override void OnUpdating(object sender, EventArgs e)
        {

        }
    }

    public class EmitterMassFlowTextBox : ConstraintTextBox<EmitterMassFlowTextBox>
    {
        const string commandName = "SelsaTo.Granular.EmitterTool.MassFlowTextBox";
        public EmitterMassFlowTextBox() : base(commandName, EmitterTool.EmitterFlow) { }

        protected override Interval GetInterval()
        {
            // Mass flow input is limited to the mass interval.
            return Interval.MassInterval;
        }
        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The hint is a resource format string that receives the range text, lower-cased, as
            // its argument.
            Command.Hint = string.Format(Properties.Resources.EmitterMassFlowHint, Properties.Resources.RangeText.ToLower());
        }
        public override INumericPresentation  NumericPresentation(Units units)
        {
            // Always returns a MassFlowTonHourMeasurementUnit whatever units are passed in.
            return new MassFlowTonHourMeasurementUnit();
        }
    }

    public class ParticleDensityTextBox : ConstraintTextBox<ParticleDensityTextBox>
    {
        const string commandName = "SelsaTo.Granular.EmitterTool.ParticleDensityTextBox";
        public ParticleDensityTextBox() : base(commandName, EmitterTool.ParticleBulkDensity) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            Command.Hint = string.Format(Properties.Resources.ParticleDensityHint, Properties.Resources.RangeText.ToLower());
        }
        public override INumericPresentation NumericPresentation(Units units)
        {
            return new DensityTonMeasurementUnit();
        }

        protected override Interval GetInterval()
        {
            // Density also takes its limits from the mass interval.
            return Interval.MassInterval;
        }

    }

    public class ParticleDiameterTextBox : ConstraintTextBox<ParticleDiameterTextBox>
    {
        const string commandName = "SelsaTo.Granular.EmitterTool.ParticleDiameterTextBox";
        /// <summary>
        /// The box edits a diameter while EmitterTool holds a radius, so the starting value is
        /// doubled. For example, a radius of 0.01 is shown as 0.02.
        /// </summary>
        public ParticleDiameterTextBox() : base(commandName, EmitterTool.ParticleRadius * 2) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            Command.Hint = string.Format(Properties.Resources.ParticleDiameterHint, Properties.Resources.RangeText.ToLower());
        }
        public override INumericPresentation NumericPresentation(Units units)
        {
            // Unlike the other two boxes, this presentation follows the units passed in.
            return new DistanceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.LengthInterval;
        }

    }
}
