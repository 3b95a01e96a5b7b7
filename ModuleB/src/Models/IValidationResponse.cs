/*
 * Collects validation results: a new response starts as success with an empty error list, and
 * OnLoadExecute_Done shows every errorMsg when success is false.
 */
using System.Collections.Generic;

namespace ModuleB.Models
{
    public class IValidationResponse
    {
        public bool success { get; set; }
        public List<ValidationError> validationErrors { get; set; }
        public IValidationResponse()
        {
            validationErrors = new List<ValidationError>();
            success = true;
        }
    }
    public class ValidationError
    {
        public string fieldName { get; set; }
        public string errorMsg { get; set; }
    }
}
