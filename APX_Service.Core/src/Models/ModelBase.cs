/*
 * Validates a model's data annotations and turns any failures into one exception whose message
 * starts with the model name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace APX_Service.Core.Models
{
    public class ModelBase
    {
        protected string _modelName;

        public ModelBase(string modelName)
        {
            _modelName = modelName;
        }

        public virtual void Validate()
        {
            var context = new ValidationContext(this);
            List<ValidationResult> results = new List<ValidationResult>();

            // The final true makes Validator run every attribute on each property, not just
            // Required.
            if (!Validator.TryValidateObject(this, context, results, true))
            {
                throw new Exception("Invalid " + _modelName + " " + GetValidationResults(results));
            }
        }

        protected string GetValidationResults(List<ValidationResult> results)
        {
            string validationResults = "";
            foreach (var result in results)
            {
                // Each error goes on its own line after " - ", so the message lists failures one
                // per line.
                validationResults += Environment.NewLine + " - " + result.ErrorMessage;
            }

            return validationResults;
        }
    }
}
