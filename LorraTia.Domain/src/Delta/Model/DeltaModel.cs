/*
 * Holds delta result shapes: a generic pair of change-type and model strings, and a result with a
 * refresh flag and four object slots for upserted, deleted, lost-access and owner-changed data.
 */
using LorraTia.Common.Models;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.User.Model;


namespace LorraTia.Domain.Delta.Model
{
    public class DeltaModel<Model>
    {
        public string changeType { get; set; }
        public string model { get; set; }
    }
    public class DeltaModel
    {
        public bool RefreshRequired { get; set; }
        public object Upserted { get; set; }
        public object Deleted { get; set; }
        public object LostAccessTo { get; set; }
        public object OwnerChanged { get; set; }

    }
}
