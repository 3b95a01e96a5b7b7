/*
 * Keeps per-customer database connection details in encrypted files under a document folder and
 * runs document bookkeeping queries against an Advantage database with them. The constructor
 * builds the customer's folder path, then loads and decrypts the connection file into connStr.
 * Every query method afterwards reads that field, so a failed load leaves them working with an
 * empty connection string. Documents live in lawdocs (table code 'D') or LnkedDc (code 'L').
 * createLawServiceEntry adds a lawservice row and links it back through the source row's fk,
 * getLawServicePK follows that link, and updateLawServiceEntry stores body, hash and a
 * lawservicehistory row. Query methods report failure through an errmsg out parameter and -500
 * instead of throwing.
 */
using System;
using System.IO;
using System.Text;

using Advantage.Data.Provider;
using LorraTia.Common;
using System.Data;

namespace BralaTor
{
    public class DocStorage
    {
        /// <summary>
        /// Filled by loadConnectionInfo with the decrypted connection string after token
        /// substitution, or set to empty when loading fails; query methods pass it straight to the
        /// provider.
        /// </summary>
        public string connStr;
        /// <summary>
        /// Plain customer name; buildPath hex-encrypts it into the folder name.
        /// </summary>
        public string customer;
        public string customerEnc;
        /// <summary>
        /// Appended to the path as given, with no further encoding.
        /// </summary>
        public string dataDirEnc;

        /// <summary>
        /// Customer folder, ending in a directory separator so file names such as cf.tks can be
        /// appended directly; fixed once in the constructor.
        /// </summary>
        private string baseDocPath;
        /// <summary>
        /// Field initializers run before the constructor body, so this is already set when
        /// buildPath reads it.
        /// </summary>
        private string docRoot = myConfig.getDocFolder();
        /// <summary>
        /// Key text that buildPath prefixes with 'c' when hex-encrypting the customer name.
        /// </summary>
        private string defEncPwd = "<PATH_ENCRYPTION_KEY>";
        /// <summary>
        /// Key for encrypting and decrypting both connection files, cf.tks and cfp.tks.
        /// </summary>
        private string obs = "<CONFIG_ENCRYPTION_KEY>";

        public DocStorage(string customer, string dataDirEnc)
        {
            this.customer = customer;
            this.dataDirEnc = dataDirEnc;
            // The path must exist before loadConnectionInfo runs, because that method reads its
            // file from this folder.
            this.baseDocPath = buildPath();
            this.loadConnectionInfo();
        }

        private string buildPath()
        {
            string pathKey = defEncPwd;

            string basePath = docRoot;
            // No separator is added after docRoot, so docRoot needs its own trailing one; for a
            // hex value H and dataDirEnc X the result is docRoot + H + sep + X + sep.
            basePath = basePath + HBCrypt.HB_CryptHex(this.customer, 'c' + pathKey) + Path.DirectorySeparatorChar + this.dataDirEnc + Path.DirectorySeparatorChar;

            return basePath;
        }

        public string getDatabaseFlavor()
        {
            string flavor = string.Empty;

            // Creating the folder here means a first call for a new customer leaves an empty
            // folder behind and returns an empty flavor.
            if (!Directory.Exists(baseDocPath))
            {
                Directory.CreateDirectory(baseDocPath);
            }

            // cfp.tks is checked first, so when both files exist the flavor is pg; with neither,
            // the result stays empty.
            if (System.IO.File.Exists(baseDocPath + "cfp.tks"))
            {
                flavor = "pg";
            }
            else if (System.IO.File.Exists(baseDocPath + "cf.tks"))
            {
                flavor = "ads";
            }

            return flavor;
        }

