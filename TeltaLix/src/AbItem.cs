/*
 * Defines the item hierarchy that search results hand out. AbItem is an empty common base, AbTask
 * is the abstract task surface, and AbTaskEWS is its EWS implementation, which forwards each
 * member to a wrapped EWS Task. Reads and writes change the wrapped Task object, while the two
 * delete methods act through EWS on that item.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Exchange.WebServices.Data;
using TeltaLix;
namespace TeltaLix
{
    public abstract class AbItem
    {
    }

    public abstract class AbTask : AbItem {
        public abstract AbSensitivity Sensitivity { get; set; }
        public abstract string Id { get; }
        public abstract string Mileage { get; set; }
        public abstract string BillingInformation { get; set; }
        public abstract string Subject { get; set; }
        public abstract DateTime? DueDate { get; set; }
        public abstract string Body { get; set; }
        public abstract AbImportance Importance { get; set; }
        public abstract DateTime LastModifiedTime { get; }
        public abstract bool IsComplete { get; }
        public abstract void Delete();
        public abstract void DeleteMove();
    }
    public class AbTaskEWS : AbTask {
        internal Microsoft.Exchange.WebServices.Data.Task task;

        public override AbSensitivity Sensitivity {
            // Plain casts in both directions convert by underlying number, so each AbSensitivity
            // member must share its value with the EWS Sensitivity member it stands for.
            get { return (AbSensitivity)task.Sensitivity; }
            set { task.Sensitivity = (Sensitivity)value; }
        }
        public override string Id {
            // Returns the UniqueId string of the item's EWS ItemId.
            get { return task.Id.UniqueId; }
        }
        public override string Mileage {
            get { return task.Mileage; }
            set { task.Mileage = value; }
        }
        public override string BillingInformation {
            get { return task.BillingInformation; }
            set { task.BillingInformation = value; }
        }
        public override string Subject {
            get { return task.Subject; }
            set { task.Subject = value; }
        }
        public override DateTime? DueDate {
            get { return task.DueDate; }
            set { task.DueDate = value; }
        }
        public override string Body {
            // A null body, or a null body text, reads as empty string.
            get { return (task.Body?.Text ?? string.Empty); }
            // Empty or whitespace-only text clears the body to null, which the getter reads back
            // as empty. Anything else becomes a plain-text body.
            set { task.Body = String.IsNullOrWhiteSpace(value) ? null! : new MessageBody(Microsoft.Exchange.WebServices.Data.BodyType.Text, value); }
        }
        public override AbImportance Importance {
            // Same numeric-cast rule as Sensitivity, here between AbImportance and EWS Importance.
            get { return (AbImportance)task.Importance; }
            set { task.Importance = (Importance)value; }
        }
        public override DateTime LastModifiedTime
        {
            get { return task.LastModifiedTime; }
        }
        public override bool IsComplete { get { return task.IsComplete; } }

        public AbTaskEWS(Microsoft.Exchange.WebServices.Data.Task t){
            task = t;
        }
        public override void Delete() {
            // HardDelete removes the item permanently, whereas DeleteMove moves it to the Deleted
            // Items folder.
            task.Delete(DeleteMode.HardDelete);
        }
        public override void DeleteMove() {
            task.Delete(DeleteMode.MoveToDeletedItems);
        }
    }
}
