/*
 * Two serializable data shapes for a link between a matter and a contact.
 * MatterToContactxRefInsertUpdateModel holds the four values a caller may write (type, contactuid,
 * matteruid, description), and MatterToContactxRefModel extends it with the stored and looked-up
 * values such as pk, uid, entry, caseNum, last and cpShare. Each class has a constructor that
 * copies those four shared values from the other, so the service can turn incoming input into a
 * full model and turn an empty model into an input template.
 */
using Newtonsoft.Json;
using System;

namespace LorraTia.Domain.MatterToContactxRef.Model
{

    [Serializable()]
    public class MatterToContactxRefModel : MatterToContactxRefInsertUpdateModel
    {
        [JsonProperty("pk")]
        public long? pk { get; set; }
        [JsonProperty("uid")]
        public string uid { get; set; }
        [JsonProperty("entry")]
        public DateTime? entry { get; set; }
        /// <summary>
        /// The C# name is appOperator but the JSON name is "operator", so JSON payloads and the
        /// field list in the view map use different spellings for the same value.
        /// </summary>
        [JsonProperty("operator")]
        public string appOperator { get; set; }
        [JsonProperty("contactNum")]
        public string contactNum { get; set; }
        [JsonProperty("caseNum")]
        public string caseNum { get; set; }
        [JsonProperty("matter")]
        public string matter { get; set; }
        [JsonProperty("last")]
        public string last { get; set; }

        /// <summary>
        /// Redeclares description and hides the base property, so code that reads through a
        /// MatterToContactxRefModel reference, including both copy constructors, uses this property
        /// and not the inherited one.
        /// </summary>
        [JsonProperty("description")]
        public string description { get; set; }
        [JsonProperty("cpShare")]
        public bool? cpShare { get; set; }
        public MatterToContactxRefModel()
        {
        }
        /// <summary>
        /// Copies only the four writable values. pk, uid, entry and the display fields stay null
        /// until defaults, lookups or a database read fill them.
        /// </summary>
        public MatterToContactxRefModel(MatterToContactxRefInsertUpdateModel matterToContactxRefInsertUpdateModel)
        {


            this.contactuid = matterToContactxRefInsertUpdateModel.contactuid;
            this.matteruid = matterToContactxRefInsertUpdateModel.matteruid;
            this.type = matterToContactxRefInsertUpdateModel.type;
            this.description = matterToContactxRefInsertUpdateModel.description;
        }

    }


    [Serializable()]
    public class MatterToContactxRefInsertUpdateModel : System.Dynamic.DynamicObject
    {

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("contactuid")]
        public string contactuid { get; set; }

        [JsonProperty("matteruid")]
        public string matteruid { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        public MatterToContactxRefInsertUpdateModel()
        {
        }


        /// <summary>
        /// GetInsertUpdateTemplate calls this with an empty model, so the template it returns has
        /// all four values null.
        /// </summary>
        public MatterToContactxRefInsertUpdateModel(MatterToContactxRefModel matterToContactxRefModel)
        {


            this.type = matterToContactxRefModel.type;
            this.contactuid = matterToContactxRefModel.contactuid;
            this.matteruid = matterToContactxRefModel.matteruid;
            this.description = matterToContactxRefModel.description;
        }
    }
}
