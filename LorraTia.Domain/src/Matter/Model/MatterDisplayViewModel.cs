/*
 * Carries a flat set of nullable matter fields for display. It is filled either by setting
 * properties after the parameterless constructor or by the second constructor, which takes each
 * same-named value from a MatterModel. Nothing is computed or checked; the class only holds
 * values.
 */
using System;

namespace LorraTia.Domain.Matter.Model
{
    public class MatterDisplayViewModel
    {
        /// <summary>
        /// A null flag means the value was never set, which a plain bool could not express; the
        /// other value-type properties below are nullable for the same reason.
        /// </summary>
        public bool? billRec
        {
            get; set;
        }
        /// <summary>
        /// Kept as text, unlike the calculated local and UTC stamps further down, so assigning it
        /// involves no parsing.
        /// </summary>
        public string timeStamp
        {
            get; set;
        }
        public bool? cpShare
        {
            get; set;
        }
        public string uid
        {
            get; set;
        }
        public long? pk
        {
            get; set;
        }
        public DateTime? entry
        {
            get; set;
        }
        public string appOperator
        {
            get; set;
        }
        public DateTime? calcTimeStampLocal
        {
            get; set;
        }
        public DateTime? calcTimeStampUTC
        {
            get; set;
        }
        public string crtCaseNum
        {
            get; set;
        }
        public bool? privateAccess
        {
            get; set;
        }
        public string access
        {
            get; set;
        }
        public string ewAccess
        {
            get; set;
        }
        public string matter
        {
            get; set;
        }
        public string caseNum
        {
            get; set;
        }
        public string attorney
        {
            get; set;
        }
        public string caseCode
        {
            get; set;
        }
        public string court
        {
            get; set;
        }
        public DateTime? opened
        {
            get; set;
        }
        public DateTime? closed
        {
            get; set;
        }
        public string userCharacter1
        {
            get; set;
        }
        public string userCharacter2
        {
            get; set;
        }
        public string userCharacter3
        {
            get; set;
        }
        public DateTime? userDate1
        {
            get; set;
        }
        /// <summary>
        /// Leaves every property null, for callers that set values one by one afterwards.
        /// </summary>
        public MatterDisplayViewModel() { }

        /// <summary>
        /// Assigns each property above from the same-named member of the model, one for one. A null
        /// argument throws NullReferenceException at the first read. A property added to this class
        /// must also be assigned here, or it stays null when this constructor is used.
        /// </summary>
        public MatterDisplayViewModel(MatterModel matterModel)
        {
            billRec = matterModel.billRec;
            timeStamp = matterModel.timeStamp;
            cpShare = matterModel.cpShare;
            uid = matterModel.uid;
            pk = matterModel.pk;
            entry = matterModel.entry;
            appOperator = matterModel.appOperator;
            calcTimeStampLocal = matterModel.calcTimeStampLocal;
            calcTimeStampUTC = matterModel.calcTimeStampUTC;
            crtCaseNum = matterModel.crtCaseNum;
            privateAccess = matterModel.privateAccess;
            access = matterModel.access;
            ewAccess = matterModel.ewAccess;
            matter = matterModel.matter;
            caseNum = matterModel.caseNum;
            attorney = matterModel.attorney;
            caseCode = matterModel.caseCode;
            court = matterModel.court;
            opened = matterModel.opened;
            closed = matterModel.closed;
            userCharacter1 = matterModel.userCharacter1;
            userCharacter2 = matterModel.userCharacter2;
            userCharacter3 = matterModel.userCharacter3;
            userDate1 = matterModel.userDate1;
        }
    }
}
