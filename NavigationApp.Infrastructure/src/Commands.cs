/*
 * Shares one static Prism composite command through which navigation controls request navigation.
 */
using Prism.Commands;

namespace NavigationApp.Infrastructure
{
    public class Commands
    {
        public Commands()
        {
        }
        public static CompositeCommand NavigateCommand = new CompositeCommand();
    }
}
