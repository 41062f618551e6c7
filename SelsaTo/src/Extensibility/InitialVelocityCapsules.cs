/*
 * Provide two toolbar commands that switch the shared static InitialVelocityTool.Linear flag
 * between linear and angular mode. Both commands are always enabled, and their checked states are
 * opposites of that flag, so exactly one shows as checked.
 */
namespace SelsaTo.Extensibility {
  using SpaceClaim.Api.V251;
  using Properties;

  public class SetLinearVelocityCapsule : TranslationCommandCapsule {
    private const string CommandName = "SelsaTo.SetLinearVelocity";

    public SetLinearVelocityCapsule() : base(CommandName, () => Resources.SetLinearVelocityText, Resources.LinearVelocity48x48Image, () => Resources.SetLinearVelocityHint) { }

    protected override void OnUpdate(Command command) {
      base.OnUpdate(command);
      command.IsEnabled = true;
      // Checked state is read from the shared flag on every update, so it follows changes made by
      // the angular command.
      command.IsChecked = InitialVelocityTool.Linear;
    }

    protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect) {
      InitialVelocityTool.Linear = true;
    }
  }

  public class SetAngularVelocityCapsule : TranslationCommandCapsule {
    private const string CommandName = "SelsaTo.SetAngularVelocity";

    public SetAngularVelocityCapsule() : base(CommandName, () => Resources.SetAngularVelocityText, Resources.AngularVelocity48x48Image, () => Resources.SetAngularVelocityHint) { }

    protected override void OnUpdate(Command command) {
      base.OnUpdate(command);
      command.IsEnabled = true;
      // The negation makes this command checked exactly when the linear command is not.
      command.IsChecked = !InitialVelocityTool.Linear;
    }

    protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect) {
      InitialVelocityTool.Linear = false;
    }
  }
}