        /// <summary>
        /// Both branches encrypt with obs and differ only in file name, pg selecting cfp.tks.
        /// Returns true whenever the write completes; a write failure throws to the caller, since
        /// nothing here catches it. Saving does not refresh connStr; loadConnectionInfo has to run
        /// again for that.
        /// </summary>
        public bool saveConnectionInfo(string cs, bool pg = false)
        {
            bool res = false;

            if (!Directory.Exists(baseDocPath))
            {
                Directory.CreateDirectory(baseDocPath);
            }

            if (!pg)
            {
                string x = HBCrypt.HB_CryptBase64(cs, obs);
                System.IO.File.WriteAllText(baseDocPath + "cf.tks", x);
                res = true;
            }
            else
            {
                string x = HBCrypt.HB_CryptBase64(cs, obs);
                System.IO.File.WriteAllText(baseDocPath + "cfp.tks", x);
                res = true;
            }

            return res;
        }

        public string readConnectionInfo(string dbFlavor)
        {
            string res = string.Empty;

            if (!Directory.Exists(baseDocPath))
            {
                Directory.CreateDirectory(baseDocPath);
            }

            // An empty flavor falls back to detection from the files present; a flavor other than
            // pg or ads matches no case and leaves the result empty.
            if (string.IsNullOrEmpty(dbFlavor))
            {
                dbFlavor = this.getDatabaseFlavor();
            }

            try
            {
                // Returns the decrypted text as stored, without the token replacement that
                // loadConnectionInfo performs.
                switch (dbFlavor)
                {
                    case "pg":
                        res = System.IO.File.ReadAllText(baseDocPath + "cfp.tks");
                        res = HBCrypt.HB_DecryptBase64(res, obs);
                        break;
                    case "ads":
                        res = System.IO.File.ReadAllText(baseDocPath + "cf.tks");
                        res = HBCrypt.HB_DecryptBase64(res, obs);
                        break;
                }
            }
            catch (Exception e)
            {
                // Read or decrypt failures are printed and reported as an empty string rather than
                // thrown.
                System.Console.WriteLine("Error loading cf file: " + e.Message);
                res = "";
            }

            return res;
        }

        public bool loadConnectionInfo()
        {
            bool res = false;
            try
            {
                // Any flavor other than pg, including the empty one when no file exists, reads
                // cf.tks; a missing file throws and lands in the catch.
                string x = System.IO.File.ReadAllText(baseDocPath + (getDatabaseFlavor() == "pg" ? "cfp.tks" : "cf.tks"));
                x = HBCrypt.HB_DecryptBase64(x, obs);

                string userid;
                userid = HBCrypt.HB_DecryptBase64("", obs);

                // The stored text can hold the tokens <DBUSR>, <DBPWD>, <DDPWD> and <CERTPATH>,
                // each filled in here in turn; the token patterns contain no regex metacharacters,
                // so each matches literally.
                x = System.Text.RegularExpressions.Regex.Replace(x, "<DBUSR>", userid);

                string pngpwd;
                pngpwd = HBCrypt.HB_DecryptBase64("", obs);
                x = System.Text.RegularExpressions.Regex.Replace(x, "<DBPWD>",
                    pngpwd);
                string ddpwd;
                ddpwd = HBCrypt.HB_DecryptBase64("", obs);
                x = System.Text.RegularExpressions.Regex.Replace(x, "<DDPWD>",
                    ddpwd);
                string certpath;
                // <CERTPATH> becomes the application's base directory, so a certificate path in
                // the stored text resolves relative to where the program runs.
                certpath = System.AppDomain.CurrentDomain.BaseDirectory;
                x = System.Text.RegularExpressions.Regex.Replace(x, "<CERTPATH>",
                    certpath);

                connStr = x;
                res = true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error loading cf file: " + e.Message);
                // Clearing connStr means later queries fail inside their own try blocks and return
                // -500 rather than use an earlier value.
                this.connStr = "";
            }

            return res;
        }

        private string getConnStr()
        {
            return this.connStr;
        }

        /// <summary>
        /// int.Parse throws FormatException on non-numeric text; every caller here catches it and
        /// returns -500 with the message.
        /// </summary>
        private static AdsParameter intParam(string name, string value)
        {
            AdsParameter param = new AdsParameter(name, DbType.Int32);
            param.Value = int.Parse(value);
            return param;
        }

