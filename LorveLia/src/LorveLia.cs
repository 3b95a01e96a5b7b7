namespace LorveLia
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Office.Tools.Outlook;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Microsoft.Win32;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System.Reflection;
    using System.IO;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Security.Permissions;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    [StartupObjectAttribute(0)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class LorveLia : OutlookAddInBase
    {
        private Outlook.MailItem OLItem
        {
            get
            {
                return _OLItem;
            }
        }
        private Outlook.Items itemEvents
        {
            get
            {
                return _itemEvents;
            }
        }
        private Outlook.Inspectors OLInspectors
        {
            get
            {
                return _OLInspectors;
            }
        }
        private Outlook.Inspector OlInspector
        {
            get
            {
                return _OlInspector;
            }
        }
        private Outlook.ContactItem contactItem
        {
            get
            {
                return _contactItem;
            }
        }
        private Outlook.AppointmentItem apptItem
        {
            get
            {
                return _apptItem;
            }
        }
        private Outlook.TaskItem taskItem
        {
            get
            {
                return _taskItem;
            }
        }
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes
        {
            get
            {
                return _CustomTaskPanes;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _CustomTaskPanes = value;
            }
        }
        internal Outlook.Application Application
        {
            get
            {
                return _Application;
            }
        }
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LorveLia(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Startup += new System.EventHandler(LorveLia_Startup);
            _OLInspectors = null;
            Globals.Factory = factory;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [DebuggerNonUserCode]
        protected override void Initialize()
        {
            base.Initialize();
            _Application = GetHostItem<global::Microsoft.Office.Interop.Outlook.Application>(typeof(global::Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.LorveLia = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
            InitializeCachedData();
            InitializeControls();
            InitializeComponents();
            InitializeData();
        }
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override void FinishInitialization()
        {
            OnStartup();
        }
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override void InitializeDataBindings()
        {
            BeginInitialization();
            BindToData();
            EndInitialization();
        }
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        private void InitializeCachedData()
        {
            if (DataHost == null)
                return;
            if (DataHost.IsCacheInitialized)
                DataHost.FillCachedData(this);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private void StartCaching(string MemberName)
        {
            DataHost.StartCaching(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        private void StopCaching(string MemberName)
        {
            DataHost.StopCaching(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]

        private bool IsCached(string MemberName)
        {
            return DataHost.IsCached(this, MemberName);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            BeginInit();
            CustomTaskPanes.BeginInit();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        private void EndInitialization()
        {
            CustomTaskPanes.EndInit();
            EndInit();
        }
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeControls()
        {
            CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private bool NeedsFill(string MemberName)
        {
            return DataHost.NeedsFill(this, MemberName);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            CustomTaskPanes.Dispose();
            base.OnShutdown();
        }

        static LorveLia()
        {
            AbacusMO = new global::System.Diagnostics.Process();
        }

        private void LorveLia_Startup(object sender, System.EventArgs e)
        {
            string strLink;
            string strAttach;
            string fileInfo;
            string directPath;
            Microsoft.Office.Interop.Outlook.NameSpace nameSpace;

            directPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
            fileInfo = Assembly.GetExecutingAssembly().CodeBase;

            Uri info = new Uri(directPath);
            directPath = info.LocalPath;
            AbacusMO.StartInfo.UseShellExecute = false;
            AbacusMO.StartInfo.FileName = directPath + "\\AbacusMO.exe";

            _OLInspectors = Application.Inspectors;
            _OlInspector = Application.ActiveInspector();

            nameSpace = Application.Session;
            Microsoft.Win32.RegistryKey objKey;
            Microsoft.Office.Interop.Outlook.MAPIFolder currFolder = nameSpace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail);
            _itemEvents = currFolder.Items;
            itemEvents.GetFirst();
            Trace.WriteLine(AbacusMO.StartInfo.FileName);
            bool cancel = false;
            CallAbacusMO("TOOLTIPS", null, ref cancel);
            const string strIniFile = "SOFTWARE\\\\Abacus Data Systems\\\\OutlookAddIn";
            //Load the Settings
            objKey = Registry.CurrentUser.OpenSubKey(strIniFile, false);
            if ((objKey != null))
            {
                strLink = Conversions.ToString(objKey.GetValue("Link", 0));
                strAttach = Conversions.ToString(objKey.GetValue("Attach", 0));
                objKey.Close();

                AbacusRibbon obj = Globals.Ribbons.AbacusRibbon;
                obj.AbacusTab.Label = Strings.Left(Application.Version, 2) == "15" ? "ABACUS" : "Abacus";
                obj.btnLink.SuperTip = TranCRLF(strLink, "\\n");
                obj.btnAttach.SuperTip = TranCRLF(strAttach, "\\n");
                obj = null;
            }
        }

        private void LorveLia_ItemSend(Microsoft.Office.Interop.Outlook.MailItem Item, ref bool Cancel)
        {
            _OLItem = Item;
            Item.Save();
            _itemEvents = Item.SaveSentMessageFolder.Items;
            CallAbacusMO("SEND", Item, ref Cancel);
            if (AbacusMO.ExitCode == 0)
            {
                Trace.WriteLine("Application.ItemSend");
            }
        }

        private string GetSmtpAddress(Microsoft.Office.Interop.Outlook.MailItem item)
        {
            string returnValue;
            Microsoft.Office.Interop.Outlook.NameSpace nameSpace = Application.Session;
            Microsoft.Office.Interop.Outlook.Application app = null;
        
            if (Strings.UCase(item.SenderEmailType) == "EX" | item.SenderEmailType == null)
            {
                object objItem;
                objItem = Interaction.CreateObject("AbacusRedemption.AbSafeMailItem", "");
                NewLateBinding.LateSet(objItem, null, "item", new object[] { item }, null, null);
                Microsoft.Office.Interop.Outlook.Recipient recipient = nameSpace.CreateRecipient(Conversions.ToString(NewLateBinding.LateGet(objItem, null, "SenderEmailAddress", new object[] { }, null, null, null)));
                Microsoft.Office.Interop.Outlook.ExchangeUser user = recipient.AddressEntry.GetExchangeUser();
                returnValue = user != null ? user.PrimarySmtpAddress : item.SenderEmailAddress;
            }
            else
            {
                returnValue = item.SenderEmailAddress;
            }

            nameSpace = null;
            app = null;
            return returnValue;
        }

        private void LorveLia_ItemAdd(Microsoft.Office.Interop.Outlook.MailItem Item)
        {
            bool cancel = false;
            CallAbacusMO("SI_ADD", Item, ref cancel);
        }

        private void LorveLia_ItemClose(ref bool Cancel)
        {
        }

        private  void LorveLia_ContactWrite(ref bool Cancel)
        {
            AbacusMO.StartInfo.Arguments = ("CI_WRITE " + contactItem.EntryID);
            AbacusMO.Start();
            AbacusMO.WaitForExit();
            Cancel = AbacusMO.ExitCode == 1;
        }

        private void LorveLia_AppointmentWrite(ref bool Cancel)
        {
            AbacusMO.StartInfo.Arguments = "AI_WRITE " + apptItem.EntryID;
            AbacusMO.Start();
            AbacusMO.WaitForExit();
            Cancel = AbacusMO.ExitCode == 1;
        }

        private void LorveLia_TaskWrite(ref bool Cancel)
        {
            AbacusMO.StartInfo.Arguments = "TI_WRITE " + taskItem.EntryID;
            AbacusMO.Start();
            AbacusMO.WaitForExit();
            Cancel = AbacusMO.ExitCode == 1;
        }

        private void LorveLia_ItemWrite(ref bool Cancel)
        {
            if (OLItem.Class== Microsoft.Office.Interop.Outlook.OlObjectClass.olContact)
            {
                CallAbacusMO("CI_WRITE", OLItem, ref Cancel);
            }
            else if (OLItem.Class == Microsoft.Office.Interop.Outlook.OlObjectClass.olAppointment)
            {
                CallAbacusMO("AI_WRITE", OLItem, ref Cancel);
            }
            else if (OLItem.Class == Microsoft.Office.Interop.Outlook.OlObjectClass.olTask)
            {
                CallAbacusMO("TI_WRITE", OLItem, ref Cancel);
            }
        }

        public void CallAbacusMO(String cAction, [Optional, DefaultParameterValue(null)]Outlook.MailItem Item, [Optional, DefaultParameterValue(false)]ref bool Cancel)
        {
            if (Item == null)
            {
                AbacusMO.StartInfo.Arguments = cAction;
            }
            else
            {
                string strSMTP;
                try
                {
                    strSMTP= Item.SendUsingAccount.SmtpAddress.ToString();
                }
                catch (Exception)
                {
                    //using SendUsingAccount can raise an exception so try again
                    strSMTP= GetSmtpAddress(Item);
                }
                AbacusMO.StartInfo.Arguments = cAction + " " + Item.EntryID + " " + strSMTP;
            }

            AbacusMO.Start();
            AbacusMO.WaitForExit();

            if ((AbacusMO.ExitCode == 0)& cAction.ToUpper()=="SI_ADD" &!(Item == null))
            {
                Item.Save();
            }
            Cancel = AbacusMO.ExitCode == 1;
        }

        public string TranCRLF(string Valuein, string WhatToReplace)
        {
            //Handle a Carriage Line feed within the  EXE parms
            int lngReplace;

            string strValue = Valuein;
            lngReplace = Strings.InStr(strValue, WhatToReplace, CompareMethod.Binary);
            while (lngReplace > 0)
            {
                strValue = Strings.Left(strValue, (lngReplace - 1)) + "\r\n" + Strings.Mid(strValue, (lngReplace + Strings.Len(WhatToReplace)));
                lngReplace = Strings.InStr((lngReplace + Strings.Len(WhatToReplace)), strValue, WhatToReplace, CompareMethod.Text);
            }

            return strValue;

        }

        private void OLInspectors_NewInspector(Outlook.Inspector Inspector)
        {
            if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Inspector.CurrentItem, null, "Class", new object[] { }, null, null, null), Microsoft.Office.Interop.Outlook.OlObjectClass.olAppointment, false))
                _apptItem = ((Microsoft.Office.Interop.Outlook.AppointmentItem)(Inspector.CurrentItem));
            else if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Inspector.CurrentItem, null, "Class", new object[] { }, null, null, null), Microsoft.Office.Interop.Outlook.OlObjectClass.olContact, false))
                _contactItem = ((Microsoft.Office.Interop.Outlook.ContactItem)(Inspector.CurrentItem));
            else if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Inspector.CurrentItem, null, "Class", new object[] { }, null, null, null), Microsoft.Office.Interop.Outlook.OlObjectClass.olTask, false))
                _taskItem = ((Microsoft.Office.Interop.Outlook.TaskItem)(Inspector.CurrentItem));
            else
            {
                _OlInspector = Inspector;
                _OLItem = (Microsoft.Office.Interop.Outlook.MailItem)OlInspector.CurrentItem;
            }
        }

        private void OlInspector_Close()
        {
            Trace.WriteLine("****** Inspector.Close ******");
            Marshal.ReleaseComObject(OLItem);
            Marshal.FinalReleaseComObject(OLItem);
        }
    }
}
