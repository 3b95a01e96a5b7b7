/*
 * Describes the client-user record in two ways. A static builder assembles a ViewSql list
 * definition with UserClient as its main table and Contact as a second table. Each table's fields
 * are created from a chosen set of names, together with a model instance and that model's column
 * map, and filterable fields are then flagged. The UserClientModel class declares the record's
 * properties, each annotated with default, visibility and length metadata, and some with required,
 * URL or email checks.
 */
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using System.ComponentModel.DataAnnotations;


namespace LorraTia.Domain.UserClient.Model
{

    public static class UserClientClientPortalViewModelMap
    {


        /// <summary>
        /// Returns a new ViewSql on each call. UserClient is added first and flagged as the main
        /// table, and Contact follows as a non-main table, so Tables is ordered main table then
        /// Contact. The filter flags are set only after both tables are in the list, because
        /// GetFilterMap walks whatever tables exist when it is called.
        /// </summary>
        public static ViewSql GetModelMap_ForList()
        {

            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            // Add table to main list..., Allows for joins and security
            var UserClientModel = new UserClientModel();


            // Create Map to DB
            var userClientModelMap = UserClientModelMap.UserClientModelMapToLorraTiaDB;
            // This one name serves both to look up the table metadata and as the table's
            // TableRefName, which keeps the two consistent.
            var UserClientTableRefName = "UserClient";

            var tableProperties = TableMap.GetTableMap(UserClientTableRefName);

            var UserClientViewSqlTable = new ViewSql.Table
            {
                TableRefName = UserClientTableRefName,
                CurrentTable = tableProperties,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // These names must be keys CreateField can resolve through the UserClient model and
            // its column map, and they are written in the model's camel case, such as firstName.
            UserClientViewSqlTable.Fields.AddRange
                    (DomainCommon.CreateField(new[]  { 
                                                        "contactUid",
                                                        "pk" ,
                                                        "firstName",
                                                        "lastName",
                                                        "email",
                                                        "accessLevel"
                                               },
                                               UserClientModel,
                                               userClientModelMap
                ));

            viewSql.Tables.Add(UserClientViewSqlTable);


            // The Contact fields resolve against the Contact model and its map, not the UserClient
            // ones. Their names are spelled in lower case, such as lastname and firstname.
            var contactModel = new LorraTia.Domain.Contact.Model.ContactModel();

            var contactModelMap = LorraTia.Domain.Contact.Model.ContactModelMap.ContactModelMapToLorraTiaDB;

            // Create Table Properties
            var contactCurrentTable = TableMap.GetTableMap("Contact");


            var contactViewSqlTable = new ViewSql.Table
            {
                CurrentTable = contactCurrentTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            contactViewSqlTable.Fields.AddRange
                     (DomainCommon.CreateField(new[]  { "lastname", "firstname", "active"  },
                                                contactModel,
                                                contactModelMap
                 ));

            viewSql.Tables.Add(contactViewSqlTable);
     
            GetFilterMap(viewSql);


            return viewSql;


        }
        /// <summary>
        /// Changes the passed ViewSql in place, setting isSimpleFilterable on each field in any
        /// table whose FieldName is in the list. Contains on the array is exact and case-sensitive,
        /// so a field named clientNum is flagged while ClientNum or clientnum is not. Fields whose
        /// names are not in the list keep the value they already had.
        /// </summary>
        private static void GetFilterMap(ViewSql viewSql)
        {
            var FilterArray = new[] { "ticketNum", "matterNum", "clientNum", "timeKeeper" };

            foreach (ViewSql.Table table in viewSql.Tables)
            {
                foreach (ViewSql.Table.Field field in table.Fields)
                {
                    if ((FilterArray).Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }

        }
    }





    public partial class UserClientModel
    {
        /// <summary>
        /// Key of the record, defaulted as the main key. It is the only property marked not public,
        /// and ManageUserClients fills it from the key returned by an insert.
        /// </summary>
        [Defaults(DefaultsMeta.MainPk)]
        [Public(isPublic = false)]
        [Required]
        [DataLength(0)]
        public long? pk { get; set; }

        /// <summary>
        /// The required check here carries its own message, so a missing last name reports Last
        /// Name is Required, while firstName below falls back to the default message.
        /// </summary>
        [Defaults(DefaultsMeta.NullableFalse)]
        [Public(isPublic = true)]
        [Required(ErrorMessage = "Last Name is Required")]
        [DataLength(32)]
        public string lastName { get; set; }

        [Defaults(DefaultsMeta.NullableFalse)]
        [Public(isPublic = true)]
        [Required]
        [DataLength(32)]
        public string firstName { get; set; }

        [Defaults(DefaultsMeta.Int)]
        [Public(isPublic = true)]
        [Required]
        [DataLength(0)]
        public long? clientNum { get; set; }

        [Defaults(DefaultsMeta.Int)]
        [Public(isPublic = true)]
        [Required]
        [DataLength(0)]
        public long? userID { get; set; }


        [Defaults(DefaultsMeta.BoolFalse)]
        [Public(isPublic = true)]
        [Required]
        [DataLength(0)]
        public Boolean? active { get; set; }


        /// <summary>
        /// ScriptIgnore keeps this property out of JavaScriptSerializer output, even though it is
        /// marked public.
        /// </summary>
        [Defaults(DefaultsMeta.EmptyString)]
        [System.Web.Script.Serialization.ScriptIgnore]
        [Public(isPublic = true)]
        [DataLength(1800)]
        public string adimUserWebPassword { get; set; }

        /// <summary>
        /// Arrives as the typed password, and ManageUserClients replaces it with a BCrypt hash
        /// before writing, so the stored value is a hash.
        /// </summary>
        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [Required(ErrorMessage = "Password is Required")]
        [DataLength(384)]
        public string webPassword { get; set; }
        


        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(16000)]
        public string pwdReset { get; set; }

        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(16000)]
        [Url(ErrorMessage = "The website is not valid.")]
        public string website { get; set; }



        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [EmailAddress(ErrorMessage = "Invalid Email Address.")]
        [DataLength(255)]
        public string email { get; set; }
        
        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(80)]
        public string pwdQues { get; set; }

        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(80)]
        public string pwdAnsw { get; set; }