        /// <summary>
        /// Null becomes an empty string so the parameter always carries a value.
        /// </summary>
        private static AdsParameter textParam(string name, string value)
        {
            AdsParameter param = new AdsParameter(name, DbType.String);
            param.Value = value ?? "";
            return param;
        }

        /// <summary>
        /// 'D' counts lawdocs rows, 'L' counts LnkedDc rows and '*' sums both; any other code
        /// returns 0 with no error. Example: 2 lawdocs rows and 1 LnkedDc row for fk 7 with '*'
        /// give 3.
        /// </summary>
        public int getDocRefCount(char table, string ServPK, out string errmsg)
        {
            int count = 0;
            errmsg = "";

            try
            {
                string conn = getConnStr();

                if (table == 'D' || table == '*')
                {
                    count += (int)AdsHelper.ExecuteScalar(conn, CommandType.Text,
                        "select count(*) from lawdocs where fk = :fk", intParam(":fk", ServPK));
                }

                if (table == 'L' || table == '*')
                {
                    count += (int)AdsHelper.ExecuteScalar(conn, CommandType.Text,
                        "select count(*) from LnkedDc where fk = :fk", intParam(":fk", ServPK));
                }
            }
            catch (Exception e)
            {
                count = -500;
                errmsg = "Error: " + e.Message;
            }

            return count;
        }

        public int getDocMaxVersion(string ServPK, out string errmsg)
        {
            int curver = 0;
            errmsg = "";

            try
            {
                // The version column comes back as decimal, so it is unboxed as decimal before
                // narrowing to int; when no row matches, the unboxing throws and the result is
                // -500.
                curver = (int)(decimal)AdsHelper.ExecuteScalar(getConnStr(), CommandType.Text,
                    "select version from lawservice where pk = :pk", intParam(":pk", ServPK));
            }
            catch (Exception e)
            {
                curver = -500;
                errmsg = "Error: " + e.Message;
            }

            return curver;
        }

        /// <summary>
        /// With lAllRefs false, one row is deleted by its own key from the table chosen by table;
        /// with it true, every row tied to ServPK is removed across four tables and pk is ignored.
        /// The return is 0 on success and also for an unknown table code, where only errmsg signals
        /// the problem; -500 means an exception.
        /// </summary>
        public int deleteDoc(bool lAllRefs, char table, string pk, string ServPK, out string errmsg)
        {
            int count = 0;
            errmsg = "";

            try
            {
                string conn = getConnStr();

                if (!lAllRefs)
                {
                    switch (table)
                    {
                        case 'D':
                            AdsHelper.ExecuteNonQuery(conn, CommandType.Text,
                                "delete from lawdocs where pk = :pk", intParam(":pk", pk));
                            break;

                        case 'L':
                            AdsHelper.ExecuteNonQuery(conn, CommandType.Text,
                                "delete from LnkedDc where id = :pk", intParam(":pk", pk));
                            break;

                        default:
                            errmsg = "Error: Unknown Table ID";
                            break;
                    }
                }
                else
                {
                    // Statements run one by one as separate calls: if one throws, those before it
                    // stay applied and the rest are skipped.
                    string[] stmts = {"delete from lawservicehistory where fk = :fk", 
                        "delete from lawservice where pk = :fk", "delete from LnkedDc where fk = :fk", 
                        "delete from lawdocs where fk = :fk", };
                    foreach (string stmt in stmts)
                    {
                        AdsHelper.ExecuteNonQuery(conn, CommandType.Text, stmt, intParam(":fk", ServPK));
                    }
                }

            }
            catch (Exception e)
            {
                count = -500;
                errmsg = "Error: " + e.Message;
            }

            return count;
        }

