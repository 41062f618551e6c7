/*
 * Picks ribbon images, hints and GPU status text for the simulation commands, depending on whether
 * a SimulationWrapper has GPU acceleration on, and builds GPU device labels from WMI
 * Win32_VideoController data, falling back to a CUDA device count read by reflection. It also
 * defines a command base class that turns each axis entry in
 * DetectConstraintsMenu.CurrentSelection into a constraint of a fixed type code. That command
 * replaces any constraint the entry already held and then refreshes the windows. Four subclasses
 * fix the type code at 0, 1, 2 and 3.
 */
using SelsaTo;
using SelsaTo.Gui;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Management;

namespace SelsaTo.Extensibility
{
    public static class SimulationModeManager
    {
        /// <summary>
        /// Casts and delegates to the enum overload, so an int outside 0 to 3 becomes Internal
        /// unless it equals ExternalCustom's value.
        /// </summary>
        public static SimulationMode GetSupportedMode(int mode)
        {
            return GetSupportedMode((SimulationMode)mode);
        }

        public static SimulationMode GetSupportedMode(SimulationMode mode)
        {
            // Tested before the range check so that ExternalCustom passes even if its numeric
            // value lies outside 0 to 3.
            if (mode == SimulationMode.ExternalCustom) return mode;
            // For example -1 or 7 maps to Internal, while 2 is returned unchanged.
            if ((int)mode < 0 || (int)mode > 3)
                return SimulationMode.Internal;
            return mode;
        }

        public static System.Drawing.Bitmap GetInternalPlayImage(SimulationWrapper wrapper)
        {
            // A null wrapper counts as GPU off, and the same holds for every GPU-dependent helper
            // below.
            return wrapper != null && wrapper.UseGpuAcceleration
                ? Properties.Resources.PlayGpuRibbonImage
                : Properties.Resources.PlayRibbonImage;
        }

        public static System.Drawing.Bitmap GetInternalStopImage(SimulationWrapper wrapper)
        {
            return wrapper != null && wrapper.UseGpuAcceleration
                ? Properties.Resources.StopGpuRibbonImage
                : Properties.Resources.StopRibbonImage;
        }

        public static System.Drawing.Bitmap GetExternalLaunchImage(SimulationWrapper wrapper)
        {
            return wrapper != null && wrapper.UseGpuAcceleration
                ? Properties.Resources.ExternalSimulation32x32GPU
                : Properties.Resources.ExternalSimulation32x32;
        }

        public static string GetInternalSimulationHint(SimulationWrapper wrapper)
        {
            // The GPU hint is two resource strings joined by a newline; the non-GPU hint is a
            // single string.
            return wrapper != null && wrapper.UseGpuAcceleration
                ? Properties.Resources.GpuAccelerationInternalSimulationHintFirstLine + "\n" + Properties.Resources.GpuAccelerationHintDetails
                : Properties.Resources.PlayHint;
        }

        public static string GetExternalGpuStatusText(SimulationWrapper wrapper)
        {
            // GetGpuDeviceText enumerates the devices again, so each call to this method runs a
            // new WMI query.
            return wrapper != null && wrapper.UseGpuAcceleration
                ? string.Format(Properties.Resources.GpuAccelerationEnabledStatusText, GetGpuDeviceText(wrapper.GpuAccelerationDeviceIndex))
                : Properties.Resources.GpuAccelerationDisabledStatusText;
        }

