/*
 * Holds one LawSys row together with a time zone offset, which the mapper reads from an extra
 * offset column.
 */
namespace LorraTia.Domain.Setting.Model
{
    public class LawSysModel
    {
        public long? pk { get; set; }
        public string timezone { get; set; }
        public string dateformat { get; set; }
        public bool? allowClientPortalAccess { get; set; }
        public bool? allowMobileAccess { get; set; }
        /// <summary>
        /// Not nullable, so a missing or unparsable offset is stored as 0.
        /// </summary>
        public int calcTimezoneOffset_DbToUTC { get; set; }

        public int? roundStyle { get; set; }

        public long docServiceType { get; set; }

        public string zalsaLixVersion { get; set; }

        public string forceOut { get; set; }
        //End Lawsys Model

    }
}
