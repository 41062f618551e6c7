/*
 * Dispatcher.Invoke at Render priority blocks until queued work of Render priority or higher has
 * run, which forces a pending redraw of the element.
 */
using System;
using System.Windows;
using System.Windows.Threading;



namespace SelsaTo.TimelineControlImp
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate() { };

        public static void RefreshRender(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
