/*
 * Holds the save check for law audit trail models; ValidateAuditTrailSave returns true for any
 * model and response it is given, without reading either of them.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.AuditTrail.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.AuditTrail.Model;

namespace LorraTia.Domain.AuditTrail.Validate
{
    public class ValidateAuditTrail
    {
        private IManageAuditTrails manageAuditTrails = new ManageAuditTrails();

        private Logger log = Logger.Instance;

        private string field = "auditTrailNum";
        private string message = "";

        public bool ValidateAuditTrailSave<T>(UserViewModel uvm, AuditTrailLawModel model, JSResponse<T> jsResponse)
        {
            bool valid = true;

            return valid;
        }
    }
}
