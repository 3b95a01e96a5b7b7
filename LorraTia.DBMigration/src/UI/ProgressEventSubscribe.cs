/*
 * Adapts the business layer's progress interface to a delegate: each SendUpdateMessage call passes
 * its text straight to the handler given at construction, such as MainWindow.AddMessage.
 */
using System.Windows;
using LorraTia.DBMigration.BL;

namespace LorraTia.DBMigration.UI
{
    public class ProgressEventSubscribe : IProgressEventSubscribe
    {
        public delegate void MessageHandler(string value);

        public MessageHandler messageHandler;

        public ProgressEventSubscribe(MessageHandler del)
        {
            this.messageHandler = del;
        }

        public void SendUpdateMessage(string msg)
        {
            messageHandler(msg);
         }
    }
}
