/*
 * Checks zip input and records each failure on a JSResponse: success is set to false, a message is
 * stored under an error key, and the message is logged at ERROR level with the user from uvm. The
 * existence and city/state checks read matching zips through ManageZips, while the supplied checks
 * only test the strings. ZipSuppliedAndExists chains the checks and stops at the first failure.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Service;
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Common;

namespace LorraTia.Domain.Zip.Validate
{
    public class ValidateZip : IValidateZip
    {
        /// <summary>
        /// Lookups go through a fresh ManageZips, so each lookup resolves the connection again from
        /// the passed user.
        /// </summary>
        IManageZips manageZips = new ManageZips();
        private Logger log = Logger.Instance;
        /// <summary>
        /// Error key used by the supplied checks and the city/state check; ZipExists files its
        /// error under CodeType instead.
        /// </summary>
        private string field = "zipNum";
        /// <summary>
        /// Holds the text of the latest failure and is shared by every check on this instance, so
        /// each failure overwrites it.
        /// </summary>
        private string message = "";

        public bool ZipExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse)
        {
            List<Model.ZipModel> zipList = this.manageZips.GetZipsByCode(uvm, Code);
            System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo("en-US", false).TextInfo;
            // CodeType is title-cased with en-US rules for use in the message, so "ZIP CODE"
            // becomes "Zip Code". The original CodeType is still used as the error key.
            string codeType = textInfo.ToTitleCase(CodeType.ToLower());

            // A null or empty result counts as not found.
            if (zipList == null || zipList.Count == 0)
            {
                jsResponse.success = false;
                this.message = codeType + " Validation Error. No " + codeType + " was found with the submitted ID. ";

                jsResponse.error.Add(CodeType, new List<string> { this.message });
                this.log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = this.message,
                    username = uvm.user.webUserID,
                });

                return false;

            }
            return true;
        }

        public bool ZipSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(Code))
            {
                jsResponse.success = false;
                this.message = "Law Code Validation Error. Law Code is required and was not supplied. ";

                // Assigning by key replaces any earlier messages under zipNum, so only the latest
                // failure for that key is kept.
                jsResponse.error[this.field] = new List<string> { this.message };
                this.log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = this.message,
                    username = uvm.user.webUserID,
                });
                return false;
            }
            return true;
        }

        public bool ZipTypeSupplied<T>(UserViewModel uvm, string CodeType, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(CodeType))
            {
                jsResponse.success = false;
                this.message = "Law Code Type Validation Error. Law Code Type is required and was not supplied. ";

                jsResponse.error[this.field] = new List<string> { this.message };
                this.log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = this.message,
                    username = uvm.user.webUserID,
                });
                return false;
            }
            return true;
        }

        public bool ZipSuppliedAndExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse)
        {
            // Code is checked before type, and && stops at the first false. A missing code skips
            // the type check, and a missing type skips the database lookup.
            if (this.ZipSupplied(uvm, Code, jsResponse) && ZipTypeSupplied(uvm, CodeType, jsResponse))
            {
                if (this.ZipExists(uvm, CodeType, Code, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ZipMatchesCityState<T>(UserViewModel uvm, string CodeType, string Code, string city, string state, JSResponse<T> jsResponse)
        {
            // When no zip matches, ZipExists records its own error and this method returns false
            // without adding the city/state message.
            if (ZipExists(uvm, CodeType, Code, jsResponse))
            {
                // The zips are read a second time, because ZipExists does not return its list.
                List<Model.ZipModel> zipList = this.manageZips.GetZipsByCode(uvm, Code);
                foreach (Model.ZipModel item in zipList)
                {
                    // The comparison ignores case through ToUpper, so city "austin" matches
                    // "AUSTIN". A single matching row is enough to pass.
                    if (item.city.ToUpper() == city.ToUpper() && item.state.ToUpper() == state.ToUpper())
                    {
                        return true;
                    }
                }

                jsResponse.success = false;
                this.message = "Zip Validation Error. Zip does not match a city and state. ";

                jsResponse.error[this.field] = new List<string> { this.message };
                this.log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = this.message,
                    username = uvm.user.webUserID,
                });
            }
            // Reached both when the code is unknown and when no row matches the city and state.
            return false;
        }
    }

}
