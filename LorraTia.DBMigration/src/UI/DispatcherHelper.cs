/*
 * Waits on the element's dispatcher with an empty Background-priority call, letting
 * higher-priority queued work, such as rendering, finish first.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LorraTia.DBMigration.UI
{
    public static class DispatcherHelper
    {
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
