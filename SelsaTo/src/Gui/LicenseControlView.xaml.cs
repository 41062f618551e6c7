/*
 * Hosts a WPF license panel inside a Windows Forms ElementHost and keeps the host's height in step
 * with three expanders. The constructor looks up the named expanders after InitializeComponent has
 * created them and gives each one the host. Each FormExpander then grows or shrinks the host by
 * its own height change, in device pixels, whenever it is re-measured.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;

namespace SelsaTo.Gui
{
    /// <summary>
    ///     Interaction logic for LicenseControlView.xaml
    /// </summary>
    public partial class LicenseControlView : UserControl
    {
        ElementHost elementHost;

        public LicenseControlView(ElementHost elementHost)
        {
            this.elementHost = elementHost;
            InitializeComponent();
            // Throws if a named element is missing or is not a FormExpander.
            var expanderMsd = this.FindName("ExpanderLegacyLicense") as FormExpander;
            if (expanderMsd == null)
                throw new ArgumentNullException("Can't find custom expander class in xaml file.");
            expanderMsd.Host = elementHost;
            expanderMsd = this.FindName("ExpanderModules") as FormExpander;
            if (expanderMsd == null)
                throw new ArgumentNullException("Can't find custom expander class in xaml file.");
            expanderMsd.Host = elementHost;
            expanderMsd = this.FindName("ExpanderFloatingLicense") as FormExpander;
            if (expanderMsd == null)
                throw new ArgumentNullException("Can't find custom expander class in xaml file.");
            expanderMsd.Host = elementHost;
        }

        public double ScaleFactor
        {
            get
            {
                // Returns -1 when the device transform can't be read, for example before the
                // control is connected to a presentation source.
                try
                {
                    var m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                    return m.M11;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }
    }


    public class FormExpander : Expander
    {
        public System.Windows.Forms.Integration.ElementHost Host
        {
            get;
            set;
        }

        Size previousSize;
        public override void EndInit()
        {
            base.EndInit();
        }
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // A zero previous height only records a baseline, so the host is not resized.
            if (previousSize.Height == 0)
            {//first time. skip invoke to setter
                previousSize = size;
                return size;
            }
            double deltaHeight = size.Height - previousSize.Height;
            var source = PresentationSource.FromVisual(this);
            // Without a source, previousSize is left unchanged, so the height change accumulates
            // until a later measure can apply it.
            if (source == null || source.CompositionTarget == null)
                return size;
            previousSize = size;
            Matrix m = source.CompositionTarget.TransformToDevice;
            var dpiW = m.M11;

            if (Host != null && Host.Visible && deltaHeight != 0)
            {
                // E.g. an expander growing by 50 units at scale 1.5 makes the host 75 pixels
                // taller; the cast truncates fractions.
                Host.Size = new System.Drawing.Size(Host.Size.Width,
                    Host.Size.Height + (int)(deltaHeight * dpiW));
            }
            return size;
        }
    }
}
