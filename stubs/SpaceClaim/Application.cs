// Stands in for the CAD host's API (SpaceClaim.Api.V251): the application, its windows, selection and tools, panel
// and window tabs holding their controls, registration of property displays, options pages and file handlers,
// status messages and animations; written from the add-in's callers only. The host's own licence check answers
// unlicensed; status messages, KeyShot and the main window are plain.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using Point = System.Drawing.Point;

namespace SpaceClaim.Api.V251
{
    /// <summary>
    /// Kinds of status messages.
    /// </summary>
    public enum StatusMessageType
    {
        /// <summary>Information.</summary>
        Information,
        /// <summary>A warning.</summary>
        Warning,
        /// <summary>An error.</summary>
        Error
    }

    /// <summary>
    /// Event data of a change of the session (a completed write block).
    /// </summary>
    public class SessionChangedEventArgs : EventArgs
    {
        /// <summary>The name of the change (the undo step).</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// The host application.
    /// </summary>
    public static class Application
    {
        private static readonly List<string> s_undoSteps = new List<string>();
        private static readonly List<PropertyDisplay> s_propertyDisplays = new List<PropertyDisplay>();
        private static readonly List<OptionsPage> s_optionsPages = new List<OptionsPage>();
        private static readonly List<object> s_fileHandlers = new List<object>();
        private static Form s_mainWindow;

        /// <summary>Raised after a write block changed the session.</summary>
        public static event EventHandler<SessionChangedEventArgs> SessionChanged;

        /// <summary>Raised after undo or redo.</summary>
        public static event EventHandler SessionRolled;

        /// <summary>Raised when the user has agreed to exit.</summary>
        public static event EventHandler<EventArgs> ExitAgreed;

        /// <summary>Raised while a context menu opens, so add-ins can add entries.</summary>
        public static event EventHandler<ContextMenuEventArgs> ContextMenuOpening;

        /// <summary>The main window, as an owner for dialogs: a hidden form.</summary>
        public static IWin32Window MainWindow => s_mainWindow ?? (s_mainWindow = new Form { ShowInTaskbar = false, Text = "Host" });

        /// <summary>The undo steps, most recent first.</summary>
        public static IList<string> UndoSteps => s_undoSteps.AsReadOnly();

        /// <summary>Registers a File > Save As handler.</summary>
        public static void AddFileHandler(FileSaveHandler handler)
        {
            s_fileHandlers.Add(handler ?? throw new ArgumentNullException(nameof(handler)));
        }

        /// <summary>Registers a File > Open handler.</summary>
        public static void AddFileHandler(FileOpenHandler handler)
        {
            s_fileHandlers.Add(handler ?? throw new ArgumentNullException(nameof(handler)));
        }

        /// <summary>Registers a property display.</summary>
        public static void AddPropertyDisplay(PropertyDisplay display)
        {
            s_propertyDisplays.Add(display ?? throw new ArgumentNullException(nameof(display)));
        }

        /// <summary>Registers an options page.</summary>
        public static void AddOptionsPage(OptionsPage page)
        {
            s_optionsPages.Add(page ?? throw new ArgumentNullException(nameof(page)));
        }

        /// <summary>Shows a status message; the task runs when the user clicks it (traced only here).</summary>
        public static void ReportStatus(string message, StatusMessageType type, Task task)
        {
            Trace.WriteLine(type + ": " + message);
        }

        /// <summary>The host's own licence check for a product: this stand-in holds no licences.</summary>
        public static bool CheckLicense(string product)
        {
            return false;
        }

        /// <summary>Opens a file in the KeyShot renderer; not available here.</summary>
        public static bool OpenInKeyShot(string path)
        {
            return false;
        }

        internal static void AddUndoStep(string text)
        {
            s_undoSteps.Insert(0, text);
        }

        internal static void OnSessionChanged(string name)
        {
            SessionChanged?.Invoke(null, new SessionChangedEventArgs { Name = name });
        }
    }