        /// <summary>
        /// Finds the lawservice key a source row points to through its fk column and returns it
        /// with that entry's curver. Returns the key on success, -1 for a missing id, an unknown
        /// table or duplicate LnkedDc ids, -2 for duplicate lawdocs ids, 0 for a LnkedDc row with
        /// no link, and -500 on any exception.
        /// </summary>
        public int getLawServicePK(char table, string pk, out int version, out string errmsg)
        {
            int retPk = -1;
            version = -1;
            errmsg = "";

            try
            {
                string conn = this.connStr;
                int count;

                switch (table)
                {
                    case 'D':
                        count = (int)AdsHelper.ExecuteScalar(conn, CommandType.Text,
                            "select count(*) from lawdocs where pk = :pk", intParam(":pk", pk));
                        switch (count)
                        {
                            case 0:
                                errmsg = "Error: ID Not found";
                                break;

                            case 1:
                                // The fk is read straight as int, so a lawdocs row without a link
                                // makes this cast throw and yields -500, unlike the 'L' branch,
                                // which maps an empty value to 0.
                                count = (int)AdsHelper.ExecuteScalar(conn, CommandType.Text,
                                    "select fk from lawdocs where pk = :pk", intParam(":pk", pk));
                                retPk = count;
                                decimal ver = (decimal)AdsHelper.ExecuteScalar(conn, CommandType.Text,
                                    string.Format("select curver from lawservice where pk = {0}", count.ToString().Trim()));
                                version = (int) ver;
                                break;

                            default:
                                retPk = -2;
                                errmsg = "Error: ID not valid or table corrupted.";
                                break;
                        }
                        break;

                    case 'L':
                        count = (int)AdsHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from LnkedDc where id = :pk", intParam(":pk", pk));
                        switch (count)
                        {
                            case 0:
                                errmsg = "Error: ID Not found";
                                break;

                            case 1:
                                {
                                    object oRes = AdsHelper.ExecuteScalar(conn, CommandType.Text, 
                                        "select fk from LnkedDc where id = :pk", intParam(":pk", pk));
                                    // An unlinked row's fk prints as an empty string and is mapped
                                    // to 0, letting callers tell an existing but unlinked row from
                                    // the negative error codes.
                                    if (oRes.ToString()=="")
                                        count=0;
                                    else
                                        count = (int)oRes;

                                    retPk = count;
                                    if ( retPk > 0)
                                    {
                                        decimal ver = (decimal)AdsHelper.ExecuteScalar(conn, CommandType.Text,
                                            string.Format("select curver from lawservice where pk = {0}", count.ToString().Trim()));
                                        version = (int)ver;
                                    }
                                    else
                                        version = -1;
                                }
                                break;

                            default:
                                errmsg = "Error: ID not valid or table corrupted.";
                                break;
                        }
                        break;

                    default:
                        errmsg = "Error: Unknown Table ID";
                        break;
                }
            }

            catch (Exception e)
            {
                retPk = -500;
                errmsg = "Error: " + e.Message;
            }

            return retPk;
        }

