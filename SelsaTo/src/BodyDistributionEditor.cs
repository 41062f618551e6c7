/*
 * A Windows Forms control that hosts a WPF body distribution editor inside an element host and
 * forwards data to it through SetFromData. It tracks the Ctrl, Alt and Shift keys itself from its
 * own KeyDown and KeyUp events. On a non-modifier key press it combines those flags with the key
 * and runs any Command bound to the result. A static accessor keeps one shared editor, building it
 * from the active simulation's dynamics objects when none exists or the previous one was disposed.
 * The host follows the control's size, and saved bounds from ApplicationValues replace the default
 * 800 by 600 size when they are all positive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms.Integration;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
    public class BodyDistributionEditor : Control
    {
        /// <summary>
        /// Shared instance returned by GetBodyDistributionEditor; it is replaced only when it is
        /// null or disposed.
        /// </summary>
        private static BodyDistributionEditor m_activeBodyDistributionEditor;

        private ElementHost m_ctrlHost;

        private BodyDistributionEditorWPF m_bodyDistributionEditorWPF;

        private PanelTab m_tab;

        /// <summary>
        /// Set and cleared by ToggleAlternateKeys, reset together on LostFocus, and OR-ed into the
        /// key code by BodyDistributionEditor_KeyDown.
        /// </summary>
        private bool m_ctrlHeld;

        private bool m_altHeld;

        private bool m_shiftHeld;

        private IContainer components;

        [DllImport("user32.dll", EntryPoint = "GetFocus")]
        private static extern IntPtr GetFocus();

        public BodyDistributionEditor(SimulationController controller, DynamicsObjects dos)
        {
            InitializeComponent();
            m_ctrlHost = new DynamicsElementHost();
            // The WPF child receives this control and the dynamics objects before the host shows
            // it.
            m_bodyDistributionEditorWPF = new BodyDistributionEditorWPF(this, dos);
            m_ctrlHost.Child = m_bodyDistributionEditorWPF;
            m_ctrlHost.Size = new Size(800, 600);
            Size = new Size(800, 600);
            SizeChanged += new EventHandler(SequenceEditor_SizeChanged);
            LostFocus += new EventHandler(BodyDistributionEditor_LostFocus);
            base.KeyDown += new KeyEventHandler(BodyDistributionEditor_KeyDown);
            base.KeyUp += new KeyEventHandler(BodyDistributionEditor_KeyUp);
            m_ctrlHost.KeyPress += new KeyPressEventHandler(m_ctrlHost_KeyPress);
            m_ctrlHost.KeyDown += new KeyEventHandler(m_ctrlHost_KeyDown);
            m_ctrlHost.KeyUp += new KeyEventHandler(m_ctrlHost_KeyUp);
            SetChildSize();
            base.Controls.Add(m_ctrlHost);
            base.Text = SelsaTo.Properties.Resources.SequenceEditorText;
            System.Drawing.Rectangle? sequenceEditorSize = ApplicationValues.SequenceEditorSize;
            if (sequenceEditorSize.HasValue)
            {
                // Saved bounds apply only when all four values are positive; with X = 0, the
                // control keeps its default location and its 800 by 600 size.
                if (sequenceEditorSize.Value.X > 0 && sequenceEditorSize.Value.Y > 0 && sequenceEditorSize.Value.Width > 0 && sequenceEditorSize.Value.Height > 0)
                {
                    base.Location = new System.Drawing.Point(sequenceEditorSize.Value.X, sequenceEditorSize.Value.Y);
                    base.Size = new Size(sequenceEditorSize.Value.Width, sequenceEditorSize.Value.Height);
                }
            }
        }

        private void m_ctrlHost_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void m_ctrlHost_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void m_ctrlHost_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        public void SetFromData(SimulationController controller, DynamicsObjects dos)
        {
            m_bodyDistributionEditorWPF.SetFromData(controller, dos);
        }

        /// <summary>
        /// Returns true and records the state when the key is Ctrl (ControlKey), Alt (Menu) or
        /// Shift (ShiftKey); any other key returns false and leaves all three flags unchanged.
        /// </summary>
        private bool ToggleAlternateKeys(System.Windows.Forms.Keys keys, bool state)
        {
            if (keys == System.Windows.Forms.Keys.ControlKey)
            {
                m_ctrlHeld = state;
                return true;
            }

            if (keys == System.Windows.Forms.Keys.Menu)
            {
                m_altHeld = state;
                return true;
            }

            if (keys != System.Windows.Forms.Keys.ShiftKey)
            {
                return false;
            }

            m_shiftHeld = state;
            return true;
        }

        private void BodyDistributionEditor_LostFocus(object sender, System.EventArgs e)
        {
            // Clears every flag so that a modifier released while focus is elsewhere is not
            // treated as still held.
            m_ctrlHeld = (m_altHeld = (m_shiftHeld = false));
        }

        public void BodyDistributionEditor_KeyUp(object sender, KeyEventArgs e)
        {
            ToggleAlternateKeys(e.KeyCode, state: false);
        }

        public void BodyDistributionEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // A modifier press only updates its flag and never looks up a command by itself.
            if (ToggleAlternateKeys(e.KeyCode, state: true))
            {
                return;
            }

            // Example: with Ctrl held, pressing S builds S | Control, and that combined value is
            // what Command.GetCommand is asked for.
            System.Windows.Forms.Keys keys = e.KeyCode;
            if (m_ctrlHeld)
            {
                keys |= System.Windows.Forms.Keys.Control;
            }

            if (m_altHeld)
            {
                keys |= Keys.Alt;
            }

            if (m_shiftHeld)
            {
                keys |= System.Windows.Forms.Keys.Shift;
            }

            Command command = Command.GetCommand(keys);
            // The event is marked handled only when a command matched and ran; otherwise the key
            // passes on.
            if (command != null)
            {
                command.Execute();
                e.Handled = true;
            }
        }

        private void SetChildSize()
        {
            int width = Size.Width - 15;
            int num = Size.Height - 37 - 0;
            if (num < 0)
            {
                num = 0;
            }

            // The host and the WPF element both take the control's full current size.
            m_ctrlHost.Size = Size;
            m_bodyDistributionEditorWPF.RenderSize = new System.Windows.Size(Size.Width, Size.Height);
        }

        private void SequenceEditor_SizeChanged(object sender, System.EventArgs e)
        {
            SetChildSize();
        }

        public bool InteractionEnabled
        {
            get
            {
                SimulationController activeSimulationOrNull = SimulationController.ActiveSimulationOrNull;
                // Interaction is allowed only when an active simulation exists and is not running.
                return activeSimulationOrNull != null && !activeSimulationOrNull.IsRunning;
            }
        }

        public PanelTab Tab
        {
            get
            {
                return m_tab;
            }
            set
            {
                m_tab = value;
            }
        }

        /// <summary>
        /// Returns the shared editor, creating a new one only when HasBodyDistributionEditor
        /// reports none.
        /// </summary>
        public static BodyDistributionEditor GetBodyDistributionEditor()
        {
            if (!HasBodyDistributionEditor())
            {
                SimulationController activeSimulationOrNull = SimulationController.ActiveSimulationOrNull;
                // With no active simulation, the editor is built with a null controller and null
                // dynamics objects.
                DynamicsObjects dos = null;
                if (activeSimulationOrNull != null)
                {
                    dos = StructureUtils.LoadDynamicsObjects(activeSimulationOrNull.Document);
                }

                m_activeBodyDistributionEditor = new BodyDistributionEditor(activeSimulationOrNull, dos);
            }

            return m_activeBodyDistributionEditor;
        }

        public static bool HasBodyDistributionEditor()
        {
            // A disposed instance counts as absent, so the next GetBodyDistributionEditor call
            // builds a new one.
            if (m_activeBodyDistributionEditor != null)
            {
                return !m_activeBodyDistributionEditor.IsDisposed;
            }

            return false;
        }
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on explicit disposal, before the base
            // control releases its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "BodyDistributionEditor";
            ResumeLayout(false);
        }
    }
}
