/*
 * Represents a full law-note record. It inherits the editable fields from LawNoteInsertUpdateModel
 * and adds the note's uid, its when date, contact and case numbers, a timestamp, the cpShare flag,
 * and several calculated local and UTC time values. The two constructors convert from the
 * insert/update shape, while the parameterless one gives the map class a blank instance.
 */
using System;

namespace LorraTia.Domain.LawNote.Model
{
    public class LawNoteModel : LawNoteInsertUpdateModel
    {
        public string uid { get; set; }
        public DateTime? when { get; set; }
        public string contactNum { get; set; }
        public string caseNum { get; set; }
        public string appOperator { get; set; }
        public string timeStamp { get; set; }
        /// <summary>
        /// Only LawNoteClientPortalViewModelMap.GetModelMap_ForDetail selects this column; the list
        /// map leaves it out.
        /// </summary>
        public bool? cpShare { get; set; }

        public string calcStartTimeUTC { get; set; }
        public DateTime? calcWhenDateTimeLocal { get; set; }
        public string calcStartTimeLocal { get; set; }
        public DateTime? calcTimeStampLocal { get; set; }
        public DateTime? calcTimeStampUTC { get; set; }
        public string ewAccess { get; set; }
        public string calcTimeticket_uid { get; set; }
        

        /// <summary>
        /// LawNoteClientPortalViewModelMap creates empty instances of this type to pass to
        /// DomainCommon.CreateField.
        /// </summary>
        public LawNoteModel()
        {

        }

        /// <summary>
        /// Builds a model from submitted insert/update values by copying them one by one. uid,
        /// when, timeStamp and the other fields of this class stay null until set elsewhere.
        /// </summary>
        public LawNoteModel(LawNoteInsertUpdateModel lawNoteInsertUpdateModel) {
            time = lawNoteInsertUpdateModel.time;
            type = lawNoteInsertUpdateModel.type;
            note = lawNoteInsertUpdateModel.note;
            billStatus = lawNoteInsertUpdateModel.billStatus;
            access = lawNoteInsertUpdateModel.access;
            privateAccess = lawNoteInsertUpdateModel.privateAccess;
            phone = lawNoteInsertUpdateModel.phone;
            result = lawNoteInsertUpdateModel.result;
            duration = lawNoteInsertUpdateModel.duration;
            calcWhenDateTimeUTC = lawNoteInsertUpdateModel.calcWhenDateTimeUTC;
            contactUid = lawNoteInsertUpdateModel.contactUid;
            matterUid = lawNoteInsertUpdateModel.matterUid;
            calcTimeType = lawNoteInsertUpdateModel.calcTimeType;
            appOperator = lawNoteInsertUpdateModel.appOperator;
        }
    }
}
