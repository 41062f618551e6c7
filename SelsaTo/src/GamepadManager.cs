/*
 * Binds gamepad buttons and axes to the target speed controllers of motors on simulation
 * constraints. AddManager initializes the input device manager with the main window handle,
 * creates a joystick manager, adds it to the simulation, registers this object as its listener and
 * rebuilds both binding tables from each constraint's configured button and axis numbers. Button
 * callbacks then enable or disable the bound controllers, and axis callbacks set their speed from
 * the normalized axis value. RemoveManager unregisters, removes the joystick manager and shuts the
 * device manager down, but only after an AddManager call that got past device initialization.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SelsaTo
{
	public class GamepadManager : agxIO.JoystickListener
	{
		/// <summary>
		/// Created in AddManager and set back to null by RemoveManager; axisUpdate relies on it to
		/// normalize raw axis values.
		/// </summary>
		agxIO.JoystickManager m_manager;
		/// <summary>
		/// Keyed by the zero-based button index reported in callbacks; several controllers may
		/// share one button.
		/// </summary>
		Dictionary<int, List<agx.TargetSpeedController>> m_buttons = new Dictionary<int, List<agx.TargetSpeedController>>();
		/// <summary>
		/// Keyed by the zero-based axis index; each entry carries the controller and the speed that
		/// full deflection maps to.
		/// </summary>
		Dictionary<int, List<MaxSpeedTargetSpeedControllerPair>> m_axes = new Dictionary<int, List<MaxSpeedTargetSpeedControllerPair>>();

		/// <summary>
		/// Set only when AddManager completes; RemoveManager does nothing while it is false.
		/// </summary>
		bool m_initialized = false;

		public GamepadManager()
		{

		}

		private class MaxSpeedTargetSpeedControllerPair
		{
			public MaxSpeedTargetSpeedControllerPair(double maxSpeed, agx.TargetSpeedController targetSpeedController)
			{
				m_maxSpeed = maxSpeed;
				m_targetSpeedController = targetSpeedController;
			}

			double m_maxSpeed;
			agx.TargetSpeedController m_targetSpeedController;

			public double MaxSpeed { get { return m_maxSpeed; } }
			public agx.TargetSpeedController TargetSpeedController { get { return m_targetSpeedController; } }
		}

		/// <summary>
		/// A null controller makes this a no-op; dos is dereferenced without a check, so it must be
		/// non-null whenever controller is.
		/// </summary>
		public void AddManager(SimulationController controller, DynamicsObjects dos)
		{
			if (controller != null)
			{
				int hwnd = (int)SpaceClaim.Api.V251.Application.MainWindow.Handle;

				// We need to init the DeviceManager with the hwnd as parameter
				if (!agxIO.DeviceManager.instance().init(hwnd))
				{
					Logger.Error(controller, "Unable to initialize sensor manager");
					return;
				}

				m_manager = new agxIO.JoystickManager(hwnd);
				controller.Simulation.add(m_manager);
				m_manager.add(this);
				// Clearing before the rebuild keeps a repeated AddManager call from binding the
				// same controller twice.
				m_buttons.Clear();
				m_axes.Clear();

				foreach (var c in dos.Constraints)
				{
					var constraint = controller.SimulationData.GetConstraint(c);
					// The as-casts yield null when the constraint has a different
					// degree-of-freedom count, so that motor branch is skipped silently.
					var c1dof = constraint as agx.Constraint1DOF;
					var c2dof = constraint as agx.Constraint2DOF;

					if (c.HasMotor1D)
					{
						if (c1dof != null)
						{
							// A button or axis number of 0 or less means the motor has no binding.
							if (c.MotorGamepadButton > 0)
							{
								AddGamepadButtonForTargetSpeedController(c1dof.getMotor1D(), c.MotorGamepadButton);
							}

							if (c.MotorGamepadAxis > 0)
							{
								AddGamepadAxisForTargetSpeedController(c1dof.getMotor1D(), c.MotorGamepadAxis, c.MotorSpeed);
							}
						}
					}

					if (c.HasLinearMotor1D)
					{
						if (c2dof != null) {
							if (c.LinearMotorGamepadButton > 0)
							{
								// Linear motors use the first degree of freedom of a two-DOF
								// constraint and angular motors the second.
								AddGamepadButtonForTargetSpeedController(c2dof.getMotor1D(agx.Constraint2DOF.DOF.FIRST), c.LinearMotorGamepadButton);
							}

							if (c.LinearMotorGamepadAxis > 0)
							{
								AddGamepadAxisForTargetSpeedController(c2dof.getMotor1D(agx.Constraint2DOF.DOF.FIRST), c.LinearMotorGamepadAxis, c.LinearMotorSpeed);
							}
						}
					}

					if (c.HasAngularMotor1D)
					{
						if(c2dof != null) {
                            if (c.AngularMotorGamepadButton > 0)
                            {
                                AddGamepadButtonForTargetSpeedController(c2dof.getMotor1D(agx.Constraint2DOF.DOF.SECOND), c.AngularMotorGamepadButton);
                            }

                            if (c.AngularMotorGamepadAxis > 0)
                            {
                                AddGamepadAxisForTargetSpeedController(c2dof.getMotor1D(agx.Constraint2DOF.DOF.SECOND), c.AngularMotorGamepadAxis, c.AngularMotorSpeed);
                            }
                        }

					}

				}

				m_initialized = true;
			}
		}

		public void RemoveManager(SimulationController controller)
		{
			if (m_manager != null && m_initialized)
			{
				m_manager.remove(this);
				controller.Simulation.remove(m_manager);
				m_manager = null;
				agxIO.DeviceManager.instance().shutdown();
			}
		}

		public bool IsInitialized
		{
			get { return m_initialized; }
		}

		/// <summary>
		/// Example: gamepad button 1 is stored under key 0, matching the index passed to
		/// buttonChanged.
		/// </summary>
		public void AddGamepadButtonForTargetSpeedController(agx.TargetSpeedController controller, int button)
		{
			--button; // The SDK buttons are zero-based while the gamepad buttons are 1-based.

            List<agx.TargetSpeedController> controllers;
			if (m_buttons.TryGetValue(button, out controllers))
			{
				controllers.Add(controller);
			}
			else
			{
				controllers = new List<agx.TargetSpeedController>();
				controllers.Add(controller);
				m_buttons.Add(button, controllers);
			}
		}

		/// <summary>
		/// Example: gamepad axis 2 is stored under key 1; maxSpeed is kept as given and its sign is
		/// dropped in axisUpdate.
		/// </summary>
		public void AddGamepadAxisForTargetSpeedController(agx.TargetSpeedController controller, int axis, double maxSpeed)
		{
			--axis; // The SDK axis are zero-based while the gamepad axis are 1-based.

			var pair = new MaxSpeedTargetSpeedControllerPair(maxSpeed, controller);

			List<MaxSpeedTargetSpeedControllerPair> pairs;
			if (m_axes.TryGetValue(axis, out pairs))
			{
				pairs.Add(pair);
			}
			else
			{
				pairs = new List<MaxSpeedTargetSpeedControllerPair>();
				pairs.Add(pair);
				m_axes.Add(axis, pairs);
			}
		}

		/// <summary>
		/// Pressing enables every controller bound to the button and releasing disables them;
		/// unbound buttons are ignored.
		/// </summary>
		public override bool buttonChanged(agxIO.JoystickState state, int button, bool pushed)
		{
			List<agx.TargetSpeedController> controllers;
			if (m_buttons.TryGetValue (button, out controllers)) {
				foreach (var c in controllers) {
					// Only toggle the enabled-flag on changes and not on every buttonChanged call.
					c.setEnable(pushed);
				}
			}
			return false;
		}
		public override bool axisUpdate(agxIO.JoystickState state, int axis)
		{
			// The raw value is normalized before the binding lookup, even for axes with no
			// binding.
			double value = m_manager.normalize(state.axes[axis]);

			List<MaxSpeedTargetSpeedControllerPair> pairs;
			if (m_axes.TryGetValue(axis, out pairs))
			{
				foreach (var pair in pairs)
				{
					// Example: normalized value 0.5 with MaxSpeed -2 gives speed 1.0, so direction
					// comes only from the axis.
					pair.TargetSpeedController.setSpeed((value * Math.Abs(pair.MaxSpeed)));
				}
			}
			return false;
		}
		/// <summary>
		/// POV and slider input are not bound to anything.
		/// </summary>
		public override bool povMoved(agxIO.JoystickState arg0, int arg1)
		{
			return false;
		}
		public override bool sliderMoved(agxIO.JoystickState arg0, int arg1)
		{
			return false;
		}
	}
}
