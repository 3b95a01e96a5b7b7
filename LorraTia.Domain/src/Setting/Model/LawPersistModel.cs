/*
 * Holds the fields of one LawPersist row. settingValue has no column in LawPersistModelMap, so
 * rows read from the table leave it null.
 */
using LorraTia.Domain.User.Model;
using System;
using System.Web;

namespace LorraTia.Domain.Setting.Model
{
    public class LawPersistModel
    {
        public Int64? pk { get; set; }
        public string appOperator { get; set; }
        public string json { get; set; }
        public string note { get; set; }
        public string settingName { get; set; }
        public object settingValue { get; set; }
    }
}
