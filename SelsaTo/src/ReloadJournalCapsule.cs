/*
 * Reloads the active simulation's journal from its journal path while keeping the playback
 * position. The command is enabled only while the active simulation is simulating. Execution
 * returns silently without an active window, document or simulation, and logs a user error when
 * CEF is not initialized. Otherwise it ends playback, loads the journal again and jumps back to
 * the frame that was current.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251.Geometry;
using Clip = System.Windows.Clipboard;
using Font = System.Drawing.Font;
using Window = SpaceClaim.Api.V251.Window;
using Path = System.IO.Path;
using Directory = System.IO.Directory;

using Keys = System.Windows.Forms.Keys;
using SelsaTo.TimelineControlImp;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using ControlDrawing = System.Drawing.Drawing2D;

using Command = SpaceClaim.Api.V251.Command;
using MathNet.Numerics.LinearAlgebra.Factorization;

#endregion



namespace SelsaTo
{
    class ReloadJournalCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ReloadJournal";
        public ReloadJournalCapsule()
            : base(CommandName, () => "Reload Journal",
                  Properties.Resources.PlotImage, () => "")
        {

        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            var simulationController = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = simulationController != null && simulationController.IsSimulating;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            var w = Window.ActiveWindow;
            if (w == null || w.Document == null) { return; }
            Document doc = w.Document;

            if (!SelsaToPlugin.IsCefInitialized)
            {
                Logger.ErrorUser(doc, Properties.Resources.PlotFailToStart);
                return;
            }
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController == null) { return; }

            // Built from the simulation's own document rather than the window's, and the same
            // instance is passed to both EndPlayback and LoadJournal.
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(simulationController.Document);
            string path = simulationController.JournalPath;

            // Must be read before EndPlayback and LoadJournal so JumpToFrame can restore this
            // position once the journal is reloaded.
            ulong currentFrame = simulationController.CurrentFrame;
            simulationController.EndPlayback(dos);

            simulationController.LoadJournal(path, dos);

            simulationController.JumpToFrame(currentFrame, true, true, true);
        }

        private void plot_Activated(object sender, EventArgs e)
        {
            (sender as PlotForm).BringToFront();
        }
    }
}
