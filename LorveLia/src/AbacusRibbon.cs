/*
 * Handles the two ribbon buttons, which the btnLink and btnAttach property setters wire up. Each
 * handler drops a click that comes less than 500 ms after its own previous run ended. Otherwise,
 * when ValidZalsaLixEnvironment passes, it calls WakeUpOutlook and then CallAbacusMO with "LINK"
 * or "ATTACH". Each button keeps its own timestamps.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualBasic;

namespace LorveLia
{
    public partial class AbacusRibbon
    {
        private void btnLink_Click(object sender, RibbonControlEventArgs e)
        {
            p_LastLinkClickTimeStart = DateAndTime.Now;
            int LastClickTimeCalc;

            // While the end time still equals p_InitialValueOfDateVariable, no Link click has
            // finished yet, so 1000 is used to let the first click through.
            if (DateTime.Compare(p_LastLinkClickTimeEnd,p_InitialValueOfDateVariable) == 0)
            {
                LastClickTimeCalc = 1000;
            }
            else
            {
                // Milliseconds since midnight, taken from the time of day only. For example, a
                // previous end of 10:00:00.200 gives 36000200 and a click at 10:00:00.600 gives
                // 36000600, so the gap is 400 and the click is dropped.
                LastClickTimeCalc = p_LastLinkClickTimeStart.Hour * 3600 * 1000 + p_LastLinkClickTimeStart.Minute * 60 * 1000 + p_LastLinkClickTimeStart.Second * 1000 + p_LastLinkClickTimeStart.Millisecond;
                LastClickTimeCalc = LastClickTimeCalc - (p_LastLinkClickTimeEnd.Hour * 3600 * 1000 + p_LastLinkClickTimeEnd.Minute * 60 * 1000 + p_LastLinkClickTimeEnd.Second * 1000 + p_LastLinkClickTimeEnd.Millisecond);
            }

            if (LastClickTimeCalc >= 500)
            {   
                //block the second click if clicked the second time within 0.5 second
                if (Globals.LorveLia.ValidZalsaLixEnvironment() == true )
                {
                    Globals.LorveLia.WakeUpOutlook();
                    bool cancel = false;
                    Globals.LorveLia.CallAbacusMO("LINK", null, ref cancel);
                }
            }

            // Set after the call and even for dropped clicks, so a slow call or repeated clicking
            // moves the 500 ms window forward.
            p_LastLinkClickTimeEnd = DateAndTime.Now;
        }

        private void btnAttach_Click(object sender, RibbonControlEventArgs e)
        {
            p_LastAttachClickTimeStart = DateAndTime.Now;
            int LastClickTimeCalc;

            // Same debounce as btnLink_Click, using the separate Attach timestamps.
            if (DateTime.Compare(p_LastAttachClickTimeEnd, p_InitialValueOfDateVariable) == 0)
            {
                LastClickTimeCalc = 1000;
            }
            else
            {
                LastClickTimeCalc = p_LastAttachClickTimeStart.Hour * 3600 * 1000 + p_LastAttachClickTimeStart.Minute * 60 * 1000 + p_LastAttachClickTimeStart.Second * 1000 + p_LastAttachClickTimeStart.Millisecond;
                LastClickTimeCalc = LastClickTimeCalc - (p_LastAttachClickTimeEnd.Hour * 3600 * 1000 + p_LastAttachClickTimeEnd.Minute * 60 * 1000 + p_LastAttachClickTimeEnd.Second * 1000 + p_LastAttachClickTimeEnd.Millisecond);
            }

            if (LastClickTimeCalc >= 500)
            {
                //block the second click if clicked the second time within 0.5 second
                if (Globals.LorveLia.ValidZalsaLixEnvironment() == true)
                {
                    Globals.LorveLia.WakeUpOutlook();

                    bool cancel = false;
                    Globals.LorveLia.CallAbacusMO("ATTACH", null, ref cancel);
                }
            }

            p_LastAttachClickTimeEnd = DateAndTime.Now;
        }
    }
}
