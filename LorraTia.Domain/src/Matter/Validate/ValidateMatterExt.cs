/*
 * Validates that an extended matter number was supplied and that it resolves to a record. Any
 * failure is written into the caller's JSResponse under the matterNum key and logged at error
 * level, and the combined check runs the lookup only after the presence check passes.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Web;

namespace LorraTia.Domain.Matter.Validate
{
    public class ValidateMatterExt : IValidateMatterExt
    {


        private IManageMattersExt manageMattersExt = new ManageMattersExt();
        private Logger log = Logger.Instance;
        private string field = "matterNum";
        private string message = "";

        /// <summary>
        /// Existence is judged by a null result from GetMattersExtByUid; the number is passed on
        /// without a blank check.
        /// </summary>
        public bool MatterExtExists<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse)
        {
            MatterExtModel matter = manageMattersExt.GetMattersExtByUid(uvm, matterNum);
            if (matter == null)
            {
                jsResponse.success = false;
                message = "Matter Validation Error. No Matter was found with the submitted ID. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }
            return true;
        }

        public bool MatterExtSupplied<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse)
        {
            if (String.IsNullOrWhiteSpace(matterNum))
            {
                jsResponse.success = false;
                message = "Matter Validation Error. Matter is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }
            return true;

        }

        /// <summary>
        /// A blank number yields only the missing-matter error, and no lookup is made.
        /// </summary>
        public bool MatterSuppliedAndExists<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse)
        {
            if (this.MatterExtSupplied(uvm, matterNum, jsResponse))
            {
                if (this.MatterExtExists(uvm, matterNum, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
