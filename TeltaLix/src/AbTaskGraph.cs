using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.Attachments;

namespace TeltaLix
{
    internal class AbTaskGraph : AbTask
    {
        /// <summary>
        /// The wrapped Graph task; it is never null, because the constructor rejects null, and all
        /// property getters and setters read and write it in place.
        /// </summary>
        private readonly TodoTask _task;
        /// <summary>
        /// Set to true by SetFlagIfChanged whenever a setter receives a different value; it is
        /// never cleared here, only through the Changed setter.
        /// </summary>
        private bool _changed = false;
        /// <summary>
        /// Local copy of the billing text, returned when AdditionalData has no BillingInformation
        /// entry.
        /// </summary>
        private string _BillingInformation;
        internal bool Changed { 
            get 
            { return _changed; } 
            set 
            { _changed = value; } 
        }

        /// <summary>
        /// Treats null and empty as equal. Two empty values, or two equal non-empty values, return
        /// false. Any other pair ("a" to "", "" to "a", "a" to "b") sets _changed and returns true.
        /// </summary>
        private bool SetFlagIfChanged(string val1, string val2)
        {
            if (string.IsNullOrEmpty(val1))
            {
                if (string.IsNullOrEmpty(val2)) return false;
            }
            else if (!string.IsNullOrEmpty(val2))
            {
                if (val1 == val2) return false;
            }
            _changed = true;
            return true;
        }

        internal TodoTask task { get { return _task; } }

        public AbTaskGraph(Microsoft.Graph.Models.TodoTask task)
        {
            // A null task throws at once, so no member needs to check _task for null.
            _task = task ?? throw new ArgumentNullException(nameof(task));
        }

        public override AbSensitivity Sensitivity
        {
            get
            {
                throw new NotImplementedException("Graph API does not support sensitivity");
            }
            set
            {
                throw new NotImplementedException("Graph API does not support sensitivity");
            }
        }

        public override string Id => _task.Id;

        public override string Mileage
        {
            get
            {
                object val;
                // The value comes from the task's AdditionalData under the key "mileage"; if there
                // is no dictionary or no key, the result is null.
                if (_task.AdditionalData != null && _task.AdditionalData.TryGetValue("mileage", out val))
                {
                    return val.ToString();
                }
                return null;
            }
            set
            {
                if (SetFlagIfChanged(Mileage, value))
                {
                    // An empty value removes the key instead of storing an empty string, so the
                    // getter then returns null.
                    if (string.IsNullOrEmpty(value))
                    {
                        if (_task.AdditionalData != null && _task.AdditionalData.ContainsKey("mileage"))
                        {
                            _task.AdditionalData.Remove("mileage");
                        }
                    }
                    else
                    {
                        // AdditionalData may be null on a task, so it is created before the first
                        // write.
                        if (_task.AdditionalData == null)
                        {
                            _task.AdditionalData = new Dictionary<string, object>();
                        }
                        _task.AdditionalData["mileage"] = value;
                    }
                }
            }
        }

        public override string BillingInformation { 
            get 
            { 
                // As of 2025-01 Graph still does not support creating/updating the 
                // BillingInfo field on Tasks it seems. So we have to save it off.
                object val;
                // An AdditionalData entry takes precedence over the _BillingInformation field.
                if (_task.AdditionalData != null && _task.AdditionalData.TryGetValue("BillingInformation", out val))
                {
                    return val.ToString();
                }
                return _BillingInformation; 
            } 

            set 
            {
                if (!SetFlagIfChanged(BillingInformation, value)) return;

                // The field is updated as well as AdditionalData, so the getter still returns the
                // new value if the dictionary entry is missing.
                _BillingInformation = value;

                // As of 2025-01 Graph still does not support creating/updating the 
                // BillingInfo field on Tasks it seems. So we have to save it off.
                if (string.IsNullOrEmpty(value))
                {
                    if (_task.AdditionalData != null && _task.AdditionalData.ContainsKey("BillingInformation"))
                    {
                        _task.AdditionalData.Remove("BillingInformation");
                    }
                }
                else
                {
                    if (_task.AdditionalData == null)
                    {
                        _task.AdditionalData = new Dictionary<string, object>();
                    }
                    _task.AdditionalData["BillingInformation"] = value;
                }
            } 
        }

