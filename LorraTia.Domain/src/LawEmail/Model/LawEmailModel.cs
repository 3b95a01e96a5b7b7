/*
 * Describes a full LawEmail record. It extends the insert/update fields with record identity, case
 * and contact numbers, the sending host, billing and reply state, access settings and local/UTC
 * time variants. Its copying constructor and the one in LawEmailInsertUpdateModel convert between
 * the two shapes.
 */
using System;
using System.Linq;

namespace LorraTia.Domain.LawEmail.Model
{
    public class LawEmailModel : LawEmailInsertUpdateModel
    {
        //LawEmail model
        public string uid { get; set; }
        public string caseNum { get; set; }
        public string contactNum { get; set; }
        public string hostId { get; set; }
        public string host { get; set; }
        public string toExtra { get; set; }
        public DateTime? when { get; set; }
        public DateTime? entryDate { get; set; }
        public string appOperator { get; set; }
        public string orgUserId { get; set; }
        public string billStatus { get; set; }
        public bool? isReplied { get; set; }
        public bool? isForwarded { get; set; }
        /// <summary>
        /// Nullable like every value-type property here, so a model built through the copying
        /// constructor has pk null until a caller sets it.
        /// </summary>
        public long? pk { get; set; }
        public bool? cpShare { get; set; }
        public string calcStartTimeUTC { get; set; }
        public DateTime? calcWhenDateTimeLocal { get; set; }
        public string calcStartTimeLocal { get; set; }
        public string ewAccess { get; set; }
        public string note { get; set; }
        public bool? attachment { get; set; }
        public string timeStamp { get; set; }
        public DateTime? calcTimeStampLocal { get; set; }
        public DateTime? calcTimeStampUTC { get; set; }

        /// <summary>
        /// Leaves every property null, including the inherited ones.
        /// </summary>
        public LawEmailModel()
        {
        }

        /// <summary>
        /// Copies the shared fields, body included; every field declared in this class stays null
        /// after this constructor.
        /// </summary>
        public LawEmailModel(LawEmailInsertUpdateModel lawEmailInsertUpdateModel)
        {
            // A round trip from LawEmailModel to LawEmailInsertUpdateModel and back keeps the
            // shared fields. It loses uid, pk and every other property this class declares.
            this.contactUid = lawEmailInsertUpdateModel.contactUid;
            this.matterUid = lawEmailInsertUpdateModel.matterUid;
            this.subject = lawEmailInsertUpdateModel.subject;
            this.from = lawEmailInsertUpdateModel.from;
            this.to = lawEmailInsertUpdateModel.to;
            this.time = lawEmailInsertUpdateModel.time;
            this.duration = lawEmailInsertUpdateModel.duration;
            this.cc = lawEmailInsertUpdateModel.cc;
            this.bcc = lawEmailInsertUpdateModel.bcc;
            this.body = lawEmailInsertUpdateModel.body;
            this.privateAccessOperator = lawEmailInsertUpdateModel.privateAccessOperator;
            this.isPrivateAccess = lawEmailInsertUpdateModel.isPrivateAccess;
            this.calcWhenDateTimeUTC = lawEmailInsertUpdateModel.calcWhenDateTimeUTC;
            this.calcTimeType = lawEmailInsertUpdateModel.calcTimeType;

        }
    }
}
