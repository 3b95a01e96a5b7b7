/*
 * WinForms base control that shows WPF content inside COM hosts. Subclasses build a WPF element
 * and pass it to AddChildControl, which wraps it in an ElementHost that fills the control. The
 * static register and unregister hooks run during COM registration of each ComVisible subclass and
 * edit that class's CLSID key.
 */
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using System.Reflection;

namespace LantaDor.Common.UI
{
    public partial class COMUserControl : System.Windows.Forms.UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public COMUserControl()
        {
            InitializeComponent();
        }

        protected virtual void AddChildControl(UIElement child)
        {
            // Each call adds another fill-docked host. CustomButton calls it once, from its
            // constructor, after wiring its own events.
            ElementHost host = new ElementHost();
            host.Dock = System.Windows.Forms.DockStyle.Fill;
            host.Child = child;
            Controls.Add(host);
            OnPropertyChanged("Controls");
        }

        #region COM Registration

        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // The key arrives as a full path starting with HKEY_CLASSES_ROOT\, and removing that
            // prefix makes it relative to Registry.ClassesRoot.
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            //open the CLSID\{guid} key for write access
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            // An empty Control subkey marks the CLSID as an ActiveX control.
            RegistryKey ctrl = k.CreateSubKey("Control");
            ctrl.Close();

            RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            // CodeBase stores the assembly's location so COM can load it from that path.
            inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);

            inprocServer32.Close();
            k.Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {

            // The prefix is stripped here the same way as in RegisterClass.
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            //open the CLSID\{guid} key for write access
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            //delete the control subkey
            k.DeleteSubKey("Control", false);

            RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            k.DeleteSubKey("CodeBase", false);
            k.Close();
        }
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