        public override string Subject { 
            get { return _task.Title; } 
            set {
                if (!SetFlagIfChanged(Subject, value)) return;
                _task.Title = value;
            } 
        }

        public override DateTime? DueDate
        {
            get
            {
                // NB in Graph API times are stored in UTC, we always want local times.
                DateTime? dt = null;
                // The Graph DateTimeTimeZone is converted to a DateTime; a missing DueDateTime
                // leaves dt null.
                if (_task.DueDateTime?.ToDateTime() is DateTime dt2) dt = dt2;

                if (dt != null)
                {
                    // Only the date part is kept, with kind Unspecified, so a due value at 14:30
                    // on some day comes back as midnight of that day.
                    dt = DateTime.SpecifyKind(((DateTime)dt).Date, DateTimeKind.Unspecified);
                }

                return dt;
            }
            set
            {
                // Old and new values are compared as round-trip "o" strings, which include the
                // time and the kind. A Local or Utc value carries an offset or "Z", while the
                // getter always returns Unspecified.
                if (!SetFlagIfChanged(DueDate?.ToString("o"), value?.ToString("o"))) return;

                // A null value removes the DueDateTime object altogether.
                if (value == null)
                {
                    _task.DueDateTime = null;
                    return;
                }
                if (_task.DueDateTime == null) _task.DueDateTime = new DateTimeTimeZone();

                // The value is written without any offset; the time zone is named separately on
                // the next line.
                _task.DueDateTime.DateTime = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
                // The local zone's identifier is stored alongside the date.
                _task.DueDateTime.TimeZone = TimeZoneInfo.Local.Id;
            }
        }

        public override string Body { 
            get 
            { 
                return _task.Body?.Content;
            }
            set 
            {
                // A null body replacing an empty one counts as no change, so Body stays as it is.
                if (!SetFlagIfChanged(Body, value)) return;

                if (value == null)
                {
                    _task.Body = null;
                }
                else
                {
                    // Content is always marked as plain text, whatever the string contains.
                    if (_task.Body == null) _task.Body = new ItemBody();

                    _task.Body.Content = value;
                    _task.Body.ContentType = BodyType.Text;
                }
            }
        }

        public override AbImportance Importance 
        {
            get
            {
                // A missing importance reads as Normal, so Normal and null cannot be told apart
                // here.
                if (_task.Importance == null) return AbImportance.Normal;
                switch (_task.Importance.Value)
                {
                    case Microsoft.Graph.Models.Importance.Low:
                        return AbImportance.Low;

                    case Microsoft.Graph.Models.Importance.High:
                        return AbImportance.High;
                }
                return AbImportance.Normal;
            }
            set 
            {
                // The comparison uses the enum names, so setting the value the getter already
                // returns is a no-op.
                if (!SetFlagIfChanged(Importance.ToString(), value.ToString())) return;

                switch(value)
                {
                    case AbImportance.Low:
                        _task.Importance = Microsoft.Graph.Models.Importance.Low;
                        return;

                    case AbImportance.High:
                        _task.Importance = Microsoft.Graph.Models.Importance.High;
                        return;
                }
                // Normal and any AbImportance value other than Low and High are written as Normal.
                _task.Importance = Microsoft.Graph.Models.Importance.Normal;
            }
        }

        public override DateTime LastModifiedTime
        {
            get
            {
                // DateTimeOffset.DateTime drops the offset and has Unspecified kind, which
                // ToLocalTime treats as UTC. A missing timestamp gives DateTime.MinValue.
                return _task.LastModifiedDateTime?.DateTime.ToLocalTime() ?? DateTime.MinValue;
            }
        }


        public override bool IsComplete
        {
            get
            {
                // Only the Completed status counts; every other status, or a missing one, reads as
                // incomplete.
                return (_task.Status == Microsoft.Graph.Models.TaskStatus.Completed);
            }
        }

        public override void Delete()
        {
            throw new NotImplementedException();
        }

        public override void DeleteMove()
        {
            throw new NotImplementedException();
        }

    }
}
