using System;
using SpaceClaim.Api.V251;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A window on a document, active while the test runs; disposing closes it and gives the
    /// active window back, since other tests read the active window's units.
    /// </summary>
    internal sealed class TestWindow : IDisposable
    {
        private readonly Window m_previous = Window.ActiveWindow;

        public TestWindow(Document document)
        {
            Window = Window.Create(document);
        }

        public Window Window { get; }

        public void Dispose()
        {
            Window.Close();
            Window.ActiveWindow = m_previous;
        }
    }
}
