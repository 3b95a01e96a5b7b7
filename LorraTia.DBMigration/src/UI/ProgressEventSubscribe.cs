using System.Windows;
using LorraTia.DBMigration.BL;

namespace LorraTia.DBMigration.UI
{
    public class ProgressEventSubscribe : IProgressEventSubscribe
    {
        public delegate void MyDelegateType(string value);

        public MyDelegateType one;

        public ProgressEventSubscribe(MyDelegateType del)
        {
            this.one = del;
        }

        /// <summary>
        /// Runs on whichever thread reports progress, so the delegate must marshal to the UI
        /// itself, as AddMessage does.
        /// </summary>
        public void SendUpdateMessage(string msg)
        {
            one(msg);
         }
    }
}
