using System;

namespace LorraTia.Domain.Matter.Model
{
    /// <summary>
    /// The full matter record returned for reads. It adds the key, identifiers, billing flags and
    /// audit stamps to the fields that can be written. Each property is nullable, so a field absent
    /// from the JSON stays null rather than taking a default.
    /// </summary>
    [Serializable]
    public class MatterModel : MatterInsertUpdateModel
    {
        /// <summary>
        /// Billable Status
        /// </summary>
        [Newtonsoft.Json.JsonProperty("billRec")]
        public bool? billRec { get; set; }

        /// <summary>
        /// Time Stamp
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timeStamp")]
        public string timeStamp { get; set; }

        /// <summary>
        /// Cost Pickup Status. 
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cpShare")]
        public bool? cpShare { get; set; }

        /// <summary>
        /// Unique Identifier for Matter Data
        /// </summary>
        [Newtonsoft.Json.JsonProperty("uid")]
        public string uid { get; set; }

        /// <summary>
        /// Matter Primary Key
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pk")]
        public long? pk { get; set; }

        /// <summary>
        /// Matter Entry date
        /// </summary>
        [Newtonsoft.Json.JsonProperty("entry")]
        public System.DateTime? entry { get; set; }

        /// <summary>
        /// Application Operator
        /// </summary>
        [Newtonsoft.Json.JsonProperty("appOperator")]
        public string appOperator { get; set; }

        /// <summary>
        /// Time Stamp Local
        /// </summary>
        [Newtonsoft.Json.JsonProperty("calcTimeStampLocal")]
        public DateTime? calcTimeStampLocal { get; set; }

        /// <summary>
        /// Time Stamp UTC
        /// </summary>
        [Newtonsoft.Json.JsonProperty("calcTimeStampUTC")]
        public DateTime? calcTimeStampUTC { get; set; }

        /// <summary>
        /// Matter Model
        /// </summary>
        public MatterModel() { }

        /// <summary>
        /// Convert SOAP Matter Insert Update Model to Matter Model
        /// </summary>
        /// <param name="matterInsertUpdateModel"></param>
        public MatterModel(MatterInsertUpdateModel matterInsertUpdateModel)
        {
            // Copies only the fifteen insert/update fields, so billRec, timeStamp, cpShare, uid,
            // pk, entry, appOperator and both calc stamps stay null. Dynamic custom fields are not
            // copied either. The argument must not be null, since the first read would throw a
            // NullReferenceException.
            privateAccess = matterInsertUpdateModel.privateAccess;
            access = matterInsertUpdateModel.access;
            ewAccess = matterInsertUpdateModel.ewAccess;
            matter = matterInsertUpdateModel.matter;
            caseNum = matterInsertUpdateModel.caseNum;
            attorney = matterInsertUpdateModel.attorney;
            caseCode = matterInsertUpdateModel.caseCode;
            court = matterInsertUpdateModel.court;
            opened = matterInsertUpdateModel.opened;
            closed = matterInsertUpdateModel.closed;
            userCharacter1 = matterInsertUpdateModel.userCharacter1;
            userCharacter2 = matterInsertUpdateModel.userCharacter2;
            userCharacter3 = matterInsertUpdateModel.userCharacter3;
            userDate1 = matterInsertUpdateModel.userDate1;
            crtCaseNum = matterInsertUpdateModel.crtCaseNum;
        }
    }
}
