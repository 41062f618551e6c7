/*
 * Abstract base for the constraint tool's check-box controls, layered on DynamicsControl, giving
 * each a placeholder hint and a no-op update.
 */
using System;

using SelsaTo.Utils.Physics;


using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Selsato CheckBox
    /// </summary>
    public abstract class ConstraintControl<T> : OptionUtils.DynamicsControl<T> where T : ConstraintControl<T>, new()
    {
        public ConstraintControl(string commandName, Func<String> label, Func<String> hint) : base(commandName, label, hint) { }

        protected override void OnInitialized(Command command)
        {
            command.Hint = "Temp";
        }

        /// <summary>
        /// Left empty, so subclasses that call base.OnUpdating run no base-class update logic.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
        }
    }
}
