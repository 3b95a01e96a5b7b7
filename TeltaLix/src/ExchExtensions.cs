/*
 * Extension methods for EWS appointments, contacts and tasks that read and write custom MAPI
 * extended properties and reload items with property sets supplied by ExchangeClientEWS. Each
 * setter builds an ExtendedPropertyDefinition and stores the string value on the item. Each getter
 * only scans the item's already-loaded ExtendedProperties, so it returns an empty string unless
 * the item was loaded with that property, for example through LoadExtendedProperties.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Exchange.WebServices.Data;

namespace TeltaLix
{
    public static class ExchExtensions
    {
        public static void SetMileage ( this Appointment appointment, string value )
        {
            // A named property: the Common property set plus id 0x8534 identifies it, and
            // GetMileage looks for the same id.
            ExtendedPropertyDefinition pd = new ExtendedPropertyDefinition ( DefaultExtendedPropertySet.Common, 0x8534, MapiPropertyType.String ); //34100
            appointment.SetExtendedProperty ( pd, value );
        } //void SetMileage

        public static void SetBillingInformation ( this Appointment appointment, string value )
        {
            ExtendedPropertyDefinition pd = new ExtendedPropertyDefinition ( DefaultExtendedPropertySet.Common, 0x8535, MapiPropertyType.String ); //34101
            appointment.SetExtendedProperty ( pd, value );
        } //void SetBillingInformation

        public static string GetBillingInformation ( this Appointment appointment )
        {
            string res = "";

            // The match checks Id alone, not the property set, and the first match supplies the
            // value.
            var ep1 = from c in appointment.ExtendedProperties
                      where c.PropertyDefinition.Id == 0x8535 //34101
                      select c;
            // A missing property and a null value both give an empty string, so callers cannot
            // tell them apart.
            if ( ep1.Count () > 0 )
            {
                if ( ep1.First ().Value == null ) res = "";
                else res = ep1.First ().Value.ToString ();
            } //if

            return res;
        } //string GetBillingInformation

        public static string GetMileage ( this Appointment appointment )
        {
            string res = "";

            var ep1 = from c in appointment.ExtendedProperties
                      where c.PropertyDefinition.Id == 0x8534 //34100
                      select c;

            if ( ep1.Count () > 0 )
            {
                if ( ep1.First ().Value == null ) res = "";
                else res = ep1.First ().Value.ToString ();
            } //if

            return res;
        } //string GetMileage()

        public static string GetCustomerID ( this Contact contact )
        {
            string res = "";

            // The match is on Tag rather than Id because SetCustomerID defines a tagged property
            // with no property set.
            var ep1 = from c in contact.ExtendedProperties
                      where c.PropertyDefinition.Tag == 0x3A4A
                      select c;
            if ( ep1.Count () > 0 )
            {
                if ( ep1.First ().Value == null ) res = "";
                else res = ep1.First ().Value.ToString ();
            } //if

            return res;
        } //string GetCustomerID () 

        public static void SetCustomerID ( this Contact contact, string value )
        {
            // This is a tagged property, addressed by tag 0x3A4A alone, unlike the named
            // appointment properties.
            ExtendedPropertyDefinition pd = new ExtendedPropertyDefinition ( 0x3A4A, MapiPropertyType.String );
            contact.SetExtendedProperty ( pd, value );
        } //void SetCustomerID

        public static void LoadExtendedProperties ( this Contact contact )
        {
            // Load fetches the listed properties from the server, which is what fills
            // ExtendedProperties for GetCustomerID.
            PropertySet ps = ExchangeClientEWS.GetContactPropertySet ();
            contact.Load ( ps );
        } //void LoadExtendedProperties

        public static void LoadExtendedProperties ( this Appointment appointment )
        {
            PropertySet ps = ExchangeClientEWS.GetAppointmentPropertySet ();
            appointment.Load ( ps );
        }

        public static void LoadExtendedProperties ( this Microsoft.Exchange.WebServices.Data.Task task )
        {
            task.Load ( ExchangeClientEWS.GetTaskPropertySet () );
        }
    } //class ExchExtensions
} //namespace