        /// <summary>
        /// Returns a list that is never empty: WMI entries when any were read, else one placeholder
        /// per CUDA device, else a single placeholder for index 0.
        /// </summary>
        public static List<string> GetGpuDeviceItems()
        {
            var items = new List<string>();

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                {
                    foreach (ManagementObject gpu in searcher.Get())
                    {
                        string name = GetManagementString(gpu, "Name", Properties.Resources.GpuDeviceDefaultName);
                        string driverVersion = GetManagementString(gpu, "DriverVersion", "");
                        string videoProcessor = GetManagementString(gpu, "VideoProcessor", "");
                        string memory = GetAdapterRamText(gpu);
                        string detail = "";
                        // The video processor is appended only when it differs from the name, so a
                        // name is not repeated. Memory and driver parts follow in that order.
                        if (!string.IsNullOrWhiteSpace(videoProcessor) && videoProcessor != name) detail += " - " + videoProcessor;
                        if (!string.IsNullOrWhiteSpace(memory)) detail += " - " + memory;
                        if (!string.IsNullOrWhiteSpace(driverVersion)) detail += string.Format(Properties.Resources.GpuDeviceDriverFormat, driverVersion);
                        items.Add(name + detail);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. Entries added before the failure are kept and
                // returned if there are any.
                Logger.Warning(null, "Cant read VideoController information (no GPU info): " + ex.Message);
            }

            if (items.Count > 0) return items;

            int deviceCount = GetCudaDeviceCount();
            // A zero or negative count, which includes a failed CUDA query, still yields one
            // placeholder entry.
            if (deviceCount <= 0) deviceCount = 1;
            for (int i = 0; i < deviceCount; i++)
                items.Add(string.Format(Properties.Resources.GpuDeviceFallbackFormat, i));
            return items;
        }

        public static string GetGpuDeviceText(int deviceIndex)
        {
            var devices = GetGpuDeviceItems();
            // List positions act as device indices. An out-of-range index, such as -1, is
            // formatted into the fallback text instead of throwing.
            if (deviceIndex >= 0 && deviceIndex < devices.Count) return devices[deviceIndex];
            return string.Format(Properties.Resources.GpuDeviceFallbackFormat, deviceIndex);
        }

        private static int GetCudaDeviceCount()
        {
            try
            {
                // Looked up by reflection so that a missing method yields 0 instead of an
                // exception.
                var method = typeof(agxUtil.agxUtilSWIG).GetMethod("getNumCudaEnabledDevices", new Type[] { typeof(bool) });
                if (method == null) return 0;
                // Static call (null target) with the single bool argument false.
                object result = method.Invoke(null, new object[] { false });
                // A result that is not an int falls through to the return of 0.
                if (result is int) return (int)result;
            }
            catch (Exception ex)
            {
                Logger.Warning(null, "Failed to query CUDA device count: " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Null, whitespace-only or unreadable properties all give the caller's fallback.
        /// </summary>
        private static string GetManagementString(ManagementObject gpu, string propertyName, string fallback)
        {
            try
            {
                object value = gpu[propertyName];
                if (value == null) return fallback;
                string text = value.ToString();
                return string.IsNullOrWhiteSpace(text) ? fallback : text;
            }
            catch
            {
                return fallback;
            }
        }

        private static string GetAdapterRamText(ManagementObject gpu)
        {
            try
            {
                object value = gpu["AdapterRAM"];
                if (value == null) return "";
                // Convert.ToUInt64 throws on a negative value; the catch below turns that into an
                // empty string.
                ulong memory = Convert.ToUInt64(value);
                // A zero size yields an empty string, so GetGpuDeviceItems adds no memory part.
                if (memory == 0) return "";
                // Integer division truncates to whole MB. For example 4294967296 bytes gives "4096
                // MB", and a non-zero size under 1048576 bytes gives "0 MB".
                return (memory / 1024 / 1024).ToString() + " MB";
            }
            catch (Exception ex)
            {
                Logger.Warning(null, "Failed to query Adapter RAM: " + ex.Message);
                return "";
            }
        }
    }

    public class CreateConstraintFromSelectionCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// Constraint type code handed to ConstraintWrapper.Create. The subclasses pass 0 for
        /// hinge, 1 for prismatic, 2 for cylindrical and 3 for lock.
        /// </summary>
        Int32 m_constraintType;

        public CreateConstraintFromSelectionCapsule(Int32 constraintType, String commandName, Func<String> text, System.Drawing.Image image, Func<String> hint)
          : base(commandName, text, image, hint)
        {
            m_constraintType = constraintType;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;
            // Enabled only with an active window and an activated current simulation. The command
            // never shows as checked.
            command.IsEnabled = activeWindow != null && SimulationController.IsCurrentActivated();
            command.IsChecked = false;
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController == null) return;
            // Loaded once and shared by every constraint created in this run, each of which is
            // added to it.
            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
            if (DetectConstraintsMenu.CurrentSelection != null)
            {
                foreach (DetectConstraintsCapsule.AxisInformation axisInformation in DetectConstraintsMenu.CurrentSelection)
                {
                    // Only the first solid of each side is used, and the entry is skipped when
                    // either one is no longer valid.
                    if (SpaceClaimUtils.IsValid(axisInformation.SolidA[0]) && SpaceClaimUtils.IsValid(axisInformation.SolidB[0]))
                    {
                        ConstraintWrapper constraintWrapper = ConstraintWrapper.Create(
                            axisInformation.SolidA[0],
                            axisInformation.SolidB[0],
                            m_constraintType,
                            simulationController,
                            dynamicsObjects);
                        if (constraintWrapper != null)
                        {
                            // The old constraint is deleted only after the new one was created, so
                            // a failed Create leaves the previous constraint in place.
                            if (SpaceClaimUtils.IsValid(axisInformation.Constraint))
                                axisInformation.Constraint.Delete();
                            // The entry now points at the new constraint, so running the command
                            // again replaces this one.
                            axisInformation.Constraint = constraintWrapper.Subject;
                            dynamicsObjects.AddConstraint(constraintWrapper);
                        }
                    }
                }
            }

            // Runs even when the selection is null or nothing was created.
            DetectConstraintsMenu.UpdateAllWindows();
        }
    }

    #region CreateHingeFromSelectionCapsule

    public class CreateHingeFromSelectionCapsule : CreateConstraintFromSelectionCapsule
    {
        public const String CommandName = "SelsaTo.DetectConstraints.CreateHingeFromSelection";

        /// <summary>
        /// Type code 0 with the hinge text, image and hint.
        /// </summary>
        public CreateHingeFromSelectionCapsule() : base(0, CommandName, () => Properties.Resources.CreateHingeText, Properties.Resources.Hinge48x48Image, () => Properties.Resources.CreateHingeHint)
        {
        }
    }

    #endregion

    #region CreatePrismaticFromSelectionCapsule

    public class CreatePrismaticFromSelectionCapsule : CreateConstraintFromSelectionCapsule
    {
        public const String CommandName = "SelsaTo.DetectConstraints.CreatePrismaticFromSelection";

        /// <summary>
        /// Type code 1 with the prismatic text, image and hint.
        /// </summary>
        public CreatePrismaticFromSelectionCapsule() : base(1, CommandName, () => Properties.Resources.CreatePrismaticText, Properties.Resources.Prismatic48x48Image, () => Properties.Resources.CreatePrismaticHint)
        {
        }
    }

    #endregion

    #region CreateCylindricalFromSelectionCapsule

    public class CreateCylindricalFromSelectionCapsule : CreateConstraintFromSelectionCapsule
    {
        public const String CommandName = "SelsaTo.DetectConstraints.CreateCylindricalFromSelection";

        /// <summary>
        /// Type code 2 with the cylindrical text, image and hint.
        /// </summary>
        public CreateCylindricalFromSelectionCapsule() : base(2, CommandName, () => Properties.Resources.CreateCylindricalText, Properties.Resources.Cylindrical48x48Image, () => Properties.Resources.CreateCylindricalHint)
        {
        }
    }

    #endregion

    #region CreateLockJointFromSelectionCapsule

    public class CreateLockJointFromSelectionCapsule : CreateConstraintFromSelectionCapsule
    {
        public const String CommandName = "SelsaTo.DetectConstraints.CreateLockJointFromSelection";

        /// <summary>
        /// Type code 3 with the lock joint text, image and hint.
        /// </summary>
        public CreateLockJointFromSelectionCapsule() : base(3, CommandName, () => Properties.Resources.CreateLockJointText, Properties.Resources.Lock48x48Image, () => Properties.Resources.CreateLockJointHint)
        {
        }
    }

    #endregion
}
