/*
 * DocumentViewModel pairs a DocumentModel with ExtraFields, and its constructor creates both.
 * ExtraFields initialises its where, type and status dictionaries and its Matter and Contact
 * models inline, so none of these fields is null on a new instance.
 */
using LorraTia.Domain.BillingDetail.Model;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.Matter.Model;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;

namespace LorraTia.Domain.Document.Model
{
    public class DocumentViewModel
    {
        public DocumentModel document;
        public ExtraFields extraFields;

        public DocumentViewModel()
        {
            document = new DocumentModel();
            extraFields = new ExtraFields();
        }

    }
    public class ExtraFields
    {
        public Dictionary<string, string> where = new Dictionary<string, string>();
        public Dictionary<string, string> type = new Dictionary<string, string>();
        public Dictionary<string, string> status = new Dictionary<string, string>();
        public MatterModel matter = new MatterModel();
        public ContactModel contact = new ContactModel();
    }
}
