/*
 * Groups a law note with a matter, a contact and a string dictionary of extra note values. Both
 * constructors create every nested object, so a new view model has no null members.
 */
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;

namespace LorraTia.Domain.LawNote.Model
{
    public class LawNoteViewModel
    {
        public LawNoteModel lawNote;
        public ExtraFields extraFields;
        public LawNoteViewModel()
        {
            lawNote = new LawNoteModel();
            extraFields = new ExtraFields();
        }
    }

    public class ExtraFields
    {
        public System.Collections.Generic.Dictionary<string, string> note;
        public MatterModel matter;
        public ContactModel contact;
        public ExtraFields()
        {
            note = new System.Collections.Generic.Dictionary<string, string>();
            matter = new MatterModel();
            contact = new ContactModel();
        }
    }
}
