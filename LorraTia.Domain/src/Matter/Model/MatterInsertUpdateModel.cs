using System;
using System.Dynamic;

namespace LorraTia.Domain.Matter.Model
{
    /// <summary>
    /// The base for both matter forms, holding only the fields that an insert or update carries. It
    /// derives from DynamicObject so that MatterCustomFieldModel can accept members that are not
    /// declared. Every property name is fixed by its JsonProperty attribute, so renaming a C#
    /// property does not change the JSON.
    /// </summary>
    [Serializable]
    public class MatterInsertUpdateModel : DynamicObject
    {
        /// <summary>
        /// Private Access
        /// </summary>
        [Newtonsoft.Json.JsonProperty("privateAccess")]
        public bool? privateAccess { get; set; }

        /// <summary>
        /// Access
        /// </summary>
        [Newtonsoft.Json.JsonProperty("access")]
        public string access { get; set; }

        /// <summary>
        /// EW Access
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ewAccess")]
        public string ewAccess { get; set; }

        /// <summary>
        /// Client Name
        /// </summary>
        [Newtonsoft.Json.JsonProperty("matter")]
        public string matter { get; set; }

        /// <summary>
        /// Case Number
        /// </summary>
        [Newtonsoft.Json.JsonProperty("caseNum")]
        public string caseNum { get; set; }

        /// <summary>
        /// Attorney
        /// </summary>
        [Newtonsoft.Json.JsonProperty("attorney")]
        public string attorney { get; set; }

        /// <summary>
        /// Case Code
        /// </summary>
        [Newtonsoft.Json.JsonProperty("caseCode")]
        public string caseCode { get; set; }

        /// <summary>
        /// Court
        /// </summary>
        [Newtonsoft.Json.JsonProperty("court")]
        public string court { get; set; }

        /// <summary>
        /// Opened
        /// </summary>
        [Newtonsoft.Json.JsonProperty("opened")]
        public System.DateTime? opened { get; set; }

        /// <summary>
        /// Closed
        /// </summary>
        [Newtonsoft.Json.JsonProperty("closed")]
        public System.DateTime? closed { get; set; }

        /// <summary>
        /// User Character 1
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userCharacter1")]
        public string userCharacter1 { get; set; }

        /// <summary>
        /// User Character 2
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userCharacter2")]
        public string userCharacter2 { get; set; }

        /// <summary>
        /// User Character 3
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userCharacter3")]
        public string userCharacter3 { get; set; }

        /// <summary>
        /// User Date 1
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userDate1")]
        public DateTime? userDate1 { get; set; }

        /// <summary>
        /// CRT Case Number
        /// </summary>
        [Newtonsoft.Json.JsonProperty("crtCaseNum")]
        public string crtCaseNum { get; set; }

        /// <summary>
        /// Matter Insert Update Model
        /// </summary>
        public MatterInsertUpdateModel()
        {

        }

        /// <summary>
        /// Convert SOAP Matter Insert Update Model to Matter Insert Model
        /// </summary>
        /// <param name="matterModel"></param>
        public MatterInsertUpdateModel(MatterModel matterModel)
        {
            // Reverses the copy done by MatterModel's conversion constructor. Audit stamps, the
            // key and the other read-only fields are left behind, so these values cannot reach an
            // insert or an update. When adding a field here, add it to MatterModel's constructor
            // as well, or the round trip loses it. The argument must not be null, since the first
            // read would throw a NullReferenceException.
            privateAccess = matterModel.privateAccess;
            access = matterModel.access;
            ewAccess = matterModel.ewAccess;
            matter = matterModel.matter;
            caseNum = matterModel.caseNum;
            attorney = matterModel.attorney;
            caseCode = matterModel.caseCode;
            court = matterModel.court;
            // The nullable dates are copied as they are, so an unset opened or closed date stays
            // null instead of turning into DateTime.MinValue.
            opened = matterModel.opened;
            closed = matterModel.closed;
            userCharacter1 = matterModel.userCharacter1;
            userCharacter2 = matterModel.userCharacter2;
            userCharacter3 = matterModel.userCharacter3;
            userDate1 = matterModel.userDate1;
            crtCaseNum = matterModel.crtCaseNum;
        }
    }
}