        /// <summary>
        /// ManageUserClients stores this field encrypted and hex-encoded on insert, so the column
        /// holds that encoded form rather than the plain level.
        /// </summary>
        [Public(isPublic = true)]
        [Defaults(DefaultsMeta.EmptyString)]
        [Required(ErrorMessage = "Access Level is Required")]
        [DataLength(200)]
        public string accessLevel { get; set; }


        [Public(isPublic = true)]
        [Defaults(DefaultsMeta.EmptyString)]
        [DataLength(1600)]
        public string blobAttach { get; set; }


        

        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(380)]
        public string mailing { get; set; }

        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(960)]
        public string billing { get; set; }

        [Defaults(DefaultsMeta.EmptyString)]
        [Public(isPublic = true)]
        [DataLength(750)]
        public string shipping { get; set; }


        [Defaults(DefaultsMeta.CurrentDate)]
        [Public(isPublic = true)]
        [DataLength(0)]
        public DateTime? dtLastLogin { get; set; }


        [Defaults(DefaultsMeta.NewDate)]
        [Public(isPublic = true)]
        [DataLength(4)]
        public DateTime? dtPwdChanged { get; set; }


        /// <summary>
        /// The only property with no Defaults attribute. The forgot-password flow in
        /// ManageUserClients resets it to 0.
        /// </summary>
        [Public(isPublic = true)]
        [Required]
        [DataLength(4)]
        public int? pwdFailCount { get; set; }


       





        [Defaults(DefaultsMeta.NewDate)]
        [Public(isPublic = true)]
        [DataLength(4)]
        public DateTime? dtModified { get; set; }

        [Defaults(DefaultsMeta.CurrentDate)]
        [Public(isPublic = true)]
        [DataLength(4)]
        public DateTime? dtCreated { get; set; }


        /// <summary>
        /// Both audit user fields, this one and strUserCreated, default to the current user.
        /// </summary>
        [Defaults(DefaultsMeta.CurrentUser)]
        [Public(isPublic = true)]
        [DataLength(2)]
        public string strUserModified { get; set; }
        
        [Defaults(DefaultsMeta.CurrentUser)]
        [Public(isPublic = true)]
        [DataLength(2)]
        public string strUserCreated { get; set; }
    }
}
