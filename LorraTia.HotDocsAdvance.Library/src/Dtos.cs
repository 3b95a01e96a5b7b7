/*
 * Declares the data shapes exchanged with the REST service: plain classes with public
 * auto-properties and no logic. They serve as targets for deserialized responses and as request
 * bodies. Declared without access modifiers, the classes are internal to this library. Property
 * casing differs from class to class, and several ids and dates are kept as strings rather than
 * Guid or DateTime.
 */
using System;
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    class AccountDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string AccountType { get; set; }
    }

    /// <summary>
    /// Holds the error fields in PascalCase; ResponseObjectError below has the same three in
    /// camelCase plus a friendly type and extra data.
    /// </summary>
    class AdvanceErrorDto
    {
        public string ErrorType { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
    }

    class AssemblySessionDocumentDto    {        
        public string Title { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// The response type read by BeginAssemblySession. HdaSessionId is a Guid, while CoreSessionId
    /// stays a string.
    /// </summary>
    class AssemblySessionDto
    {
        public Guid HdaSessionId { get; set; }
        public string CoreSessionId { get; set; }
        public string InterviewJsUrl { get; set; }
        public string ServiceMetadataUrl { get; set; }
    }

    /// <summary>
    /// Status is an int here, whereas AssemblySessionStatusDto.Status is a string.
    /// DownloadExpireTime is text rather than a DateTime, so comparing it with a time needs parsing
    /// first.
    /// </summary>
    class AssemblySessionFinishCurrentInterviewDto
    {
        public int Status { get; set; }
        public List<string> AvailableDocuments { get; set; }
        public List<string> AssemblyErrors { get; set; }
        public int UnansweredVariables { get; set; }
        public bool HasPendingItems { get; set; }
        public string ContinueNextInterviewUrl { get; set; }
        public string ReturnToInterviewUrl { get; set; }
        public string DownloadExpireTime { get; set; }
    }

    class AssemblySessionStatusDto
    {
        public string Status { get; set; }
        public bool HasInterview { get; set; }
        /// <summary>
        /// Typed as decimal, so a fractional idle duration keeps its fraction.
        /// </summary>
        public decimal InterviewIdleDuration { get; set; }
        public string DocumentsUrl { get; set; }
        public string AnswersUrl { get; set; }
        public List<string> Errors { get; set; }
    }

    class DocumentDetailDto
    {
        public Guid DocumentId { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; }
    }
    /// <summary>
    /// The element type GetDocumentList reads. documentId and assemblySessionId are strings, so
    /// they are not checked as GUIDs when the JSON is read.
    /// </summary>
    class DocumentDto
    {
        public string documentId { get; set; }
        /// <summary>
        /// Carried as received; GetDocumentList returns documents in response order and does not
        /// sort by this field.
        /// </summary>
        public int assembledOrder { get; set; }
        public string name { get; set; }
        public string fileName { get; set; }
        public string mimeType { get; set; }
        public DateTime createdDate { get; set; }
        public string assemblySessionId { get; set; }
        public bool hasContent { get; set; }
    }
    /// <summary>
    /// orderBy and direction are typed object, so whatever JSON value arrives is kept without
    /// conversion to a specific type.
    /// </summary>
    class Pageinfo
    {
        public int number { get; set; }
        public object orderBy { get; set; }
        public object direction { get; set; }
        public int size { get; set; }
    }

    /// <summary>
    /// A generic paging envelope: items holds the entities of the page described by pageInfo,
    /// alongside the totalItems and totalPages counts.
    /// </summary>
    class ResponseObject<Entity>
    {
        public Pageinfo pageInfo { get; set; }
        public int totalItems { get; set; }
        public Entity[] items { get; set; }
        public int totalPages { get; set; }
    }

    class ResponseObjectError
    {
        public string errorType { get; set; }
        public string errorTitle { get; set; }
        public string errorMessage { get; set; }
        public string friendlyErrorType { get; set; }
        public Errordata errorData { get; set; }
    }

    class Errordata
    {
        /// <summary>
        /// Declared without an access modifier, so this property is private and code outside
        /// Errordata cannot read or set it.
        /// </summary>
        object obj { get; set; }
    }



    class TemplatePackageDto
    {
        public string templatePackageId { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Nullable, so the property can hold null where a plain int would hold 0.
        /// </summary>
        public int? liveVersionNumber { get; set; }
    }
    class TemplatePackageVersionVariableDataDto
    {
        public string title { get; set; }
        public string fileName { get; set; }
        public string templateId { get; set; }
        public string description { get; set; }
        public string templateType { get; set; }
        public string productName { get; set; }
        public string productVersion { get; set; }
        /// <summary>
        /// dependencies and dialogs are object arrays, so their elements stay untyped.
        /// </summary>
        public object[] dependencies { get; set; }
        public VariableDto[] variables { get; set; }
        public object[] dialogs { get; set; }
    }

    /// <summary>
    /// type holds the variable type as text. maxRepeatDepth is a plain int, so a value absent from
    /// the payload reads as 0.
    /// </summary>
    class VariableDto
    {
        public string name { get; set; }
        public string type { get; set; }
        public object[] dialogs { get; set; }
        public string[] templates { get; set; }
        public SelectoptionDto[] selectOptions { get; set; }
        public object tableOptions { get; set; }
        public int maxRepeatDepth { get; set; }
    }

    class SelectoptionDto
    {
        public string key { get; set; }
        public string type { get; set; }
    }


    /// <summary>
    /// versionNumber and both dates are nullable so they can be empty, and approvalStatus is free
    /// text rather than an enum.
    /// </summary>
    class TemplatePackageVersionDto
    {
        public string templatePackageVersionId { get; set; }
        public string templatePackageId { get; set; }
        public int? versionNumber { get; set; }
        public string comment { get; set; }
        public UserNameDto createdBy { get; set; }
        public DateTime? createdDate { get; set; }
        public DateTime? liveFromDate { get; set; }
        public string approvalStatus { get; set; }
        public bool hasContent { get; set; }
    }

    class ProvisioningDto
    {
        public string name { get; set; }
        public string moniker { get; set; }
        public string description { get; set; }
        public bool isActive { get; set; }
        public bool isTemplateApprovalRequired { get; set; }
        public string region { get; set; }
        public int activeUserCount { get; set; }
        public string status { get; set; }
        public string customerIdentifier { get; set; }
        public string tenancyType { get; set; }
        public string scheduledDeletionDate { get; set; }
        public bool areGuestInterviewsEnabled { get; set; }
    }

    class UserDto
    {
        public string userId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string loginName { get; set; }
        public DateTime? lastLoginDate { get; set; }
    }

    /// <summary>
    /// roles holds plain strings, and sendEmail stays false unless it is set.
    /// </summary>
    class UserEditDto
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string emailAddress { get; set; }
        public string[] roles { get; set; }
        public bool sendEmail { get; set; }
    }

    class UserNameDto
    {
        public Guid UserId { get; set; }
        public string FullName { get; set; }
    }

    class WorkgroupDto
    {
        public string workGroupId { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public DateTime? modifiedDate { get; set; }
    }
    
    /// <summary>
    /// Carries only the user group ids, as Guids.
    /// </summary>
    class WorkgroupUserGroupsEditDto
    {
        public Guid[] UserGroupIds { get; set; }
    }

    class WorkgroupEditDto
    {
        public string name { get; set; }
        public string description { get; set; }
        public bool hasAllTemplates { get; set; }
    }

    class ProvisioningCreateResponseDto
    {
        public string ClientUniqueName { get; set; }
        public string FirstAccessUrl { get; set; }
    }

    /// <summary>
    /// The nested Message has the same two properties as ProvisioningCreateResponseDto, with the
    /// success flag beside it at the top level.
    /// </summary>
    class ProvisioningCreateResponseFromProvServiceDto
    {
        public bool success { get; set; }
        public Message message { get; set; }

        public class Message
        {
            public string ClientUniqueName { get; set; }
            public string FirstAccessUrl { get; set; }
        }
    }

    /// <summary>
    /// TemplatePackageId and WorkGroupId are Guids here. AnswerXml carries answer XML as one
    /// string, and AssembleImmediately stays false unless set.
    /// </summary>
    class WorkItemCreateDto
    {
        public string Name { get; set; }
        public bool IsPrivateToOwner { get; set; }
        public string Description { get; set; }
        public Guid TemplatePackageId { get; set; }
        public Guid WorkGroupId { get; set; }
        public string AnswerXml { get; set; }
        public bool AssembleImmediately { get; set; }
    }

    /// <summary>
    /// WorkGroupId is a string here but a Guid in WorkItemCreateDto. InProgressAssemblySessionId is
    /// nullable, so it can be empty. Documents is a read-only list of DocumentDetailDto.
    /// </summary>
    class WorkItemDetailDto
    {
        public Guid WorkItemId { get; set; }
        public string WorkGroupId { get; set; }
        public string Name { get; set; }
        public UserNameDto OwnedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public UserNameDto CreatedBy { get; set; }
        public Guid TemplatePackageId { get; set; }
        public UserNameDto modifiedBy { get; set; }
        public DateTime modifiedDate { get; set; }
        public string TemplatePackageTitle { get; set; }
        public Guid? InProgressAssemblySessionId { get; set; }
        public string Status { get; set; }
        public bool isPrivateToOwner { get; set; }
        public IReadOnlyList<DocumentDetailDto> Documents { get; set; }
        public string ownedById { get; set; }
    }
}
