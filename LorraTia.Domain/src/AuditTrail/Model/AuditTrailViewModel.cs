/*
 * Holds one audit row together with related display data for it: note entries as string pairs, a
 * matter and a contact. Both constructors create every member, so none of them starts out null.
 */
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.AuditTrail.Model
{
    public class AuditTrailViewModel
    {
        public AuditTrailLawModel auditTrail;
        public ExtraFields extraFields;

        public AuditTrailViewModel()
        {
            auditTrail = new AuditTrailLawModel();
            extraFields = new ExtraFields();
        }
    }
    public class ExtraFields
    {
        public Dictionary<string,string> note;
        public MatterModel matter;
        public ContactModel contact;

        public ExtraFields()
        {
            note = new Dictionary<string, string>();
            matter = new MatterModel();
            contact = new ContactModel();
        }
    }
}