    /// <summary>
    /// Application options.
    /// </summary>
    public static class Options
    {
        /// <summary>Raised when the user interface language changed.</summary>
        public static event EventHandler<EventArgs> CultureChanged;
    }

    /// <summary>
    /// Miscellaneous services of the API.
    /// </summary>
    public static class Api
    {
        /// <summary>Asks the host to keep (or stop keeping) an object alive across changes; nothing is released here.</summary>
        public static void KeepAlive(object obj, bool keepAlive)
        {
        }
    }

    /// <summary>
    /// Progress shown in the status bar.
    /// </summary>
    public sealed class ProgressTracker : IDisposable
    {
        private ProgressTracker(int stepCount)
        {
            StepCount = stepCount;
        }

        /// <summary>Starts tracking the given number of steps; the delay (ms) is when the bar appears.</summary>
        public static ProgressTracker Create(int stepCount, int delay)
        {
            return new ProgressTracker(stepCount);
        }

        /// <summary>The number of steps.</summary>
        public int StepCount { get; }

        /// <summary>The steps done.</summary>
        public int Progress { get; set; }

        /// <summary>The message shown.</summary>
        public string Message { get; set; }

        /// <summary>Ends tracking.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The host's panels that hold panel tabs.
    /// </summary>
    public enum Panel
    {
        /// <summary>The bottom panel.</summary>
        Bottom,
        /// <summary>The command panel.</summary>
        CommandPanel,
        /// <summary>The structure panel.</summary>
        Explorer,
        /// <summary>The tool options panel.</summary>
        ToolProperties
    }

    /// <summary>
    /// A tab in one of the host's panels holding an add-in control.
    /// </summary>
    public sealed class PanelTab : IDeletable
    {
        private static readonly List<PanelTab> s_tabs = new List<PanelTab>();

        private PanelTab(Command command, Control control, Panel panel)
        {
            Command = command;
            Control = control;
            Panel = panel;
        }

        /// <summary>Adds a tab holding the control to the panel; the command gives its title.</summary>
        public static PanelTab Create(Command command, Control control, Panel panel)
        {
            var tab = new PanelTab(command, control ?? throw new ArgumentNullException(nameof(control)), panel);
            s_tabs.Add(tab);
            return tab;
        }

        /// <summary>The command giving the title.</summary>
        public Command Command { get; }

        /// <summary>The control.</summary>
        public Control Control { get; }

        /// <summary>The panel.</summary>
        public Panel Panel { get; }

        /// <summary>Whether the tab is the shown one of its panel.</summary>
        public bool IsActive { get; private set; }

        /// <summary>True once closed.</summary>
        public bool IsDeleted { get; private set; }

        /// <summary>Shows the tab in its panel.</summary>
        public void Activate()
        {
            foreach (PanelTab tab in s_tabs.Where(t => t.Panel == Panel))
            {
                tab.IsActive = tab == this;
            }
        }

        /// <summary>Removes the tab.</summary>
        public void Close()
        {
            IsDeleted = true;
            IsActive = false;
            s_tabs.Remove(this);
        }
    }

    /// <summary>
    /// A tab of the main window area: a document window or an add-in control.
    /// </summary>
    public sealed class WindowTab : IDeletable
    {
        private static readonly List<WindowTab> s_tabs = new List<WindowTab>();

        private WindowTab(Command command, Control control)
        {
            Command = command;
            Control = control;
        }

        /// <summary>Adds a tab holding the control; the command gives its title. The new tab becomes active.</summary>
        public static WindowTab Create(Command command, Control control)
        {
            var tab = new WindowTab(command, control ?? throw new ArgumentNullException(nameof(control)));
            s_tabs.Add(tab);
            tab.Activate();
            return tab;
        }

        /// <summary>The active tab, or null.</summary>
        public static WindowTab ActiveTab { get; private set; }

        /// <summary>The command giving the title.</summary>
        public Command Command { get; }

        /// <summary>The control.</summary>
        public Control Control { get; }

        /// <summary>True once closed.</summary>
        public bool IsDeleted { get; private set; }

        /// <summary>Raised when the tab has been closed.</summary>
        public event EventHandler Closed;

