/*
 * Abstract base for the constraint tool's numeric text boxes, layered on DynamicsTextBox with a
 * start value, a placeholder hint and an empty update step.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public abstract class ConstraintTextBox<T> : OptionUtils.DynamicsTextBox<T> where T : ConstraintTextBox<T>, new()
    {
        public ConstraintTextBox(string commandName, double initValue) : base(commandName, initValue) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Runs after base, so subclasses must set their real hint after calling this.
            command.Hint = "Temp";
        }
        /// <summary>
        /// Empty, so subclasses' base.OnUpdating calls reach no DynamicsTextBox update logic.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
        }
    }
}
