/*
 * Holds the email fields a caller supplies when inserting or updating a LawEmail record. The
 * second constructor copies exactly these fields out of a full LawEmailModel, which is itself a
 * subclass of this type, leaving everything else behind.
 */
using System;
using System.Linq;

namespace LorraTia.Domain.LawEmail.Model
{
    public class LawEmailInsertUpdateModel
    {
        // LawEmail
        public string contactUid { get; set; }
        public string matterUid { get; set; }
        public string subject { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string time { get; set; }
        public decimal? duration { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string body { get; set; }
        public string privateAccessOperator { get; set; }
        public bool? isPrivateAccess { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than defaulting to DateTime.MinValue.
        /// </summary>
        public DateTime? calcWhenDateTimeUTC { get; set; }
        public string calcTimeType { get; set; }

        public LawEmailInsertUpdateModel()
        {
        }

        /// <summary>
        /// This is a narrowing copy: properties that only LawEmailModel declares, such as uid,
        /// caseNum, pk or timeStamp, are dropped. A field added to this class must also be added
        /// here and to the matching LawEmailModel constructor, or it will silently go missing in
        /// one direction.
        /// </summary>
        public LawEmailInsertUpdateModel(LawEmailModel lawEmailModel)
        {
            this.contactUid = lawEmailModel.contactUid;
            this.matterUid = lawEmailModel.matterUid;
            this.subject = lawEmailModel.subject;
            this.from = lawEmailModel.from;
            this.to = lawEmailModel.to;
            this.time = lawEmailModel.time;
            this.duration = lawEmailModel.duration;
            this.cc = lawEmailModel.cc;
            this.bcc = lawEmailModel.bcc;
            this.body = lawEmailModel.body;
            this.privateAccessOperator = lawEmailModel.privateAccessOperator;
            this.isPrivateAccess = lawEmailModel.isPrivateAccess;
            this.calcWhenDateTimeUTC = lawEmailModel.calcWhenDateTimeUTC;
            this.calcTimeType = lawEmailModel.calcTimeType;
        }
    }
}