        /// <summary>Makes the tab the active one.</summary>
        public void Activate()
        {
            if (!IsDeleted)
            {
                ActiveTab = this;
            }
        }
    }

    /// <summary>
    /// Interaction modes a tool works in.
    /// </summary>
    public enum InteractionMode
    {
        /// <summary>3D solid mode.</summary>
        Solid,
        /// <summary>Section mode.</summary>
        Section,
        /// <summary>Sketch mode.</summary>
        Sketch
    }

    /// <summary>
    /// The selection state of a window.
    /// </summary>
    public sealed class InteractionContext
    {
        private ICollection<IDocObject> m_selection = new List<IDocObject>();

        internal InteractionContext(Window window)
        {
            Window = window;
        }

        /// <summary>The window.</summary>
        public Window Window { get; }

        /// <summary>The selected objects; setting it raises the selection events.</summary>
        public ICollection<IDocObject> Selection
        {
            get => m_selection.ToList().AsReadOnly();
            set
            {
                m_selection = (value ?? Enumerable.Empty<IDocObject>()).Where(o => o != null).Distinct().ToList();
                Window.OnSelectionChanged();
            }
        }

        /// <summary>The one selected object (null unless exactly one); setting it selects only that object.</summary>
        public IDocObject SingleSelection
        {
            get => m_selection.Count == 1 ? m_selection.First() : null;
            set => Selection = value == null ? new IDocObject[0] : new[] { value };
        }

        /// <summary>The secondary selection.</summary>
        public ICollection<IDocObject> SecondarySelection { get; set; } = new List<IDocObject>();

        /// <summary>The object under the cursor; setting it raises Window.WindowPreselectionChanged.</summary>
        public IDocObject Preselection
        {
            get => m_preselection;
            set
            {
                m_preselection = value;
                Window.OnPreselectionChanged();
            }
        }

        private IDocObject m_preselection;

        /// <summary>The point under the cursor on the preselected object, if any.</summary>
        public Geometry.Point? PreselectionPoint { get; }
    }

    /// <summary>
    /// A window showing a document.
    /// </summary>
    public sealed class Window : IDeletable, IAppearanceContext
    {
        private static readonly List<Window> s_windows = new List<Window>();
        private static Window s_activeWindow;

        private Window(Document document)
        {
            Document = document;
            ActiveContext = new InteractionContext(this);
        }

        /// <summary>Opens a window on the document and makes it the active one.</summary>
        public static Window Create(Document document)
        {
            var window = new Window(document ?? throw new ArgumentNullException(nameof(document)));
            s_windows.Add(window);
            ActiveWindow = window;
            return window;
        }

        /// <summary>Raised when another window became active.</summary>
        public static event EventHandler<EventArgs> ActiveWindowChanged;

        /// <summary>Raised when a window's selection changed.</summary>
        public static event EventHandler<SubjectEventArgs<Window>> WindowSelectionChanged;

        /// <summary>Raised when a window's preselection changed.</summary>
        public static event EventHandler<SubjectEventArgs<Window>> WindowPreselectionChanged;

        /// <summary>Raised when the user has agreed to close a window.</summary>
        public static event EventHandler<SubjectEventArgs<Window>> WindowCloseAgreed;

        /// <summary>Raised when this window's selection changed.</summary>
        public event EventHandler<EventArgs> SelectionChanged;

        /// <summary>The active window, or null; setting it raises ActiveWindowChanged.</summary>
        public static Window ActiveWindow
        {
            get => s_activeWindow;
            set
            {
                if (value == s_activeWindow || (value != null && value.IsDeleted))
                {
                    return;
                }
                s_activeWindow = value;
                ActiveWindowChanged?.Invoke(value, EventArgs.Empty);
            }
        }

        /// <summary>The open windows.</summary>
        public static IList<Window> AllWindows => s_windows.AsReadOnly();

        /// <summary>The open windows on the document.</summary>
        public static IList<Window> GetWindows(Document document)
        {
            return s_windows.Where(w => w.Document == document).ToList().AsReadOnly();
        }

