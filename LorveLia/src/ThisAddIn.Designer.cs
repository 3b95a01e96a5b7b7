// The pieces of the add-in that its tooling generates beside the code: the backing fields, the
// Globals class, the VB "My" clipboard and the debug-output call.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LorveLia
{
    public sealed partial class LorveLia
    {
        private Microsoft.Office.Tools.CustomTaskPaneCollection _CustomTaskPanes;
        private Microsoft.Office.Interop.Outlook.Application _Application;
        private Microsoft.Office.Interop.Outlook.MailItem _OLItem;
        private Microsoft.Office.Interop.Outlook.Items _itemEvents;
        private Microsoft.Office.Interop.Outlook.Inspectors _OLInspectors;
        private Microsoft.Office.Interop.Outlook.Inspector _OlInspector;
        private Microsoft.Office.Interop.Outlook.ContactItem _contactItem;
        private Microsoft.Office.Interop.Outlook.AppointmentItem _apptItem;
        private Microsoft.Office.Interop.Outlook.TaskItem _taskItem;

        private static Process AbacusMO;
        private string cEnvVar_APCXDRIVE;
        private string cEnvVar_APCZDRIVE;
        private bool lHosted;
        private string cCustomerLicenseID;
        private string cMileageList = "";

        [DllImport("kernel32", EntryPoint = "OutputDebugStringW", CharSet = CharSet.Unicode)]
        private static extern void OutputDebugStringW(string text);

        // kernel32 exists only on Windows; elsewhere the text goes to the trace listeners.
        private static void OutputDebugString(ref string text)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                OutputDebugStringW(text);
            else
                Trace.WriteLine(text.TrimEnd('\0'));
        }
    }

    internal static partial class Globals
    {
        private static ThisRibbonCollection _Ribbons;

        internal static LorveLia LorveLia { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }

        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if (_Ribbons == null)
                    _Ribbons = new ThisRibbonCollection(Factory.GetRibbonFactory());
                return _Ribbons;
            }
        }
    }
}

namespace LorveLia.My
{
    internal static class MyProject
    {
        internal static readonly MyComputer Computer = new MyComputer();
    }

    internal sealed class MyComputer
    {
        internal readonly ClipboardProxy Clipboard = new ClipboardProxy();
    }

    /// <summary>The clipboard, through WinForms.</summary>
    internal sealed class ClipboardProxy
    {
        // Mono's X11 clipboard only queues the clear; the round trip of ContainsText sends it to the
        // X server now, before the companion can put its answer there.
        internal void Clear() { System.Windows.Forms.Clipboard.Clear(); System.Windows.Forms.Clipboard.ContainsText(); }

        internal string GetText() { return System.Windows.Forms.Clipboard.GetText(); }
    }
}
