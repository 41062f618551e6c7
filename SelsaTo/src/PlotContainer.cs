using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using Xilium.CefGlue.WindowsForms;

namespace SelsaTo
{
    /// <summary>
    /// The plot tab of one document: an embedded browser showing the page that the simulation's
    /// web plot serves on a local port. All documents share one window tab and its command; the
    /// tab shows the plots of the document it was opened for.
    /// </summary>
    public class PlotContainer
    {
        private static PlotWindowTabHandler s_tabHandler;

        /// <summary>
        /// The container whose plots the window tab shows.
        /// </summary>
        private static PlotContainer s_shownContainer;

        private readonly Document m_document;
        private CefWebBrowser m_browser;

        public PlotContainer(Document document)
        {
            m_document = document;
        }

        /// <summary>
        /// The command of the plot window tab.
        /// </summary>
        public static Command Command
        {
            get { return TabHandler.Command; }
        }

        private static PlotWindowTabHandler TabHandler
        {
            get
            {
                if (s_tabHandler == null)
                {
                    s_tabHandler = new PlotWindowTabHandler();
                }
                return s_tabHandler;
            }
        }

        /// <summary>
        /// Opens the plot tab with the plots of this document, or brings it to the front.
        /// </summary>
        public void Open(SimulationController simulationController)
        {
            s_shownContainer = this;
            TabHandler.OpenOrActivate(simulationController);
        }

        /// <summary>
        /// True while the plot tab is open on this document.
        /// </summary>
        public bool IsTabValid()
        {
            return s_shownContainer == this && TabHandler.IsTabValid();
        }

        /// <summary>
        /// Opens the browser's developer tools for the plot page.
        /// </summary>
        public void ShowDevTools()
        {
            m_browser?.ShowDevTools();
        }

        /// <summary>
        /// Called when the simulation got a new web plot: the page is loaded from its port.
        /// </summary>
        public void ChangePorts()
        {
            if (m_browser == null)
            {
                return;
            }
            string url = Url;
            if (url != null)
            {
                m_browser.Navigate(url);
            }
        }

        /// <summary>
        /// The address of the plot page, or null while the simulation has no web plot.
        /// </summary>
        private string Url
        {
            get
            {
                SimulationController simulationController = StructureUtils.TryGetSimulationController(m_document);
                if (simulationController == null || simulationController.SimulationData.WebPlot == null)
                {
                    return null;
                }
                return "http://localhost:" + simulationController.SimulationData.WebPlot.getPort() + "/";
            }
        }

        /// <summary>
        /// The browser, or a message when the embedded browser could not be started.
        /// </summary>
        private Control CreateView()
        {
            if (!SelsaToPlugin.IsCefInitialized)
            {
                return new Label { Text = Resources.PlotFailToStart, Dock = DockStyle.Fill };
            }
            m_browser = new CefWebBrowser { Dock = DockStyle.Fill, StartUrl = Url ?? "about:blank" };
            return m_browser;
        }

        /// <summary>
        /// The shared window tab; its content is the view of the shown container.
        /// </summary>
        private class PlotWindowTabHandler : DynamicsWindowTabHandler
        {
            public PlotWindowTabHandler()
                : base("SelsaTo.PlotView", () => Resources.PlotText, Resources.PlotImage, () => Resources.PlotHint)
            {
            }

            protected override Control CreateForm(SimulationController simulationController)
            {
                s_shownContainer = simulationController.PlotContainer;
                return s_shownContainer.CreateView();
            }

            protected override void Closed()
            {
                if (s_shownContainer != null)
                {
                    s_shownContainer.m_browser = null;
                }
            }
        }
    }
}
