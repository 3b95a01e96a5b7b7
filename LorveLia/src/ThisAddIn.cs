/*
 * Connects Outlook events to an external AbacusMO.exe process, which decides whether a mail send,
 * or a save of a contact, appointment or task, goes ahead. Initialize gets the host Application,
 * and its setter wires ItemSend and NewMailEx. FinishInitialization then raises Startup, and
 * LorveLia_Startup finds the executable beside the add-in, hooks inspectors and the Sent Mail
 * folder, and builds ribbon tooltips from registry values. Each event-source property unhooks its
 * old COM object before hooking the new one, so one object per role is watched at a time. Sends
 * and sent-folder arrivals share cMileageList, a bar-delimited list that pairs each sent message
 * with its saved copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using VSTO = Microsoft.VisualStudio.Tools.Applications.Runtime;
using LorveLia.My;
namespace LorveLia
{
    [VSTO.StartupObjectAttribute(0), global::System.Security.Permissions.PermissionSetAttribute(global::System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class LorveLia : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        /// <summary>
        /// Created in InitializeControls and disposed in OnShutdown. BeginInitialization and
        /// EndInitialization call into it, so it must exist before InitializeDataBindings runs.
        /// </summary>
        internal global::Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes
        {
            get
            {
                return this._CustomTaskPanes;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._CustomTaskPanes = value;
            }
        }
        /// <summary>
        /// Host Outlook application. The setter removes ItemSend and NewMailEx from the old object
        /// before adding them to the new one. Assigning the same instance again therefore still
        /// leaves a single subscription, and assigning null only detaches.
        /// </summary>
        internal global::Microsoft.Office.Interop.Outlook.Application Application
        {
            get
            {
                return this._Application;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (this._Application != null)
                {
                    this._Application.ItemSend -= Application_ItemSend;
                    this._Application.NewMailEx -= LorveLia_NewMailEx;
                }
                this._Application = value;
                if (this._Application != null)
                {
                    this._Application.ItemSend += Application_ItemSend;
                    this._Application.NewMailEx += LorveLia_NewMailEx;
                }
            }
        }
        /// <summary>
        /// Runs before Initialize. Globals.Factory has to be set here, because InitializeControls
        /// builds the task pane collection from it. The two environment variables are read once,
        /// and LorveLia_Startup combines them into lHosted.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public LorveLia(global::Microsoft.Office.Tools.Outlook.Factory factory, global::System.IServiceProvider serviceProvider) :
            base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            // LorveLia_Startup runs only when FinishInitialization calls OnStartup, so Application
            // is already set by then.
            this.Startup += new System.EventHandler(LorveLia_Startup);
            // Goes through the setter; with no earlier collection it only stores null.
            OLInspectors = null;
            cEnvVar_APCXDRIVE = Environment.GetEnvironmentVariable("APCXDRIVE");
            cEnvVar_APCZDRIVE = Environment.GetEnvironmentVariable("APCZDRIVE");
            global::LorveLia.Globals.Factory = factory;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            // Order matters here. The Application setter wires ItemSend and NewMailEx first,
            // Globals.LorveLia then publishes this instance, and InitializeControls creates
            // CustomTaskPanes, which the later data-binding steps use.
            this.Application = this.GetHostItem<global::Microsoft.Office.Interop.Outlook.Application>(typeof(global::Microsoft.Office.Interop.Outlook.Application), "Application");
            global::LorveLia.Globals.LorveLia = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }
        #region VSTO Designer generated code

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void FinishInitialization()
        {
            // OnStartup raises the Startup event, which reaches LorveLia_Startup.
            this.OnStartup();
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void InitializeDataBindings()
        {
            // BindToData is bracketed by the add-in's BeginInit and EndInit, with the task pane
            // collection's own pair nested inside and closed in reverse order.
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeCachedData()
        {
            // Without a data host there is nothing to restore. With one, cached members are filled
            // only after the cache reports that it is initialized.
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        /// <summary>
        /// This helper and the caching helpers below dereference DataHost directly, so unlike
        /// InitializeCachedData they need a data host to exist.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCode()]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = global::LorveLia.Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced), global::System.Diagnostics.DebuggerNonUserCode()]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0"), global::System.Diagnostics.DebuggerNonUserCode(), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            // The task panes are disposed before the base shutdown runs.
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
        #endregion
        static LorveLia()
        {
            // A single Process object is shared by every handler. Each hand-off rewrites
            // StartInfo.Arguments and then calls Start on it again.
            AbacusMO = new global::System.Diagnostics.Process();
        }
        /// <summary>
        /// Mail item whose Write and Close events are watched. The events are reached through
        /// ItemEvents_10_Event because MailItem has both a Close method and a Close event. The
        /// setter detaches both handlers from the previous item before storing the new one.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MailItem OLItem
        {
            get
            {
                return _OLItem;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_OLItem != null)
                {
                    ((ItemEvents_10_Event)_OLItem).Write -= LorveLia_ItemWrite;
                    ((ItemEvents_10_Event)_OLItem).Close -= LorveLia_ItemClose;
                }
                _OLItem = value;
                if (_OLItem != null)
                {
                    ((ItemEvents_10_Event)_OLItem).Write += LorveLia_ItemWrite;
                    ((ItemEvents_10_Event)_OLItem).Close += LorveLia_ItemClose;
                }
            }
        }
        /// <summary>
        /// Items collection whose ItemAdd is watched. Startup points it at the default Sent Mail
        /// folder, and each send repoints it at that message's SaveSentMessageFolder, which drops
        /// the earlier subscription.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Items itemEvents
        {
            get
            {
                return _itemEvents;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_itemEvents != null)
                {
                    _itemEvents.ItemAdd -= itemEvents_ItemAdd;
                }
                _itemEvents = value;
                if (_itemEvents != null)
                {
                    _itemEvents.ItemAdd += itemEvents_ItemAdd;
                }
            }
        }
        /// <summary>
        /// Source of NewInspector. Startup sets it from Application.Inspectors, and the constructor
        /// first routes null through the setter.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Inspectors OLInspectors
        {
            get
            {
                return _OLInspectors;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_OLInspectors != null)
                {
                    _OLInspectors.NewInspector -= OLInspectors_NewInspector;
                }
                _OLInspectors = value;
                if (_OLInspectors != null)
                {
                    _OLInspectors.NewInspector += OLInspectors_NewInspector;
                }
            }
        }
        /// <summary>
        /// Inspector of the last opened item that is not an appointment, contact or task. Its Close
        /// event releases OLItem.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Inspector OlInspector
        {
            get
            {
                return _OlInspector;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_OlInspector != null)
                {
                    ((InspectorEvents_10_Event)_OlInspector).Close -= OlInspector_Close;
                }
                _OlInspector = value;
                if (_OlInspector != null)
                {
                    ((InspectorEvents_10_Event)_OlInspector).Close += OlInspector_Close;
                }
            }
        }

        /// <summary>
        /// Only the contact from the most recent contact inspector keeps a Write handler; opening
        /// another contact moves the handler to it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.ContactItem contactItem
        {
            get
            {
                return _contactItem;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_contactItem != null)
                {
                    ((ItemEvents_10_Event)_contactItem).Write -= LorveLia_ContactWrite;
                }
                _contactItem = value;
                if (_contactItem != null)
                {
                    ((ItemEvents_10_Event)_contactItem).Write += LorveLia_ContactWrite;
                }
            }
        }

        /// <summary>
        /// Only the most recently opened appointment keeps a Write handler, in the same way as
        /// contactItem.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.AppointmentItem apptItem
        {
            get
            {
                return _apptItem;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_apptItem != null)
                {
                    ((ItemEvents_10_Event)_apptItem).Write -= LorveLia_AppointmentWrite;
                }
                _apptItem = value;
                if (_apptItem != null)
                {
                    ((ItemEvents_10_Event)_apptItem).Write += LorveLia_AppointmentWrite;
                }
            }
        }

        /// <summary>
        /// Only the most recently opened task keeps a Write handler, in the same way as
        /// contactItem.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.TaskItem taskItem
        {
            get
            {
                return _taskItem;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_taskItem != null)
                {
                    ((ItemEvents_10_Event)_taskItem).Write -= LorveLia_TaskWrite;
                }
                _taskItem = value;
                if (_taskItem != null)
                {
                    ((ItemEvents_10_Event)_taskItem).Write += LorveLia_TaskWrite;
                }
            }
        }

        public void AbaOutputDebugString(string Text)
        {
        }

        /// <summary>
        /// Walks the current explorer selection with 1-based indexes, as Outlook collections use.
        /// IsConflict, Subject and Mileage are read by late binding, so any selected item type that
        /// has those properties works. Each message ends in a NUL character and goes to
        /// AbaOutputDebugString.
        /// </summary>
        public void WakeUpOutlook()
        {
            int nCtr;
            var olkExplorer = Application.ActiveExplorer();
            var olkSelection = olkExplorer.Selection;

            for (nCtr = 1; nCtr <= Conversions.ToInteger(olkSelection.Count); nCtr++)
            {
                if (Conversions.ToBoolean(NewLateBinding.LateGet(olkSelection[nCtr], null, "ISConflict", new object[] { }, null, null, null)))
                {
                    AbaOutputDebugString(Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject("Calling WakeUpOutlook Conflict Subject - ", NewLateBinding.LateGet(olkSelection[nCtr], null, "Subject", new object[] { }, null, null, null)), '\0')));
                    AbaOutputDebugString(Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject("Calling WakeUpOutlook Conflict Mileage - ", NewLateBinding.LateGet(olkSelection[nCtr], null, "Mileage", new object[] { }, null, null, null)), '\0')));
                }
                else
                {
                    AbaOutputDebugString(Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject("Calling WakeUpOutlook NoConflict Subject - ", NewLateBinding.LateGet(olkSelection[nCtr], null, "Subject", new object[] { }, null, null, null)), '\0')));
                    AbaOutputDebugString(Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject("Calling WakeUpOutlook NoConflict Mileage - ", NewLateBinding.LateGet(olkSelection[nCtr], null, "Mileage", new object[] { }, null, null, null)), '\0')));
                }
            }
        }

        private void LorveLia_Startup(object sender, System.EventArgs e)
        {
            string cPath;
            string cUtilPath;
            string cRDTData;
            string cOutlookAccountID;
            int nEndofFolderPos;
            string cMatterInfo;
            string cMatterRibbon;
            string cKey;
            string cLawSysInstallFolder;
            // CodeBase is a file URI for the loaded assembly, and LocalPath below turns it back
            // into a file-system path.
            cUtilPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            // The URI is read whole before its folder is taken: the folder part of "file:///x/y"
            // alone is no URI off Windows.
            var oSystemURI = new Uri(cUtilPath);
            cPath = System.IO.Path.GetDirectoryName(oSystemURI.LocalPath);
            // The executable is run directly rather than through the shell. Every later Start
            // reuses this FileName and changes only the arguments.
            AbacusMO.StartInfo.UseShellExecute = false;
            AbacusMO.StartInfo.FileName = System.IO.Path.Combine(cPath, "AbacusMO.exe");
            // From here on, newly opened inspectors pass through OLInspectors_NewInspector. An
            // inspector that is already active only gets its Close handler, and none is hooked
            // when ActiveInspector returns null.
            OLInspectors = Application.Inspectors;
            OlInspector = Application.ActiveInspector();
            var oSession = Application.Session;
            var oOutFolder = oSession.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            // Sent copies landing in the default Sent Mail folder raise ItemAdd, which
            // LorveLia_ItemAdd matches against cMileageList.
            itemEvents = oOutFolder.Items;
            itemEvents.GetFirst();
            global::System.Diagnostics.Trace.WriteLine(AbacusMO.StartInfo.FileName);

            // Get the version from our version file
            // The common application-data folder: C:\ProgramData on Windows.
            string cVersionInfoPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Abacus", "Abacus Outlook Addin", "VersionInfo.txt");
            // Only the first line of VersionInfo.txt in the common application-data folder is
            // used. ReadLine returns null for an empty file, and that case becomes "Unknown"; any
            // other line is trimmed.
            var srVersionInfo = new StreamReader(cVersionInfoPath);
            string cVersionNumber = srVersionInfo.ReadLine();
            srVersionInfo.Close();
            if (cVersionNumber == null)
                cVersionNumber = "Unknown";
            else
                cVersionNumber = cVersionNumber.Trim();


            // Hosted mode needs both variables set and non-empty. One of them alone leaves lHosted
            // false, and ValidZalsaLixEnvironment then derives the install folder from the
            // registry instead.
            lHosted = !string.IsNullOrEmpty(cEnvVar_APCXDRIVE) & !string.IsNullOrEmpty(cEnvVar_APCZDRIVE);
            cKey = @"Software\\Abacus Data Systems\\OutlookAddIn";
            // The key is opened writable because two values are deleted below. If neither spelling
            // opens, the whole registry-based setup is skipped and the ribbon keeps its defaults.
            var oSubKey = Registry.CurrentUser.OpenSubKey(cKey, true);
            if (oSubKey == null)
            {
                cKey = @"SOFTWARE\\Abacus Data Systems\\OutlookAddIn";
                oSubKey = Registry.CurrentUser.OpenSubKey(cKey, true);
            }

            if (oSubKey != null)
            {
                // DeleteValue throws when the value is absent. The exception is recorded with the
                // project-error helpers and then dropped, so a missing Attach or Link value is not
                // an error.
                try
                {
                    oSubKey.DeleteValue("Attach");
                }
                catch (System.Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }

                try
                {
                    oSubKey.DeleteValue("Link");
                }
                catch (System.Exception ex3)
                {
                    ProjectData.SetProjectError(ex3);
                    ProjectData.ClearProjectError();
                }

                cRDTData = Conversions.ToString(oSubKey.GetValue("OutlookDataDir", "Unknown"));
                // Example: an OutlookDataDir of "D:\Apps\v23\Data\" has "\v23\" at index 7.
                // Left(…, 8) then gives "D:\Apps\", which keeps the trailing backslash that the
                // "Email\" concatenation relies on. Without the marker, the folder reads
                // "Unknown".
                nEndofFolderPos = cRDTData.LastIndexOf(@"\v23\", StringComparison.OrdinalIgnoreCase);
                if (nEndofFolderPos >= 0)
                {
                    cLawSysInstallFolder = Strings.Left(cRDTData, nEndofFolderPos + 1);
                }
                else
                {
                    cLawSysInstallFolder = "Unknown";
                }

                // Literal backslash-n pairs mark line breaks, and TranCRLF turns them into CRLF
                // below. The tooltip lists the data folder, the install folder plus Email\, the
                // OutlookOperator user, and then the add-in version.
                cOutlookAccountID = Conversions.ToString(Operators.AddObject("\\n", oSubKey.GetValue("OutlookDataDir", "Unknown")));
                cOutlookAccountID = cOutlookAccountID + " and \\n" + cLawSysInstallFolder + @"Email\";
                cOutlookAccountID = Conversions.ToString(Operators.AddObject(cOutlookAccountID, Operators.AddObject("\\nAbacus User: ", oSubKey.GetValue("OutlookOperator", "Unknown"))));
                cOutlookAccountID = cOutlookAccountID + "\\nAdd-in Version: " + cVersionNumber;
                cMatterRibbon = "Save selected email(s) to an Abacus Name and/or Matter in" + cOutlookAccountID;
                cMatterInfo = "Save selected email attachment(s) to an Abacus Name and/or Matter as a document in" + cOutlookAccountID;
                var cRibbon = global::LorveLia.Globals.Ribbons.AbacusRibbon;
                // Application.Version begins with the major number. A version starting with "15"
                // gets the upper-case tab label, and every other version gets mixed case.
                cRibbon.AbacusTab.Label = Operators.CompareString(Strings.Left(Application.Version, 2), "15", false) == 0 ? "ABACUS" : "Abacus";
                cRibbon.btnLink.SuperTip = TranCRLF(cMatterRibbon, "\\n");
                cRibbon.btnAttach.SuperTip = TranCRLF(cMatterInfo, "\\n");
                cRibbon = null;
                // OutlookDataDir is joined to the file name with no separator, so lawsys.ini is
                // read from inside that folder only when the value ends in a backslash.
                string cIni = cRDTData + "lawsys.ini";
                var oIni = new global::LorveLia.IniFile(cIni);
                // The CustID value in the Main section is kept in cCustomerLicenseID.
                cCustomerLicenseID = oIni.GetValue("Main", "CustID");
                oIni = null;
            }

            // Only a key that was actually opened reaches Close.
            if (oSubKey != null)
            {
                oSubKey.Close();
            }
        }


        /// <summary>
        /// Reached from Application_ItemSend for mail only. If validation fails, Cancel is left
        /// untouched and the send proceeds without AbacusMO.
        /// </summary>
        private void LorveLia_ItemSend(Microsoft.Office.Interop.Outlook.MailItem Item, ref bool Cancel)
        {
            if (ValidZalsaLixEnvironment())
            {
                // Hooks the outgoing message's Write and Close events through the OLItem setter.
                OLItem = Item;
                // The message is saved before CallAbacusMO reads Item.EntryID for the command
                // line.
                Item.Save();
                // Moves ItemAdd to the folder that will receive this message's sent copy, so
                // LorveLia_ItemAdd can spot the copy.
                itemEvents = Item.SaveSentMessageFolder.Items;
                // A Cancel of true coming back from AbacusMO stops the send.
                CallAbacusMO("SEND", Item, ref Cancel);
                // Mileage is recorded whatever AbacusMO decided. Example: with an empty list and
                // Mileage "A7", the list becomes "|A7|". A later send with "B2" gives "|A7|B2|".
                // Bars frame every entry, so a lookup of "|A" cannot match part of "|A7|".
                if (Strings.Len(Item.Mileage) > 0)
                {
                    if (Strings.Len(cMileageList) == 0)
                    {
                        cMileageList = "|" + Item.Mileage + "|";

                    }
                    else
                    {
                        cMileageList = cMileageList + Item.Mileage + "|";
                    }
                }
            }
        }

        /// <summary>
        /// Used by CallAbacusMO when the sending account's SMTP address cannot be read.
        /// </summary>
        private string GetSmtpAddress(Microsoft.Office.Interop.Outlook.MailItem item)
        {
            Microsoft.Office.Interop.Outlook.ExchangeUser oExUser;

            string cSmtpAddress;
            var olkNameSpace = Application.Session;
            Microsoft.Office.Interop.Outlook.Application olkApplication = null;
            object oOLItem;
            Microsoft.Office.Interop.Outlook.Recipient olkRecipient;
            // For Exchange senders, or a null type, the address goes through a late-bound COM
            // wrapper made by ProgID, is resolved as a recipient, and is replaced by the Exchange
            // user's primary SMTP address. Without an Exchange user, the raw sender address is
            // kept. Any other sender type returns SenderEmailAddress as it is.
            if (Operators.CompareString(Strings.UCase(item.SenderEmailType), "EX", false) == 0 | item.SenderEmailType == null)
            {
                oOLItem = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("AbacusRedemption.AbSafeMailItem", ""));
                NewLateBinding.LateSet(oOLItem, null, "item", new object[] { item }, null, null);
                olkRecipient = olkNameSpace.CreateRecipient(Conversions.ToString(NewLateBinding.LateGet(oOLItem, null, "SenderEmailAddress", new object[] { }, null, null, null)));
                oExUser = olkRecipient.AddressEntry.GetExchangeUser();
                cSmtpAddress = oExUser != null ? oExUser.PrimarySmtpAddress : item.SenderEmailAddress;
            }
            else
            {
                cSmtpAddress = item.SenderEmailAddress;
            }

            string GetSmtpAddress = cSmtpAddress;
            olkNameSpace = null;
            olkApplication = null;
            return GetSmtpAddress;
        }


        /// <summary>
        /// Fires for items arriving in the watched sent folder, and only copies whose Mileage was
        /// recorded at send time go on as SI_ADD. Example: with the list "|A7|B2|", a copy with
        /// Mileage "A7" leaves "|B2|" and runs AbacusMO once. A count of -1 removes every "|A7|",
        /// so two sends with the same Mileage produce one SI_ADD.
        /// </summary>
        private void LorveLia_ItemAdd(Microsoft.Office.Interop.Outlook.MailItem Item)
        {
            if (Strings.Len(Item.Mileage) > 0)
            {
                string cMileageDate = Item.Mileage;
                int nMileagePos = Strings.InStr(cMileageList, "|" + cMileageDate + "|", CompareMethod.Binary);
                if (nMileagePos > 0)
                {
                    cMileageList = Strings.Replace(cMileageList, "|" + cMileageDate + "|", "|", 1, -1, CompareMethod.Binary);
                    bool iC = false;
                    // SI_ADD cannot cancel anything here, so the Cancel result goes into a
                    // throwaway local.
                    CallAbacusMO("SI_ADD", Item, ref iC);
                }
            }
        }

        private void LorveLia_NewMailEx(string EntryIDCollection)
        {
            string cMileage;
            int nEntryIDCtr;
            MailItem oItem;
            NameSpace oNameSpace;
            // Make sure no mileage was received with a new message or a reply.
            var aEntryIDCollection = Strings.Split(EntryIDCollection, ",", -1, CompareMethod.Binary);
            // UBound gives the last index, so the loop covers every ID in the comma-separated
            // list.
            for (nEntryIDCtr = 0; nEntryIDCtr <= Information.UBound(aEntryIDCollection, 1); nEntryIDCtr++)
            {
                oNameSpace = Application.GetNamespace("MAPI");
                // IDs that do not resolve to a MailItem, such as meeting requests, are skipped.
                oItem = oNameSpace.GetItemFromID(aEntryIDCollection[nEntryIDCtr], Type.Missing) as MailItem;
                if (oItem == null)
                    continue;
                cMileage = oItem.Mileage;
                // Example: a Mileage of "1x" or "0x" is cleared together with BillingInformation
                // and then saved. Values such as "2x" and empty values are kept.
                if (Operators.CompareString(Strings.Left(cMileage, 1), "0", false) == 0 | Operators.CompareString(Strings.Left(cMileage, 1), "1", false) == 0)
                {
                    oItem.Mileage = "";
                    oItem.BillingInformation = "";
                    oItem.Save();
                }
            }
            oItem = null;
        }

        private void LorveLia_ItemClose(ref bool Cancel)
        {
        }

        /// <summary>
        /// Runs when the tracked contact is saved. AbacusMO gets "CI_WRITE &lt;EntryID&gt;", the UI
        /// thread blocks until it exits, and exit code 1 cancels the save. Unlike CallAbacusMO, no
        /// clipboard reply is read and no sender is passed. If validation fails, the save itself is
        /// cancelled.
        /// </summary>
        private void LorveLia_ContactWrite(ref bool Cancel)
        {
            if (ValidZalsaLixEnvironment())
            {
                AbacusMO.StartInfo.Arguments = "CI_WRITE " + contactItem.EntryID;
                AbacusMO.Start();
                AbacusMO.WaitForExit();
                Cancel = AbacusMO.ExitCode == 1;
            }
            else
            {
                Cancel = true;
            }
        }

        /// <summary>
        /// Same protocol as LorveLia_ContactWrite, with the AI_WRITE action and the tracked
        /// appointment's EntryID.
        /// </summary>
        private void LorveLia_AppointmentWrite(ref bool Cancel)
        {
            if (ValidZalsaLixEnvironment())
            {
                AbacusMO.StartInfo.Arguments = "AI_WRITE " + apptItem.EntryID;
                AbacusMO.Start();
                AbacusMO.WaitForExit();
                Cancel = AbacusMO.ExitCode == 1;
            }
            else
            {
                Cancel = true;
            }
        }

        /// <summary>
        /// Same protocol as LorveLia_ContactWrite, with the TI_WRITE action and the tracked task's
        /// EntryID.
        /// </summary>
        private void LorveLia_TaskWrite(ref bool Cancel)
        {
            if (ValidZalsaLixEnvironment())
            {
                AbacusMO.StartInfo.Arguments = "TI_WRITE " + taskItem.EntryID;
                AbacusMO.Start();
                AbacusMO.WaitForExit();
                Cancel = AbacusMO.ExitCode == 1;
            }
            else
            {
                Cancel = true;
            }
        }

        /// <summary>
        /// Write handler for OLItem. Contact, appointment and task classes go through CallAbacusMO
        /// with their own action codes after validation. Every other class leaves Cancel unchanged.
        /// </summary>
        private void LorveLia_ItemWrite(ref bool Cancel)
        {
            if (OLItem.Class == OlObjectClass.olContact)
            {
                if (ValidZalsaLixEnvironment())
                {
                    CallAbacusMO("CI_WRITE", OLItem, ref Cancel);
                }
            }
            else if (OLItem.Class == OlObjectClass.olAppointment)
            {
                if (ValidZalsaLixEnvironment())
                {
                    CallAbacusMO("AI_WRITE", OLItem, ref Cancel);
                }
            }
            else if (OLItem.Class == OlObjectClass.olTask)
            {
                if (ValidZalsaLixEnvironment())
                {
                    CallAbacusMO("TI_WRITE", OLItem, ref Cancel);
                }
            }
        }

        /// <summary>
        /// Runs AbacusMO with an action word, plus the item's EntryID and sending address when an
        /// item is given. It then waits for a reply. A reply comes either as clipboard text
        /// starting "MO:" or, failing that, as the process exit code. Cancel is set from whichever
        /// arrives first.
        /// </summary>
        public void CallAbacusMO(string cAction, [Optional, DefaultParameterValue(null)] Microsoft.Office.Interop.Outlook.MailItem Item, [Optional, DefaultParameterValue(false)] ref bool Cancel)
        {
            string cEntryID, cSendingUser;
            string sRetCode = "";
            cEntryID = "";
            cSendingUser = "";


            // Get data if passed
            if (Item == null)
            {
                // Without an item, only the action word is passed.
                AbacusMO.StartInfo.Arguments = cAction;
            }
            else
            {
                cEntryID = Item.EntryID;
                try
                {
                    // SendUsingAccount can fail for some items. Any exception falls back to
                    // GetSmtpAddress, and the arguments then read "SEND <EntryID> <address>".
                    cSendingUser = Item.SendUsingAccount.SmtpAddress.ToString();
                }
                catch (System.Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    cSendingUser = GetSmtpAddress(Item);
                    ProjectData.ClearProjectError();
                }
                AbacusMO.StartInfo.Arguments = cAction + " " + cEntryID + " " + cSendingUser;
            }

            // Clearing first means that text left over from an earlier run cannot be taken as this
            // run's reply.
            MyProject.Computer.Clipboard.Clear();
            AbacusMO.Start();

            bool bFoundIt = false;
            int wTimer = -1;
            string cClipText;
            // Each pass waits up to 200 ms while the process runs, then checks for a reply. The
            // loop ends only on a reply or on process exit.
            while (bFoundIt == false)
            {

                if (!AbacusMO.HasExited)
                {
                    AbacusMO.WaitForExit(200);
                }

                cClipText = MyProject.Computer.Clipboard.GetText();
                // A reply of "MO:1" cancels, while "MO:0" or any other suffix allows. The
                // clipboard is checked before HasExited, so a reply written just before exit takes
                // priority over the exit code.
                if (Operators.CompareString(Strings.Left(cClipText, 3), "MO:", false) == 0)
                {
                    AbaOutputDebugString("ExitCodecl: [" + cClipText.Substring(3) + "]");
                    Cancel = Operators.CompareString(cClipText.Substring(3), "1", false) == 0;
                    bFoundIt = true;
                }
                else if (AbacusMO.HasExited)
                {
                    // With no clipboard reply, the exit code decides: 1 cancels, and any other
                    // value allows.
                    Cancel = AbacusMO.ExitCode == 1;
                    bFoundIt = true;
                }

            }

            // Cleared again so the reply is not left behind for the user or for the next call.
            MyProject.Computer.Clipboard.Clear();
            bool bCancel = Cancel;

        }

        /// <summary>
        /// Replaces every occurrence of WhatToReplace with CRLF, using 1-based InStr positions.
        /// Example: "in\nA", where \n is a literal backslash-n, finds the marker at 3. Left 2 gives
        /// "in", then CRLF, then Mid from 5 gives "A". The next search starts at 5. CRLF has the
        /// same two-character length as the marker, so positions stay aligned.
        /// </summary>
        public string TranCRLF(string Valuein, string WhatToReplace)
        {
            long nPos;
            string FakeItOut = Valuein;
            nPos = Strings.InStr(FakeItOut, WhatToReplace, CompareMethod.Binary);
            while (nPos > 0)
            {
                FakeItOut = Strings.Left(FakeItOut, (int)(nPos - 1L)) + '\r' + '\n' + Strings.Mid(FakeItOut, (int)(nPos + Strings.Len(WhatToReplace)));
                nPos = Strings.InStr((int)(nPos + Strings.Len(WhatToReplace)), FakeItOut, WhatToReplace, CompareMethod.Text);
            }

            return FakeItOut;
        }

        /// <summary>
        /// The item's Class is read by late binding. Appointments, contacts and tasks go to their
        /// typed properties, which hook Write. Anything else becomes OlInspector, and the "as" cast
        /// leaves OLItem null unless the item is mail.
        /// </summary>
        private void OLInspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector Inspector)
        {
            if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Inspector.CurrentItem, null, "Class", new object[] { }, null, null, null), OlObjectClass.olAppointment, false))
            {
                apptItem = (Microsoft.Office.Interop.Outlook.AppointmentItem)Inspector.CurrentItem;
            }
            else if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Inspector.CurrentItem, null, "Class", new object[] { }, null, null, null), OlObjectClass.olContact, false))
            {
                contactItem = (Microsoft.Office.Interop.Outlook.ContactItem)Inspector.CurrentItem;
            }
            else if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Inspector.CurrentItem, null, "Class", new object[] { }, null, null, null), OlObjectClass.olTask, false))
            {
                taskItem = (Microsoft.Office.Interop.Outlook.TaskItem)Inspector.CurrentItem;
            }
            else
            {
                // Replacing OlInspector detaches Close from the previously tracked inspector.
                OlInspector = Inspector;
                OLItem = OlInspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
            }
        }

        /// <summary>
        /// The property is set to null first, so its setter detaches Write and Close while the COM
        /// object is still usable. The two release calls then drop the runtime wrapper's references
        /// to it.
        /// </summary>
        private void OlInspector_Close()
        {
            var oClosedItem = OLItem;
            OLItem = null;
            if (oClosedItem != null)
            {
                Marshal.ReleaseComObject(oClosedItem);
                Marshal.FinalReleaseComObject(oClosedItem);
            }
        }

        /// <summary>
        /// Returns true only when OutlookOperator, OutlookAbacusPath and OutlookDataDir are all
        /// non-empty, an install folder can be found, and its Email and Docs subfolders exist. At
        /// the first failing check, a message box explains the problem and false is returned. A
        /// missing registry key gives false with its own message.
        /// </summary>
        public bool ValidZalsaLixEnvironment()
        {
            Microsoft.Win32.RegistryKey oSubKey;
            string cOLAccountID;
            string cRDTData;
            string cAbacusInstallFolder;
            string cLawSysInstallFolder;
            string cKey;
            bool ValidZalsaLixEnvironment = false;
            object cTitle;
            object cMessage;
            int nEndofFolderPos;
            cKey = @"SOFTWARE\\Abacus Data Systems\\OutlookAddIn";
            oSubKey = Registry.CurrentUser.OpenSubKey(cKey, false);
            if (oSubKey != null)
            {
                // GetValue returns object. The "" default keeps absent values from being null, and
                // Trim is called by late binding.
                cOLAccountID = Conversions.ToString(NewLateBinding.LateGet(oSubKey.GetValue("OutlookOperator", ""), null, "Trim", new object[] { }, null, null, null));
                cRDTData = Conversions.ToString(NewLateBinding.LateGet(oSubKey.GetValue("OutlookAbacusPath", ""), null, "Trim", new object[] { }, null, null, null));
                cAbacusInstallFolder = Conversions.ToString(NewLateBinding.LateGet(oSubKey.GetValue("OutlookDataDir", ""), null, "Trim", new object[] { }, null, null, null));
                if (cOLAccountID.Length == 0 | cRDTData.Length == 0 | cAbacusInstallFolder.Length == 0)
                {
                    cTitle = "ZalsaLix Warning";
                    cMessage = "ZalsaLix Outlook Add-in must be configured in ZalsaLix prior to usage." + '\r' + '\n' + '\r' + '\n';
                    cMessage = Operators.AddObject(Operators.AddObject(Operators.AddObject(Operators.AddObject(Operators.AddObject(cMessage, "To configure, please navigate to File > Setup > User Preferences in ZalsaLix."), "\r\n"), "On the Printing/Email tab, select MS Outlook as your Email Program,"), "\r\n"), "then click Setup.");
                    Interaction.MsgBox(RuntimeHelpers.GetObjectValue(cMessage), MsgBoxStyle.OkOnly, RuntimeHelpers.GetObjectValue(cTitle));
                }
                else
                {
                    // In hosted mode the install folder is fixed rather than derived from
                    // OutlookDataDir.
                    if (lHosted)
                    {
                        cLawSysInstallFolder = "X:\\Abacus\\";
                    }
                    else
                    {
                        // Same cut as in Startup: "D:\Apps\v23\Data\" gives "D:\Apps\". Here,
                        // though, a missing marker gives "" and shows the warning below.
                        nEndofFolderPos = cAbacusInstallFolder.LastIndexOf("\\v23\\", StringComparison.OrdinalIgnoreCase);
                        if (nEndofFolderPos >= 0)
                        {
                            cLawSysInstallFolder = Strings.Left(cAbacusInstallFolder, nEndofFolderPos + 1);
                        }
                        else
                        {
                            cLawSysInstallFolder = "";
                        }
                    }

                    // The checks run in order, and only the first one that fails shows a message.
                    if (Operators.CompareString(cLawSysInstallFolder, "", false) == 0)
                    {
                        cTitle = "Warning";
                        cMessage = "ZalsaLix Outlook Addin could not determine ZalsaLix install folder.";
                        Interaction.MsgBox(RuntimeHelpers.GetObjectValue(cMessage), MsgBoxStyle.OkOnly, RuntimeHelpers.GetObjectValue(cTitle));
                    }
                    else if (!FolderExists(cLawSysInstallFolder + "Email"))
                    {
                        cTitle = "ZalsaLix Warning";
                        cMessage = "The Email directory (" + cLawSysInstallFolder + "Email\\) could not be accessed." + '\r' + '\n' + "Please verify that the path is accessible and read/write access is provided.";
                        Interaction.MsgBox(RuntimeHelpers.GetObjectValue(cMessage), MsgBoxStyle.OkOnly, RuntimeHelpers.GetObjectValue(cTitle));
                    }
                    else if (!FolderExists(cLawSysInstallFolder + "Docs"))
                    {
                        cTitle = "ZalsaLix Warning";
                        cMessage = "The root folder for saved documents (" + cLawSysInstallFolder + "Docs\\) could not be accessed." + '\r' + '\n' + "Please verify that the path is correct and read/write access is provided.";
                        Interaction.MsgBox(RuntimeHelpers.GetObjectValue(cMessage), MsgBoxStyle.OkOnly, RuntimeHelpers.GetObjectValue(cTitle));
                    }
                    else
                    {
                        ValidZalsaLixEnvironment = true;
                    }
                }

                oSubKey.Close();
            }
            else
            {
                cTitle = "Warning";
                cMessage = "ZalsaLix Outlook Addin could not access user registry.";
                Interaction.MsgBox(RuntimeHelpers.GetObjectValue(cMessage), MsgBoxStyle.OkOnly, RuntimeHelpers.GetObjectValue(cTitle));
            }

            return ValidZalsaLixEnvironment;
        }

        /// <summary>
        /// Asks the Scripting.FileSystemObject COM component, by late binding, whether the folder
        /// exists, and converts the answer to bool.
        /// </summary>
        private bool FolderExists(string sFullPath)
        {
            bool FolderExists;
            object FSO;
            object oResult;
            FSO = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("Scripting.FileSystemObject", ""));
            var arguments = new object[] { sFullPath };
            var argumentNames = (string[])null;
            var argumentTypes = (Type[])null;
            var argumentCopyBack = new bool[] { true };
            oResult = NewLateBinding.LateGet(FSO, null, "FolderExists", arguments, argumentNames, argumentTypes, argumentCopyBack);
            if (argumentCopyBack[0])
                sFullPath = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(arguments[0]), typeof(string));
            FolderExists = Conversions.ToBoolean(oResult);
            return FolderExists;
        }

        /// <summary>
        /// Replaces a marker auto-format rule in the current table view. Its filter picks items
        /// whose DASL mileage property contains "1{", shown in 14-point bold blue Courier New. Each
        /// step's details are passed to OutputDebugString as NUL-terminated text.
        /// </summary>
        public void FormatZalsaLixMessages()
        {
            Microsoft.Office.Interop.Outlook.ViewFont oViewFont0;
            Microsoft.Office.Interop.Outlook.AutoFormatRule objAFRule0;
            Microsoft.Office.Interop.Outlook.TableView olkView;
            Microsoft.Office.Interop.Outlook.AutoFormatRule olkAFR;
            int nAutoFormatRuleCount;
            int nAFRindex;
            string cDBO;
            cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages - Version = 008" + '\0';
            OutputDebugString(ref cDBO);
            // ViewType 0 is olTableView. Only that kind of view is handled, because the cast below
            // needs a TableView.
            if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(Application.ActiveExplorer().CurrentView, null, "ViewType", new object[] { }, null, null, null), 0, false))
            {
                olkView = (Microsoft.Office.Interop.Outlook.TableView)Application.ActiveExplorer().CurrentView;
                nAutoFormatRuleCount = olkView.AutoFormatRules.Count;
                cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages - RuleCount =" + Conversions.ToString(nAutoFormatRuleCount) + '\0';

                OutputDebugString(ref cDBO);
                // Counting down keeps the indexes of rules not yet visited valid when one is
                // removed. Example: among rules 1 to 5, removing 3 shifts 4 and 5 down, but both
                // were already visited.
                for (nAFRindex = nAutoFormatRuleCount; nAFRindex >= 1; nAFRindex -= 1)
                {
                    olkAFR = olkView.AutoFormatRules[nAFRindex];
                    cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages - olkAFR Name=" + olkAFR.Name + '\0';

                    OutputDebugString(ref cDBO);
                    cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages - olkAFR Filter=" + olkAFR.Filter + '\0';

                    OutputDebugString(ref cDBO);
                    // Every rule with "006" in its name is dropped, including the one added below.
                    // Repeated calls therefore leave one copy.
                    if (Strings.InStr(olkAFR.Name, "006", CompareMethod.Binary) != 0)
                    {
                        olkView.AutoFormatRules.Remove(nAFRindex);
                    }
                }

                objAFRule0 = olkView.AutoFormatRules.Add("ZalsaLix Linked Messages 006\0");
                var olkAFR0 = objAFRule0;
                olkAFR0.Filter = "\"http://schemas.microsoft.com/exchange/mileage\" LIKE '%1{%'\0";
                oViewFont0 = olkAFR0.Font;
                oViewFont0.Name = "Courier New";
                oViewFont0.Size = Conversions.ToInteger("14");
                oViewFont0.Bold = true;
                oViewFont0.Color = Microsoft.Office.Interop.Outlook.OlColor.olColorBlue;
                oViewFont0 = null;
                // The rule is created disabled, so it exists in the view without formatting
                // anything yet.
                olkAFR0.Enabled = false;
                olkAFR0 = null;
                // The rules are saved before the view, and the view is then applied so the
                // explorer shows the result.
                olkView.AutoFormatRules.Save();
                olkView.Save();
                olkView.Apply();


                cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages - Step = 3 005" + '\0';

                OutputDebugString(ref cDBO);
                // The second pass re-reads the current view and only logs the rule names, to
                // confirm what was stored.
                olkView = (Microsoft.Office.Interop.Outlook.TableView)Application.ActiveExplorer().CurrentView;
                nAutoFormatRuleCount = olkView.AutoFormatRules.Count;
                cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages Pass 2 - RuleCount =" + Conversions.ToString(nAutoFormatRuleCount) + '\0';

                OutputDebugString(ref cDBO);
                for (nAFRindex = nAutoFormatRuleCount; nAFRindex >= 1; nAFRindex -= 1)
                {
                    olkAFR = olkView.AutoFormatRules[nAFRindex];
                    cDBO = "[AbacusPM] VB10 FormatZalsaLixMessages Pass 2 - olkAFR Name=" + olkAFR.Name + '\0';

                    OutputDebugString(ref cDBO);
                }
            }
        }

        /// <summary>
        /// ItemSend also fires for items other than mail. Only a MailItem goes on, and the others
        /// keep Cancel unchanged.
        /// </summary>
        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            var oMailItem = Item as Microsoft.Office.Interop.Outlook.MailItem;
            if (oMailItem != null)
                LorveLia_ItemSend(oMailItem, ref Cancel);
        }

        /// <summary>
        /// Anything other than mail arriving in the sent folder is ignored.
        /// </summary>
        private void itemEvents_ItemAdd(object Item)
        {
            var oMailItem = Item as Microsoft.Office.Interop.Outlook.MailItem;
            if (oMailItem != null)
                LorveLia_ItemAdd(oMailItem);
        }
    }
}