        /// <summary>The document.</summary>
        public Document Document { get; }

        /// <summary>The selection state.</summary>
        public InteractionContext ActiveContext { get; }

        /// <summary>The tool in use, or null for plain selection.</summary>
        public Tool ActiveTool { get; private set; }

        /// <summary>The document's units.</summary>
        public Units Units => Document.Units;

        /// <summary>The view orientation.</summary>
        public Matrix Projection { get; } = Matrix.Identity;

        /// <summary>True once closed.</summary>
        public bool IsDeleted { get; private set; }

        /// <summary>Starts a tool in the window (null ends the current one).</summary>
        public void SetTool(Tool tool)
        {
            Tool old = ActiveTool;
            ActiveTool = null;
            old?.Disable();
            if (tool != null)
            {
                ActiveTool = tool;
                tool.Start(this);
            }
        }

        /// <summary>Closes the window, raising WindowCloseAgreed.</summary>
        public void Close()
        {
            if (IsDeleted)
            {
                return;
            }
            WindowCloseAgreed?.Invoke(this, new SubjectEventArgs<Window>(this));
            SetTool(null);
            IsDeleted = true;
            s_windows.Remove(this);
            if (s_activeWindow == this)
            {
                s_activeWindow = null;
                ActiveWindow = s_windows.LastOrDefault();
                if (s_activeWindow == null)
                {
                    ActiveWindowChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            WindowSelectionChanged?.Invoke(this, new SubjectEventArgs<Window>(this));
        }

        internal void OnPreselectionChanged()
        {
            WindowPreselectionChanged?.Invoke(this, new SubjectEventArgs<Window>(this));
        }
    }

    /// <summary>
    /// The base of add-in tools: the host calls the overridable methods on input.
    /// </summary>
    public abstract class Tool
    {
        /// <summary>Creates a tool for the given interaction modes.</summary>
        protected Tool(params InteractionMode[] modes)
        {
            Modes = modes;
        }

        /// <summary>The interaction modes the tool works in.</summary>
        public IList<InteractionMode> Modes { get; }

        /// <summary>The window the tool runs in (null until started).</summary>
        public Window Window { get; private set; }

        /// <summary>The window's selection state.</summary>
        public InteractionContext InteractionContext => Window?.ActiveContext;

        /// <summary>The tool's own graphic.</summary>
        public Graphic Rendering { get; set; }

        /// <summary>The kinds of objects the tool lets the user select.</summary>
        public ICollection<Type> SelectionTypes { get; set; }

        /// <summary>The status bar text while the tool runs.</summary>
        public string StatusText { get; set; }

        /// <summary>The tool guide buttons.</summary>
        public ToolGuideLayout ToolGuideLayout { get; private set; }

        /// <summary>The ribbon XML of the tool's options panel.</summary>
        public virtual string OptionsXml => null;

        /// <summary>Sets the tool guide buttons.</summary>
        protected void SetToolGuideLayout(ToolGuideLayout layout)
        {
            ToolGuideLayout = layout;
        }

        /// <summary>Ends the tool.</summary>
        public void Close()
        {
            if (Window != null && Window.ActiveTool == this)
            {
                Window.SetTool(null);
            }
        }

        internal void Start(Window window)
        {
            Window = window;
            OnInitialize();
            OnEnable(true);
        }

        internal void Disable()
        {
            OnEnable(false);
        }

        /// <summary>Called when the tool starts.</summary>
        protected virtual void OnInitialize()
        {
        }

        /// <summary>Called when the tool is enabled or disabled.</summary>
        protected virtual void OnEnable(bool enable)
        {
        }

        /// <summary>Lets the tool change what the user is about to select.</summary>
        protected virtual IDocObject AdjustSelection(IDocObject docObject)
        {
            return docObject;
        }

        /// <summary>A mouse button went down; true when handled.</summary>
        protected virtual bool OnMouseDown(Point cursorPos, Line cursorRay, MouseButtons button)
        {
            return false;
        }

        /// <summary>The mouse moved; true when handled.</summary>
        protected virtual bool OnMouseMove(Point cursorPos, Line cursorRay, MouseButtons button)
        {
            return false;
        }

        /// <summary>The wheel turned; true when handled.</summary>
        protected virtual bool OnMouseWheel(Point cursorPos, int delta)
        {
            return false;
        }

        /// <summary>A click; true when handled.</summary>
        protected virtual bool OnClickEvent(Point cursorPos, Line cursorRay)
        {
            return false;
        }

        /// <summary>A drag may start; true when the tool drags.</summary>
        protected virtual bool OnDragStart(Point cursorPos, Line cursorRay)
        {
            return false;
        }

        /// <summary>A drag event; true when handled.</summary>
        protected virtual bool OnDragEvent(Point cursorPos, Line cursorRay)
        {
            return false;
        }

        /// <summary>The drag moved.</summary>
        protected virtual void OnDragMove(Point cursorPos, Line cursorRay)
        {
        }

        /// <summary>The drag ended.</summary>
        protected virtual void OnDragEnd(Point cursorPos, Line cursorRay)
        {
        }

        /// <summary>The drag was cancelled.</summary>
        protected virtual void OnDragCancel()
        {
        }

        /// <summary>A key went down; true when handled.</summary>
        protected virtual bool OnKeyDown(Keys modifiers, Keys code)
        {
            return false;
        }

        /// <summary>A key went up; true when handled.</summary>
        protected virtual bool OnKeyUp(Keys modifiers, Keys code)
        {
            return false;
        }

        /// <summary>Escape was pressed; true when handled.</summary>
        protected virtual bool OnEscape()
        {
            return false;
        }
    }

    /// <summary>
    /// What a property editor control is shown for.
    /// </summary>
    public interface IPropertyEditorContext
    {
    }

    /// <summary>
    /// A property shown in the host's property grid.
    /// </summary>
    public abstract class PropertyDisplay
    {
        /// <summary>Creates a property in a category.</summary>
        protected PropertyDisplay(string category, string name)
        {
            Category = category;
            Name = name;
        }

        /// <summary>The category.</summary>
        public string Category { get; protected set; }

        /// <summary>The name.</summary>
        public string Name { get; protected set; }

        /// <summary>The value shown for the object, or null when the property does not apply.</summary>
        public abstract string GetValue(IDocObject obj);
    }

    /// <summary>
    /// A property edited as text or picked from allowable values.
    /// </summary>
    public abstract class SimplePropertyDisplay : PropertyDisplay
    {
        /// <summary>Creates a property in a category.</summary>
        protected SimplePropertyDisplay(string category, string name)
            : base(category, name)
        {
        }

        /// <summary>The values offered in a list, or null for free text.</summary>
        public virtual ICollection<string> AllowableValues => null;

        /// <summary>Sets the value entered for the object; true when accepted.</summary>
        public abstract bool SetValue(IDocObject obj, string value);
    }

    /// <summary>
    /// A property that cannot be edited.
    /// </summary>
    public abstract class ReadOnlyPropertyDisplay : PropertyDisplay
    {
        /// <summary>Creates a property in a category.</summary>
        protected ReadOnlyPropertyDisplay(string category, string name)
            : base(category, name)
        {
        }
    }

    /// <summary>
    /// A property edited with an add-in control.
    /// </summary>
    public abstract class AdvancedPropertyDisplay : PropertyDisplay
    {
        /// <summary>Creates a property in a category.</summary>
        protected AdvancedPropertyDisplay(string category, string name)
            : base(category, name)
        {
        }

        /// <summary>Sets the value entered for the object; true when accepted.</summary>
        public abstract bool SetValue(IDocObject obj, string value);

        /// <summary>The control that edits the property.</summary>
        public abstract Control GetEditorControl(IPropertyEditorContext context);
    }

    /// <summary>
    /// A page of the host's options dialog.
    /// </summary>
    public abstract class OptionsPage
    {
        /// <summary>The command giving the page's title and image.</summary>
        public abstract Command Command { get; }

        /// <summary>Creates the page's control.</summary>
        public abstract Control CreateControl();

        /// <summary>Fills the control when the dialog opens.</summary>
        public virtual void OnLoad(Control control)
        {
        }

        /// <summary>Stores the control's values when the dialog is confirmed.</summary>
        public virtual void OnSave(Control control)
        {
        }
    }

    /// <summary>
    /// A File > Save As format.
    /// </summary>
    public abstract class FileSaveHandler
    {
        /// <summary>Creates a format with its name and file extension.</summary>
        protected FileSaveHandler(string formatName, string extension)
        {
            FormatName = formatName;
            Extension = extension;
        }

        /// <summary>The format's name.</summary>
        public string FormatName { get; }

        /// <summary>The file extension.</summary>
        public string Extension { get; }

        /// <summary>Saves the active document to the path.</summary>
        public abstract void SaveFile(string path);
    }

    /// <summary>
    /// A File > Open format.
    /// </summary>
    public abstract class FileOpenHandler
    {
    }

    /// <summary>
    /// Event data of a finished animation.
    /// </summary>
    public sealed class AnimationCompletedEventArgs : EventArgs
    {
        internal AnimationCompletedEventArgs(bool wasStopped)
        {
            WasStopped = wasStopped;
        }

        /// <summary>True when Animation.Stop ended it.</summary>
        public bool WasStopped { get; }
    }

    /// <summary>
    /// Computes animation frames; the host calls Advance once per frame while animating.
    /// </summary>
    public abstract class Animator
    {
        /// <summary>Computes the frame and returns the next frame number; a number not above the frame ends the animation.</summary>
        public abstract int Advance(int frame);

        /// <summary>Called when the animation has ended.</summary>
        protected virtual void OnCompleted(AnimationCompletedEventArgs args)
        {
        }

        internal void Complete(bool wasStopped)
        {
            OnCompleted(new AnimationCompletedEventArgs(wasStopped));
        }
    }

    /// <summary>
    /// Runs one animation at a time; the host steps it frame by frame (Step).
    /// </summary>
    public static class Animation
    {
        private static Animator s_animator;
        private static int s_frame;

        /// <summary>True while an animation runs.</summary>
        public static bool IsAnimating => s_animator != null;

        /// <summary>The text shown while animating.</summary>
        public static string Text { get; private set; }

        /// <summary>The commands the user may run while animating.</summary>
        public static IList<Command> AllowedCommands { get; private set; } = new Command[0];

        /// <summary>Starts an animation (ending a running one first).</summary>
        public static void Start(string text, Animator animator, params Command[] allowedCommands)
        {
            Stop();
            Text = text;
            AllowedCommands = (allowedCommands ?? new Command[0]).ToList().AsReadOnly();
            s_frame = 1;
            s_animator = animator ?? throw new ArgumentNullException(nameof(animator));
        }

        /// <summary>Ends the running animation.</summary>
        public static void Stop()
        {
            Animator animator = s_animator;
            if (animator != null)
            {
                s_animator = null;
                animator.Complete(true);
            }
        }
    }

    /// <summary>
    /// Applies changes made during an animation; consecutive applies share one undo step.
    /// </summary>
    public abstract class ApplyLoop
    {
        /// <summary>Creates the loop with the text of its undo step.</summary>
        protected ApplyLoop(string text)
        {
            Text = text;
        }

        /// <summary>The text of the undo step.</summary>
        public string Text { get; }

        /// <summary>Runs OnApply in a write block, appending to the loop's undo step when it is the latest one.</summary>
        public bool Apply()
        {
            bool result = false;
            if (Application.UndoSteps.FirstOrDefault() == Text)
            {
                WriteBlock.AppendTask(new Task(() => result = OnApply()));
            }
            else
            {
                WriteBlock.ExecuteTask(Text, new Task(() => result = OnApply()));
            }
            return result;
        }

        /// <summary>Applies the changes; true on success.</summary>
        protected abstract bool OnApply();
    }
}