        /// <summary>
        /// Splits a table code plus key, such as "D42", and returns the linked entry as a ten-digit
        /// zero-padded key, a dot and curver: if lawdocs row 42 links to entry 7 with curver 3,
        /// "D42" gives "0000000007.3". An empty id throws at id[0] and comes back as error text.
        /// </summary>
        public string SrcTableIdToLawServiceId( string id )
        {
            string result = "Error: Unknown";
            try
            {
            int pk;
            int version;
            string errmsg;

            pk = getLawServicePK(id[0], id.Substring(1), out version, out errmsg);
            // Negative codes carry getLawServicePK's own message through unchanged.
            if ( pk < 0 )
            {
                result = errmsg;
            }
            else if (pk == 0)
            {
                // Zero comes only from a LnkedDc row whose fk is empty.
                result="Error: Does not exist in Document Service";
            }
            else
            {
                result = pk.ToString("D10") + "." + version.ToString().Trim();
            }
            }
            catch ( Exception e )
            {
                result = "Error: " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// A key that Convert.ToInt32 cannot parse yields -1 with a generic message; errors inside
        /// the int overload are caught there and return its own codes.
        /// </summary>
        public int createLawServiceEntry(char table, string pk, out string errmsg)
        {
            int result;
            try
            {
                Int32 id = Convert.ToInt32(pk);
                result = createLawServiceEntry(table, id, out errmsg);
            }
            catch
            {
                result = -1;
                errmsg = "Error: Couldn't create lawservice entry";
            }
            return result;
        }

        /// <summary>
        /// Creates a lawservice row from the source row and writes the new key back into the source
        /// row's fk, all on one open connection. Returns the new key, -1 for a missing id or an
        /// unknown table, -2 for duplicate ids, and -500 on an exception.
        /// </summary>
        public int createLawServiceEntry(char table, int pk, out string errmsg)
        {
            int lsPK = -1;
            errmsg = "";

            try
            {
                // A single connection is held so that LASTAUTOINC(STATEMENT) reports the key of
                // the insert sent with it in the same command.
                using (AdsConnection connection = new AdsConnection(getConnStr()))
                {
                    connection.Open();
                    int count;

                    switch (table)
                    {
                        case 'D':
                            count = (int)AdsHelper.ExecuteScalar(connection, CommandType.Text,
                                string.Format("select count(*) from lawdocs where pk = {0}", pk));
                            switch (count)
                            {
                                case 0:
                                    errmsg = "Error: ID Not found";
                                    break;

                                case 1:
                                    // The insert and the key query go as one command text, so the
                                    // scalar result is the autoinc value of the new lawservice
                                    // row; srctable is set to 18, and version and curver start at
                                    // 0.
                                    count = (int)AdsHelper.ExecuteScalar(connection, CommandType.Text,
                                    string.Format("insert into lawservice (doc_name, full_path, srctable, version, curver) select doc_name, full_path, 18, 0, 0 from lawdocs d where d.pk = {0};",
                                    pk) + "select LASTAUTOINC(STATEMENT) FROM system.iota;");
                                    lsPK = count;
                                    // The fk back-link is written only for a positive key.
                                    if (lsPK > 0)
                                    {
                                        AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                        string.Format("update lawdocs set fk = {1} where pk = {0}", pk, lsPK));
                                    }
                                    break;

                                default:
                                    lsPK = -2;
                                    errmsg = "Error: ID not valid or table corrupted.";
                                    break;
                            }
                            break;

                        case 'L':
                            count = (int)AdsHelper.ExecuteScalar(connection, CommandType.Text,
                                string.Format("select count(*) from lnkeddc where id = {0}", pk));
                            switch (count)
                            {
                                case 0:
                                    errmsg = "Error: ID Not found";
                                    break;

                                case 1:
                                    // doc_name takes the last 15 characters of the trimmed
                                    // filename in upper case, so "invoice_final_copy.pdf" gives
                                    // "_FINAL_COPY.PDF"; srctable is 401 here, and version and
                                    // curver are left out of the column list.
                                    count = (int)AdsHelper.ExecuteScalar(connection, CommandType.Text,
                                    string.Format("insert into lawservice (doc_name, full_path, srctable) select upper(right(trim(filename), 15)), trim(filename), 401 from lnkeddc d where d.id = {0};",
                                    pk) + "select LASTAUTOINC(STATEMENT) FROM system.iota");
                                    lsPK = count;
                                    if (lsPK > 0)
                                    {
                                        AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                    string.Format("update lnkeddc set fk = {1} where id = {0}", pk, lsPK));
                                    }
                                    break;

                                default:
                                    lsPK = -2;
                                    errmsg = "Error: ID not valid or table corrupted.";
                                    break;
                            }
                            break;

                        default:
                            errmsg = "Error: Unknown Table ID";
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                lsPK = -500;
                errmsg = "Error: " + e.Message;
            }

            return lsPK;
        }

        /// <summary>
        /// A key that Convert.ToInt32 cannot parse yields -1 with a generic message; the int
        /// overload handles its own errors.
        /// </summary>
        public int updateLawServiceEntry(char cAction, char table, string pk, int lsPK, string sOper, string sHash, string text, out string errmsg)
        {
            int result;
            try
            {
                int id = Convert.ToInt32(pk);
                result = updateLawServiceEntry(cAction, table, id, lsPK, sOper, sHash, text, out errmsg);
            }
            catch
            {
                result = -1;
                errmsg = "Error: Couldn't update lawservice entry";
            }
            return result;
        }

        /// <summary>
        /// Marks the source row and its lawservice entry with location 'S' and a blank coope, sets
        /// version and curver to 1, stores operator, hash and body, then copies the entry's state
        /// into lawservicehistory. Returns lsPK unchanged on success or on an unknown table, and
        /// -500 when an exception escapes.
        /// </summary>
        public int updateLawServiceEntry(char cAction, char table, int pk, int lsPK, string sOper, string sHash, string text, out string errmsg)
        {
            errmsg = "";
            try
            {
                using (AdsConnection connection = new AdsConnection(getConnStr()))
                {
                    connection.Open();

                    switch (table)
                    {
                        case 'D':
                            
                            AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                string.Format("update lawdocs set location = 'S', coope = ' ' where pk = {0}", pk));

                            AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                string.Format("update lawservice set location = 'S', coope = ' ', "
                                                + "lastmod = Now(), LastModBy = :oper, hash = :hash, version = 1, curver = 1 "
                                                + "where pk = {0}",
                                    lsPK), textParam(":oper", sOper), textParam(":hash", sHash));

                            // A body failure is kept in errmsg without aborting, so the history
                            // row is still written and lsPK is still returned.
                            try
                            {
                                Encoding utf8 = Encoding.UTF8;
                                Encoding windows1252 = Encoding.GetEncoding(1252);

                                string input = text;

                                // The text round-trips through Windows-1252 so it fits an
                                // AnsiString parameter; characters that code page cannot hold are
                                // replaced by the encoding's fallback.
                                string output = windows1252.GetString(Encoding.Convert(utf8, windows1252, utf8.GetBytes(input)));

                                AdsParameter aParam = new AdsParameter(":body", DbType.AnsiString);
                                aParam.Value = output;
                                AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                    string.Format("update lawservice set body = :body where pk = {0}", lsPK), aParam);
                            }
                            catch (Exception e)
                            {
                                errmsg = "Error: " + e.Message;
                            }

                            // Runs after the updates, so the copied version, lastmod, lastmodby
                            // and hash are the values just set.
                            AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                string.Format("insert into lawservicehistory (fk, version, lastmod, lastmodby, hash) "
                                                + "select pk, version, lastmod, lastmodby, hash from lawservice s where s.pk = {0};",
                                lsPK));

                            break;

                        case 'L':
                            
                            AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                string.Format("update lnkeddc set location = 'S', coope = ' ' where id = {0}", pk));

                            // The 'L' path binds the body as a Unicode string, unchanged, and sets
                            // it in the same update as the other fields.
                            AdsParameter aPar = new AdsParameter(":body", DbType.String);
                            aPar.Value = text;

                            AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                string.Format("update lawservice set location = 'S', coope = ' ', "
                                                + "lastmod = Now(), LastModBy = :oper, hash = :hash, version = 1, curver = 1, "
                                                + "body = :body where pk = {0}",
                                    lsPK), aPar, textParam(":oper", sOper), textParam(":hash", sHash));

                            AdsHelper.ExecuteNonQuery(connection, CommandType.Text,
                                string.Format("insert into lawservicehistory (fk, version, lastmod, lastmodby, hash) "
                                                + "select pk, version, lastmod, lastmodby, hash from lawservice s where s.pk = {0};",
                                lsPK));

                            break;

                        default:
                            errmsg = "Error: Unknown Table ID";
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                lsPK = -500;
                errmsg = "Error: " + e.Message;
            }

            return lsPK;
        }


    }
}
