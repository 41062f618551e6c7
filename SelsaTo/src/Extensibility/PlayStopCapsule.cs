/*
 * One button that either activates the simulation plugin, starts recording, or stops a run,
 * depending on state. OnUpdate runs on every animation step and rewrites the button's text, image,
 * hints and checked state from the active window, the license and whether the controller is
 * running. m_activeSimulationController remembers the controller this button started, so the next
 * click stops it. The field is cleared on every stop and whenever an update finds the simulation
 * idle. OnUpdate also runs right after each click.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;



namespace SelsaTo.Extensibility
{
	internal class PlayStopCapsule : CommandCapsule
	{
		public const string CommandName = "SelsaTo.PlayStopSimulation";
		private SimulationController m_activeSimulationController;

		public PlayStopCapsule()
			: base(CommandName, Properties.Resources.PlayText,
			 Properties.Resources.PlayRibbonImage, Properties.Resources.PlayHint)
		{
			m_activeSimulationController = null;
		}

		protected override void OnInitialize(Command command)
		{
			// Execution runs outside a document write block.
			command.IsWriteBlock = false;
			command.Shortcuts = new System.Collections.Generic.List<System.Windows.Forms.Keys>() { System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Control };
			// Refreshing on every animation step keeps the play/stop face in step with a running
			// simulation.
			command.UpdateFrequency = UpdateFrequency.AnimationStep;
		}

		protected override void OnUpdate(Command command)
		{
			if (Window.ActiveWindow == null)
			{
				command.IsEnabled = false;
				command.IsChecked = false;
				command.DisabledHint = Properties.Resources.NoWindowDisabledHint;
				return;
			}
			else
				command.IsEnabled = true;

			SimulationController simulation = SimulationController.ActiveSimulationOrNull;
			if (simulation == null)
			{
				command.Hint = Properties.Resources.ActivateForSimulationHint;
				command.DisabledHint = Properties.Resources.NeedLicenseDisabledHint;
				command.Image = Properties.Resources.ActivateSimulationImage;
				command.IsEnabled = true;
				command.IsChecked = false;
				command.Text = Properties.Resources.ActivateForSimulationText;
				// Without a basic license the button stays enabled but shows the unlock image, so
				// a click can reach the license prompt in OnExecute.
				if (!LicenseControl.IsBasicEnabled)
				{
					command.Image = Properties.Resources.UnlockImage;
					command.IsEnabled = true;
				}
				return;
			}
			else
			{
				if (!simulation.IsRunning)
				{
					// An idle simulation means any run started here has ended, so the stored
					// controller is dropped and the next click starts instead of stops.
					m_activeSimulationController = null;
					Wrappers.V1.SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(simulation.Document);
					command.Image = SimulationModeManager.GetInternalPlayImage(wrapper);
					command.Text = Properties.Resources.PlayText;
					command.Hint = SimulationModeManager.GetInternalSimulationHint(wrapper);
					// A finished simulation cannot be played further, so the button is disabled
					// with an explanatory hint.
					if (simulation.IsEndOfSimulation)
					{
						command.IsEnabled = false;
						command.DisabledHint = Properties.Resources.EndOfSimulationDisabledHint;
					}
				}
				else
				{
					Wrappers.V1.SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(simulation.Document);
					command.Image = SimulationModeManager.GetInternalStopImage(wrapper);
					command.Text = Properties.Resources.StopText;
					command.Hint = Properties.Resources.StopHint;
				}
				// Pressed only while running and enabled, so an idle or disabled button never
				// looks checked.
				command.IsChecked = (simulation.IsRunning) && (command.IsEnabled);
			}
		}

		protected override void OnExecute(Command command,
			ExecutionContext context, System.Drawing.Rectangle buttonRect)
		{
			Logger.Info(null, "PlayStopCapsule.OnExecute");
			// The license check comes first, so without a license a click never starts or stops
			// anything.
			if (!LicenseControl.IsBasicEnabled)
				ModificationManager.EnterLicenseCapsule?.Show();
			else if (m_activeSimulationController != null)
			{
				m_activeSimulationController.Stop();
				m_activeSimulationController = null;
			}
			else if (SimulationController.ActiveSimulationOrNull == null)
				SimulationController.ActivatePlugin();
			else
				OnSimulate();
			OnUpdate(command);
		}

		public void OnSimulate()
		{
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (simulationController.IsRunning)
			{
				simulationController.Stop();
				m_activeSimulationController = null;
			}
			else
			{
				if (StructureUtils.CheckDocument() == Result.Continue)
				{
					simulationController.OnBeforePlay();
					// If the run is not real time and the controller is in playback mode, it first
					// jumps to its end frame, and recording starts from there.
					if (!StructureUtils.LoadDynamicsObjects(simulationController.Document).SimWrapper.RealTime && simulationController.PlaybackMode)
						simulationController.JumpToFrame(simulationController.EndFrame, false, true, true);
					simulationController.Record();
					// Remembered so the next click, or the next idle update, can clear it.
					m_activeSimulationController = simulationController;
				}
			}
		}

		/// <summary>
		/// Both hooks just rerun OnUpdate with this capsule's own Command, for callers outside the
		/// update cycle.
		/// </summary>
		public void OnAnimationStep()
		{
			OnUpdate(Command);
		}

		public void ForceUpdate()
		{
			OnUpdate(Command);
		}


	}
}
