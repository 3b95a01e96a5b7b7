/*
 * Six settable properties and no behaviour; uid is text, while pk and entry are a nullable number
 * and date.
 */
using System;

namespace LorraTia.Domain.Setting.Model
{
    public class UserGroupModel
    {
        public String uid { get; set; }
        public Nullable<Int64> pk { get; set; }
        public String who { get; set; }
        public String group { get; set; }
        public String appOperator { get; set; }
        public Nullable<DateTime> entry { get; set; }
    }
}
