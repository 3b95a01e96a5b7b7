/*
 * Carries the note values a caller may set when creating or editing a law note; LawNoteModel
 * extends it with identity, timestamp and calculated fields.
 */
using System;

namespace LorraTia.Domain.LawNote.Model
{
    public class LawNoteInsertUpdateModel
    {

        public string time { get; set; }
        public string type { get; set; }
        public string note { get; set; }
        public string billStatus { get; set; }
        public string access { get; set; }
        /// <summary>
        /// Nullable, so null means no value was supplied, which is distinct from false.
        /// </summary>
        public bool? privateAccess { get; set; }
        public string phone { get; set; }
        public string result { get; set; }
        public decimal? duration { get; set; }
        public DateTime? calcWhenDateTimeUTC { get; set; }
        public string calcTimeType { get; set; }
        public string contactUid { get; set; }
        public string matterUid { get; set; }
        public string appOperator { get; set; }

        public LawNoteInsertUpdateModel() { }
        /// <summary>
        /// Narrows a full LawNoteModel to this shape by copying its values property by property.
        /// uid, when, timeStamp and other fields declared only on LawNoteModel are dropped.
        /// </summary>
        public LawNoteInsertUpdateModel(LawNoteModel lawNoteModel)
        {
            time = lawNoteModel.time;
            contactUid = lawNoteModel.contactUid;
            matterUid = lawNoteModel.matterUid;
            type = lawNoteModel.type;
            note = lawNoteModel.note;
            billStatus = lawNoteModel.billStatus;
            access = lawNoteModel.access;
            privateAccess = lawNoteModel.privateAccess;
            phone = lawNoteModel.phone;
            result = lawNoteModel.result;
            calcWhenDateTimeUTC = lawNoteModel.calcWhenDateTimeUTC;
            calcTimeType = lawNoteModel.calcTimeType;
            appOperator = lawNoteModel.appOperator;
        }
    }
}
