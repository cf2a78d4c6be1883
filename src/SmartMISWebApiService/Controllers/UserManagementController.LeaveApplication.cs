/*
 * Web API actions behind the leave application screens: each builds a SQL text or stored-procedure
 * call through DAL, turns the resulting DataTable or request object into JSON with Json.NET, and
 * returns that JSON as a string. The lookups (approvers, employees, reasons, leave codes, optional
 * holidays, shift data, year balances, comp-off lists, existing entries) fill the form.
 * LeaveRulesCheck and LeaveEntry_COFFAvail run checking procedures, IULeaveEntry saves the entry
 * and reads an @MailTo output, and LeaveEntry_SendMailOnSuccess mails approvers chosen by a MailTo
 * value of RECOMMEND, HOD or ADMIN. LeaveEntry_CancelLeaveRequest checks that the entry belongs to
 * the user before mailing HR or deleting it. Exceptions are logged through the class's log field
 * and turned into null, an empty string or a fixed message rather than thrown to the client.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using System.IO;
using System.Net.Mail;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json;
using SmartMISWebApiService.App_Code;
using System.Data.SqlClient;
using SmartMISDAL;
using System.Globalization;

using SmartMISDAL.jsonobjects;

using System.Web.Mail;

using log4net;


namespace SmartMISWebApiService.Controllers
{
    public partial class UserManagementController : ApiController
    {
        /// <summary>
        /// Converts any value to a string, with null becoming empty, and doubles each single quote
        /// so the text can sit between single quotes in a SQL string or a DataView filter; for
        /// example O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Finds the reporting manager (ReptTo) and head (HODId) of the employee whose EmpCode
        /// equals Loginid, and writes them back into the request object as labelled text.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetLeaveHodandRecommendName")]
        public string GetLeaveHodandRecommendName([FromBody] objGetBindLeaveCode obj)
        {
            try
            {
                string loginId = EscapeSqlLiteral(obj.Loginid);
                // One batch with two SELECTs yields two result tables: table 0 self-joins employee
                // on e1.Empid = e2.ReptTo, table 1 on e1.Empid = e2.HODId, each giving
                // 'code:name', such as 'E01:...'.
                string ssql = @"SELECT (e1.EmpCode+':'+e1.Name) AS Recommend  from employee e1 inner join employee e2 on e1.Empid=e2.ReptTo
                    where e2.EmpCode='" + loginId + @"';
                    select (e1.EmpCode+':'+e1.Name) AS HOD from employee e1  inner join employee e2 on e1.Empid=e2.HODId
                    where e2.EmpCode='" + loginId + "'";
                DataSet ds = new DataSet();
                ds = DAL.fnGetDataset(ssql);
                // A label is set only when its table has a row with a non-empty value, so a
                // missing manager leaves Recommendname as the client sent it.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["Recommend"].ToString()))
                        obj.Recommendname = "Recommend : " + ds.Tables[0].Rows[0]["Recommend"].ToString();
                }
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (!string.IsNullOrEmpty(ds.Tables[1].Rows[0]["HOD"].ToString()))
                        obj.Hodname = "HOD : " + ds.Tables[1].Rows[0]["HOD"].ToString();


                }
                // The object is returned only when at least one lookup found a row; if neither
                // did, control falls to the final return null.
                if (ds.Tables[0].Rows.Count > 0 || ds.Tables[1].Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(obj);
                    return json;
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a missing result table, is logged and answered with null.
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetLeaveEmployees")]
        public string GetLeaveEmployees([FromBody] objGetEmpLeaveData obj)
        {
            try
            {
                // The userid is handed to GetEmployee exactly as received; all rows come back as
                // one JSON array, or null when there are none.
                string sp = "GetEmployee";
                object[] param = new object[] { obj.userid };
                DataTable dt = DAL.fnGetDataTable(sp, param);
                if (dt.Rows.Count > 0)
                {                                      
                    string json = JsonConvert.SerializeObject(dt);                    
                    return json;
                }
            }
            catch(Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetLeaveReasons")]
        public string GetLeaveReasons([FromBody] objGetEmpLeaveData obj)
        {
            try
            {
                // The request body is not read; GetLeaveReason takes no parameters and the same
                // list is returned to every caller.
                string sp = "GetLeaveReason";
                DataTable dt = DAL.fnGetDataTable(sp);
                if (dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dt);
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        /// <summary>
        /// Builds the leave type list from BindLeaveCode(Userid, Empid), leaving out every row
        /// whose name contains 'CO:'.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetBindLeaveCode")]
        public string BindLeaveCode([FromBody] objGetBindLeaveCode obj)
        {
            try
            {
                // A new table with only these two columns is filled, so the JSON always has
                // exactly LeaveName and Leaveid whatever the procedure returns.
                DataTable dt1 = new DataTable();
                dt1.Columns.Add("LeaveName", typeof(string));
                dt1.Columns.Add("Leaveid", typeof(int));
                // Convert.ToInt32 throws on a non-numeric id, which sends the call to the catch
                // block and a null reply.
                object[] param = new object[] { Convert.ToInt32(obj.Userid), Convert.ToInt32(obj.Empid) };
                string sp = "BindLeaveCode";
                DataTable dt = DAL.fnGetDataTable(sp, param);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Column 0 is read as the name and column 1 as an int id; a null name
                        // makes Contains throw and a non-int id makes Field<int> throw, both
                        // ending in the catch.
                        if (!row.Field<string>(0).Contains("CO:"))
                        {
                            dt1.Rows.Add(row.Field<string>(0), row.Field<int>(1));
                        }
                    }
                    // If every row was filtered out, this still returns an empty JSON array rather
                    // than null.
                    string json = JsonConvert.SerializeObject(dt1);
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        /// <summary>
        /// Returns this year's optional holidays for the employee's location, behind two gates:
        /// BindLeaveCode must return rows for the user and employee, and the GetEmployee list for
        /// the user must hold exactly one row whose EmpCode is Loginid.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetOptionalHoliday")]
        public string GetOptionalHoliday([FromBody] objGetBindLeaveCode obj)
        {
            try 
            { 
            object[] param = new object[] { Convert.ToInt32(obj.Userid), Convert.ToInt32(obj.Empid) };
            string sp = "BindLeaveCode";
            DataTable dt = DAL.fnGetDataTable(sp, param);
            if (dt.Rows.Count > 0)
            {
                sp = "GetEmployee";
                object[] param1 = new object[] { Convert.ToInt32(obj.Userid) };
                DataTable dtEmp = DAL.fnGetDataTable(sp, param1);
                if (dtEmp.Rows.Count > 0)
                {

                    // dt1 refers to the same table object as dtEmp, so setting the filter changes
                    // dtEmp's default view too.
                    DataTable dt1 = dtEmp;
                    dt1.DefaultView.RowFilter = "EmpCode='" + EscapeSqlLiteral(obj.Loginid) + "'";

                    // DefaultView.Count counts only rows passing the filter, so zero or duplicate
                    // matches skip the holiday query.
                    if (dt1.DefaultView.Count == 1)
                    {

                        // Style 106 in convert gives dd mon yyyy text, so DateText reads 'dd mon
                        // yyyy : holiday name'; rows are limited to optional=1, the employee's
                        // Locid and the current server year, ordered by hdate.
                        string Query = "Select convert(char(12),HDate,106) Date,(convert(char(12),HDate,106) +' : ' + holiday) as   DateText,hdate   from holiday where optional=1 and Locid in (Select locid from employee where  empid =" + Convert.ToInt32(obj.Empid) + ")  and year(hDate)=year(getdate()) order by hdate";
                        DataTable dthdate = DAL.fnGetDataTable(Query);
                        if (dthdate.Rows.Count > 0)
                        {
                            string json = JsonConvert.SerializeObject(dthdate);
                            return json;
                        }
                    }
                }
                // When the employee check fails or no holidays exist, the reply is the JSON of an
                // empty string (two quote characters), unlike the null sent when BindLeaveCode has
                // no rows.
                string json1 = JsonConvert.SerializeObject(string.Empty);
                return json1;

            }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("api/GetMasterDataRegularize/{userid}")]
        public string GetMasterDataRegularize(string userid)
        {
            // Runs GetShiftReg for the user id taken from the URL; a non-numeric id makes
            // Convert.ToInt32 throw and the method return null.
            try
            {               
                DataTable dt = new DataTable();
               
                string SSQL = "";

                // The T-SQL batch assigns the converted id to @UserId and executes GetShiftReg
                // with it; only an integer can reach the text.
                SSQL = @"Declare @UserId int 
                Set @UserId=" + Convert.ToInt32(userid) + @" Begin 
                    Exec GetShiftReg @UserId
                  
                End";
                dt = DAL.fnGetDataTable(SSQL);
                // A null table or no rows gives the JSON empty string; only exceptions give null.
                if (dt != null && dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dt);
                    return json;
                }
                else
                {
                    string json = JsonConvert.SerializeObject(string.Empty);
                    return json;
                }

            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }

        }
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("api/CheckForLocationTwentyThreeByEmpId/{userid}")]
        public string CheckForLocationTwentyThreeByEmpId(string userid)
        {
            // Answers JSON true or false for whether an employee row has this empid together with
            // Locid 23; a query error returns null instead of false.
            try
            {
                DataTable dt = new DataTable();

                dt = DAL.fnGetDataTable("Select * from employee Where Locid=23 and empid='"+ EscapeSqlLiteral(userid) + "'");
                if (dt != null && dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(true);
                    return json;
                }
                else
                {
                    string json = JsonConvert.SerializeObject(false);
                    return json;
                }

            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }

        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetEmpExistinMuster")]
        public string GetEmpExistinMuster([FromBody]  objGetBindLeaveCode obj)
        {
            // Checks whether the employee appears in the table whose name is given by Fyear,
            // returning the matching empid rows or null.
            try
            {
                DataTable dt;
                // The table name is wrapped in brackets with each ']' doubled so it stays one
                // bracketed identifier, for example Fyear 'Muster1' becomes [Muster1]; Empid is
                // forced to an int.
                string strsql = @"Select empid from [" + (Convert.ToString(obj.Fyear) ?? "").Replace("]", "]]") + "] where empid =" + Convert.ToInt32(obj.Empid) + "";
                dt = DAL.fnGetDataTable(strsql);
                if (dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dt);
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetEmpYearLeaveList")]
        public string GetEmpYearLeave([FromBody] objGetEmployeeReturn obj)
        {
            // Reached through the route api/GetEmpYearLeaveList; both empid and Fyear are
            // converted to int, so a non-numeric year throws and returns null.
            try
            {
                string sp = "GetEmpYearLeaveList";
                object[] param = new object[] { Convert.ToInt32(obj.empid), Convert.ToInt32(obj.Fyear) };
                DataTable dt = new DataTable();
                dt = DAL.fnGetDataTable(sp, param);
                if (dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dt);
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetEmpCooffList")]
        public string GetEmpCooffList([FromBody] objGetEmployeeReturn obj)
        {
            try
            {
                // GetCoffList takes only the employee id; no rows and errors both give null.
                string sp = "GetCoffList";
                object[] param = new object[] { Convert.ToInt32(obj.empid) };
                DataTable dt = new DataTable();
                dt = DAL.fnGetDataTable(sp, param);
                if (dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dt);
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return null;
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/GetLeaveEntry")]
        public string GetLeaveEntry([FromBody] objGetEmployeeReturn obj)
        {
            // Unlike the other lookups, both no rows and an error return the bare text
            // NoLeaveEntries, not JSON, so callers must test for that marker before parsing. Fyear
            // is passed as received.
            try
            {
                string sp = "GetLeaveEntry";
                object[] param = new object[] { Convert.ToInt32(obj.empid), obj.Fyear };
                DataTable dt = DAL.fnGetDataTable(sp, param);
                if (dt.Rows.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dt);
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "NoLeaveEntries";
            }
            return "NoLeaveEntries";
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/WOHL_Count")]
        public string WOHL_Count([FromBody] objGetEmployeeReturn obj)
        {
            // Runs WOHL_Count with empid, the two leave dates and the code as received, plus a
            // null slot for the @TotalWOHL output, whose name is given to fnReturnScalar to read
            // back.
            try
            {
                string strResult = "";
                string sp = "WOHL_Count";
                string errparam = "@TotalWOHL";
                object[] param = new object[] { obj.empid, obj.leavedatefrom, obj.leavedateto,obj.LeaveCode,null};
                strResult = DAL.fnReturnScalar(sp, param, errparam);
                // A non-empty result is JSON-quoted; an empty or null result and any error all
                // return an empty string.
                if(!string.IsNullOrEmpty(strResult))
                {
                    string json = JsonConvert.SerializeObject(strResult);
                    return json;
                }
             }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
            return "";
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/applyleaverequest1")]
        public string applyleaverequest1([FromBody] objGetEmployeeReturn obj)
        {
            // Answers whether the selected leave type has Balance=1: exactly one matching row
            // returns the JSON string "true" (with quotes), while no match, several matches or an
            // error return the bare text false.
            try
            {
                string strsql = @"Select leaveCode from leave where Balance=1 and Leaveid=" + Convert.ToInt32(obj.ddleavetypeslecteditemval) + " ";
                DataTable dt = new DataTable();
                dt = DAL.fnGetDataTable(strsql);
                if (dt.Rows.Count == 1)
                {
                    string json = JsonConvert.SerializeObject("true");
                    return json;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "false";
            }
            return "false";
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/LeaveRulesCheck")]
        public string LeaveRulesCheck([FromBody] objGetEmployeeReturn obj)
        {
            // Sends the application through the LeaveRulesCheck procedure; the two trailing nulls
            // fill the @ProceedFlag and @Message output slots that IUProcData is told to read
            // back.
            try
            {
                // Each Convert throws on a malformed field, such as an unparseable date text,
                // which lands in the catch and returns an empty string; the half-day flags go as
                // ints and UserId as text.
                object[] param = new object[] { Convert.ToInt32(obj.empid), obj.sYear, Convert.ToInt32(obj.LeaveId), Convert.ToDateTime(obj.sFromDate), Convert.ToDateTime(obj.sTodate), Convert.ToDouble(obj.Days), 
Convert.ToInt32(obj.HalfDay1), Convert.ToInt32(obj.HalfDay2), Convert.ToString(obj.UserId), Convert.ToDateTime(obj.AppliedDate), null, null };
                string sp = "LeaveRulesCheck";
                string strResult = DAL.IUProcData(sp, param, "@ProceedFlag", "@Message");

                // A non-null result is JSON-quoted; a null result gives an empty string, the same
                // as a failure.
                if (strResult != null)
                {
                    string json = JsonConvert.SerializeObject(strResult);
                    return json;
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/LeaveEntry_COFFAvail")]
        public string LeaveEntry_COFFAvail([FromBody] objGetEmployeeReturn obj)
        {
            // Runs LeaveEntry_COFFAvail with the outputs @ProceedFlag and @Message read back as
            // one string.
            try
            {
                // The three dates go as yyyy/MM/dd text rather than DateTime values, Caldays as a
                // double and UserId unchanged, followed by two null output slots.
                object[] param = new object[] { Convert.ToInt32(obj.empid), Convert.ToInt32(obj.LeaveId), Convert.ToDateTime(obj.sFromDate).ToString("yyyy/MM/dd"), Convert.ToDateTime(obj.sTodate).ToString("yyyy/MM/dd"), Convert.ToDateTime(obj.Scodate).ToString("yyyy/MM/dd"),
                Convert.ToDouble(obj.Caldays),obj.UserId,
                null,null};
                string sp = "LeaveEntry_COFFAvail";
                string strResult = DAL.IUProcData(sp, param, "@ProceedFlag", "@Message");
                if (strResult != null)
                {
                    string json = JsonConvert.SerializeObject(strResult);
                    return json;
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
        }
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/LeaveEntry_IULeaveEntry")]
        public string IULeaveEntry([FromBody] objGetEmployeeReturn obj)
        {
            // Saves the application with the IULeaveEntry procedure and returns its result
            // JSON-quoted; any exception gives an empty string.
            try
            {

                object[] param;

                bool flag = false;
                DateTime dt = DateTime.Parse(obj.sFromDate);
                // Dates go as dd-MMM-yyyy text formatted with the invariant culture, so month
                // abbreviations are English whatever the server culture. The fixed false flag
                // fills the fourteenth parameter, and the last two nulls are the output slots.
                param = new object[] { Convert.ToInt32(obj.empid), Convert.ToString(obj.sYear), Convert.ToInt32(obj.LeaveId), 
                 Convert.ToDateTime(obj.sFromDate).ToString("dd-MMM-yyyy",CultureInfo.InvariantCulture), Convert.ToDateTime(obj.sTodate).ToString("dd-MMM-yyyy",CultureInfo.InvariantCulture), Convert.ToDouble(obj.Caldays), Convert.ToInt32(obj.HalfDay1),
                Convert.ToInt32(obj.HalfDay2), Convert.ToDateTime(obj.AppliedDate).ToString("dd-MMM-yyyy",CultureInfo.InvariantCulture), Convert.ToString(obj.LoginId), Convert.ToString(obj.Reason),
                Convert.ToString(obj.sInTime), Convert.ToString(obj.sOutTime), Convert.ToBoolean(flag),null,null};

                string sp = "IULeaveEntry";
                // The output names @ProceedFlag and @MailTo are passed for IUProcData to read back
                // after the insert or update.
                string strResult = DAL.IUProcData(sp, param, "@ProceedFlag", "@MailTo");

                if (strResult != null)
                {
                    string json = JsonConvert.SerializeObject(strResult);
                    return json;

                }
                else
                {
                    return strResult.ToString();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
        }

       /// <summary>
       /// Mails approvers about the employee's newest leave entry, chosen by MailTo: RECOMMEND
       /// mails the ReptTo manager, HOD the HODid head, ADMIN every active ADM user tied to the
       /// employee's location. The request object comes back with IsLeaveProceessSuccesful set.
       /// </summary>
       [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/LeaveEntry_SendMailOnSuccess")]
        public string LeaveEntry_SendMailOnSuccess([FromBody] objGetEmployeeReturn obj)
        {
            try
            {
                // ToUpper on a null MailTo throws, so the whole call returns an empty string.
                if (obj.MailTo.ToUpper() == "RECOMMEND")
                {
                    DataTable dt;
                    // The newest entry is taken as MAX(LeaveEntryId) for the employee; with no
                    // entries MAX yields NULL, sId is empty and the next query fails into the
                    // catch.
                    string strQry = "select MAX(LeaveEntryId) as LeaveEntryId  from LeaveEntry where EmpId=" + Convert.ToInt32(obj.empid);
                    dt = DAL.fnGetDataTable(strQry);
                    string sId = dt.Rows[0]["LeaveEntryId"].ToString();

                    DataTable dt3;
                    string strQry2 = "SELECT E.Empid,E.EmpCode,L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + sId + " ";
                    dt3 = DAL.fnGetDataTable(strQry2);
                    string EmpId = dt3.Rows[0]["EmpId"].ToString();
                    string EmpCode = dt3.Rows[0]["EmpCode"].ToString();
                    string LeaveCode = dt3.Rows[0]["LeaveCode"].ToString();
                    // The dates are written as dd/MM/yyyy with quoted slashes, so the separator
                    // does not follow the server culture.
                    string FromDate = Convert.ToDateTime(dt3.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                    string ToDate = Convert.ToDateTime(dt3.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                    string Days = dt3.Rows[0]["Days"].ToString();
                    string Status = dt3.Rows[0]["Status"].ToString();

                    DataTable dtR;
                    // A self-join from the employee to its ReptTo row gives the recommender's
                    // code, name, email and prefix; with no such row Rows[0] throws into the
                    // catch.
                    string strQryRecommend = "select E.[name] as EmpName,E1.Empcode as RecommendCode,E1.Name,E1.EMail,E1.Prefix from employee E join employee E1 on E.ReptTo =E1.empid where E.Empid  =" + EmpId + "";
                    dtR = DAL.fnGetDataTable(strQryRecommend);
                    string EmpName = dtR.Rows[0]["EmpName"].ToString();
                    string RecommendCode = dtR.Rows[0]["RecommendCode"].ToString();
                    string Prefix = dtR.Rows[0]["Prefix"].ToString();
                    string Name = dtR.Rows[0]["Name"].ToString();
                    string Email = dtR.Rows[0]["Email"].ToString();

                    // text body
                    string readFile = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/RecommendMailApproval.html"));
                    string myString;
                    myString = readFile;
                    // A prefix of 'NA' becomes empty so no title appears before the name.
                    if (Prefix == "NA")
                        Prefix = "";
                    // Placeholders are replaced one by one in the template text; Replace does
                    // nothing for a placeholder the template lacks.
                    myString = myString.Replace("@PREFIX", Prefix);
                    myString = myString.Replace("@RECOMMENDNAME", Name);
                    myString = myString.Replace("@EMPCODE", EmpCode);
                    myString = myString.Replace("@EMPNAME", EmpName);
                    myString = myString.Replace("@LEAVECODE", LeaveCode);
                    myString = myString.Replace("@FROMDATE", FromDate);
                    myString = myString.Replace("@TODATE", ToDate);
                    myString = myString.Replace("@DAYS", Days);

                    // The link base is the scheme, host and port of the current request, and
                    // appName is the last folder of the request path's directory, the path segment
                    // just before the action name.
                    string leftUrlStr = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                                var uriBuilder = new UriBuilder(HttpContext.Current.Request.Url);
                                var newUrl = uriBuilder.Uri.AbsolutePath;
                                string appName = Path.GetFileName(Path.GetDirectoryName(newUrl));

                    // u carries the approver's code and l the leave entry id; the href is not
                    // quoted, so it ends at the first space.
                    string url = "<a href=" + leftUrlStr + "/" + appName + "/LFMVRHA.aspx?u=" + RecommendCode + "&l=" + sId + ">Leave Approval</a>";
                    myString = myString.Replace("@urlLink", url);
                    string HTMLMessage = myString;
                    //Mail Send To Recommend
                    if (!string.IsNullOrEmpty(Email))
                        DAL.AutoEMail(Email, "Leave Application Request", HTMLMessage);
                    // Any branch that runs leaves the flag as "false", whether or not a mail was
                    // sent.
                    obj.IsLeaveProceessSuccesful = "false";
                }
                // These branches are separate ifs, but MailTo can match only one word, so at most
                // one runs.
                if (obj.MailTo.ToUpper() == "HOD")
                    {
                        DataTable dt;
                        string strQry = "select MAX  (LeaveEntryId) as LeaveEntryId  from LeaveEntry where EmpId=" + Convert.ToInt32(obj.empid);
                        dt = DAL.fnGetDataTable(strQry);
                        string sId = dt.Rows[0]["LeaveEntryId"].ToString();

                        DataTable dt3;
                        string strQry2 = "SELECT E.Empid,E.EmpCode,L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + sId + " ";
                        dt3 = DAL.fnGetDataTable(strQry2);
                        string EmpId = dt3.Rows[0]["EmpId"].ToString();
                        string EmpCode = dt3.Rows[0]["EmpCode"].ToString();
                        string LeaveCode = dt3.Rows[0]["LeaveCode"].ToString();
                        string FromDate = Convert.ToDateTime(dt3.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                        string ToDate = Convert.ToDateTime(dt3.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                        string Days = dt3.Rows[0]["Days"].ToString();
                        string Status = dt3.Rows[0]["Status"].ToString();

                        DataTable dtHOD;
                        // Same steps as the recommender branch, but the self-join follows HODid
                        // and the HOD template is used.
                        string strQryHOD = "select E.[name] as EmpName,E1.Empcode as HODCode,E1.Name,E1.EMail,E1.Prefix from employee E join employee E1 on E.HODid =E1.empid where E.Empid  =" + EmpId + "";
                        dtHOD = DAL.fnGetDataTable(strQryHOD);
                        string EmpName = dtHOD.Rows[0]["EmpName"].ToString();
                        string HODCode = dtHOD.Rows[0]["HODCode"].ToString();
                        string Prefix = dtHOD.Rows[0]["Prefix"].ToString();
                        string Name = dtHOD.Rows[0]["Name"].ToString();
                        string Email = dtHOD.Rows[0]["Email"].ToString();

                        // text body
                        string readFile = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/HODMailApproval.html"));
                        string myString;
                        myString = readFile;
                        if (Prefix == "NA")
                            Prefix = "";
                        myString = myString.Replace("@PREFIX", Prefix);
                        myString = myString.Replace("@HODNAME", Name);
                        myString = myString.Replace("@EMPCODE", EmpCode);
                        myString = myString.Replace("@EMPNAME", EmpName);
                        myString = myString.Replace("@LEAVECODE", LeaveCode);
                        myString = myString.Replace("@FROMDATE", FromDate);
                        myString = myString.Replace("@TODATE", ToDate);
                        myString = myString.Replace("@DAYS", Days);

                        string leftUrlStr = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);

                        var uriBuilder = new UriBuilder(HttpContext.Current.Request.Url);
                        var newUrl = uriBuilder.Uri.AbsolutePath;
                        string appName = Path.GetFileName(Path.GetDirectoryName(newUrl));

                        string url = "<a href=" + leftUrlStr + "/" + appName + "/LFMVRHA.aspx?u=" + HODCode + "&l=" + sId + "> Leave Approval</a>";
                        myString = myString.Replace("@urlLink", url);
                        string HTMLMessage = myString;
                        //Mail Send To HOD
                        if (!string.IsNullOrEmpty(Email))
                            DAL.AutoEMail(Email, "Leave Application Request", HTMLMessage);
                        obj.IsLeaveProceessSuccesful = "false";
                    }

                    if (obj.MailTo.ToUpper() == "ADMIN")
                    {
                        DataTable dt;
                        string strQry = "select MAX  (LeaveEntryId) as LeaveEntryId  from LeaveEntry where EmpId=" + Convert.ToInt32(obj.empid);
                        dt = DAL.fnGetDataTable(strQry);
                        string sId = dt.Rows[0]["LeaveEntryId"].ToString();

                        DataTable dt3;
                        // This query also returns the employee's name and Locid, because the admin
                        // lookup needs the location and no second employee query is made.
                        string strQry2 = "SELECT E.Empid,E.EmpCode,L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status],E.Name as EmpName,E.Locid  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + sId + " ";
                        dt3 = DAL.fnGetDataTable(strQry2);
                        string EmpId = dt3.Rows[0]["EmpId"].ToString();
                        string EmpCode = dt3.Rows[0]["EmpCode"].ToString();
                        string LeaveCode = dt3.Rows[0]["LeaveCode"].ToString();
                        string FromDate = Convert.ToDateTime(dt3.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                        string ToDate = Convert.ToDateTime(dt3.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                        string Days = dt3.Rows[0]["Days"].ToString();
                        string Status = dt3.Rows[0]["Status"].ToString();
                        string EmpName = dt3.Rows[0]["EmpName"].ToString();
                        // A NULL Locid gives an empty string, which Convert.ToInt32 rejects,
                        // ending in the catch.
                        int LocId =Convert.ToInt32( dt3.Rows[0]["LocId"].ToString());

                        DataTable dt1;
                        // Admins are active ADM users in UserManagement whose LoginId equals an
                        // employee code at this location and whose SUBUSERMANAGEMENT row covers
                        // the same location; each matching row gets its own mail.
                        string strAdmin = "SELECT UM.LoginId AS AdminCode, E.Prefix, E.Name AS Name, E.EMail " +
                                            "FROM employee E INNER JOIN UserManagement UM ON E.EmpCode=UM.LoginId " +
                                            "INNER JOIN SUBUSERMANAGEMENT SM ON SM.UserId=UM.UserId AND SM.LocId=E.Locid " +
                                            "Where UM.Active=1 AND UM.UserType='ADM' AND E.LocId="+ LocId + "";
                        dt1 = DAL.fnGetDataTable(strAdmin);
                        foreach (DataRow dtr in dt1.Rows)
                        {
                            string AdminCode = dtr["AdminCode"].ToString();
                            string Prefix = dtr["Prefix"].ToString();
                            string Name = dtr["Name"].ToString();
                            string Email = dtr["Email"].ToString();

                            // text body
                            string readFile = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/AdminMailApproval.html"));
                            string myString;
                            myString = readFile;
                            if (Prefix == "NA")
                                Prefix = "";
                            myString = myString.Replace("@PREFIX", Prefix);
                            myString = myString.Replace("@ADMINNAME", Name);
                            myString = myString.Replace("@EMPCODE", EmpCode);
                            myString = myString.Replace("@EMPNAME", EmpName);
                            myString = myString.Replace("@LEAVECODE", LeaveCode);
                            myString = myString.Replace("@FROMDATE", FromDate);
                            myString = myString.Replace("@TODATE", ToDate);
                            myString = myString.Replace("@DAYS", Days);

                            string leftUrlStr = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                            var uriBuilder = new UriBuilder(HttpContext.Current.Request.Url);
                            var newUrl = uriBuilder.Uri.AbsolutePath;
                            string appName = Path.GetFileName(Path.GetDirectoryName(newUrl));

                            string url = "<a href=" + leftUrlStr + "/" + appName + "/LFMVRHA.aspx?u=" + AdminCode + "&l=" + sId + "> Leave Approval</a>";
                            myString = myString.Replace("@urlLink", url);
                            string HTMLMessage = myString;
                            //Mail Send To Admin
                            if (!string.IsNullOrEmpty(Email))
                                DAL.AutoEMail(Email, "Leave Application Request", HTMLMessage);
                            obj.IsLeaveProceessSuccesful = "false";
                        }
                    }
                    // The flag becomes "true" only when no branch set it, such as an unknown
                    // MailTo or ADMIN with no admins, unless the client itself sent "false".
                    if (obj.IsLeaveProceessSuccesful != "false")
                    {
                        obj.IsLeaveProceessSuccesful = "true";
                    }
                if (obj != null)
                {
                    // The whole request object, now holding the flag, is returned as JSON.
                    string json = JsonConvert.SerializeObject(obj);
                    return json;
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Cancels or removes a leave entry after checking that it belongs to the employee whose
        /// code is the login of UserId: a Sanctioned status calls CancelLeaveRequest and mails HR,
        /// while any other status deletes the entry.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/LeaveEntry_CancelLeaveRequest")]
        public string LeaveEntry_CancelLeaveRequest([FromBody] objGetEmployeeReturn obj)
        {
            try
            {
                string strsql="";
                // The count joins the entry through employee to UserManagement on LoginId =
                // EmpCode; zero means the entry is missing or belongs to someone else, and the
                // generic error text is returned with nothing changed.
                if (DAL.fnGetIntScalar("Select Count(*) from LeaveEntry LE inner join Employee E on E.Empid=LE.EmpId inner join UserManagement UM on UM.LoginId=E.EmpCode " +
                    "where LE.LeaveEntryId=" + Convert.ToInt32(obj.LeaveEntryId) + " and UM.UserId=" + Convert.ToInt32(obj.UserId)) == 0)
                    return JsonConvert.SerializeObject("Some Error has occured");
                
                    // Status is the value sent by the client, not read again from the database,
                    // and Contains also matches longer text that holds Sanctioned.
                    if (Convert.ToString(obj.Status).Contains("Sanctioned"))
                    {
                        string sp = "CancelLeaveRequest";
                        object[] param = new object[] { obj.LeaveEntryId,obj.UserId, null };
                        DAL.fnReturnScalar(sp, param);
                        DataTable dt;
                        // The details are read after the cancel procedure, so the row must still
                        // exist or Rows[0] throws into the catch; the mail's status text is fixed
                        // at Sanctioned.
                        string strQry = "SELECT E.Empid,E.EmpCode,E.Name,L.LeaveCode,LE.FromDate,LE.ToDate,LE.[Days],LE.[Status] From LeaveEntry LE Inner Join Employee E ON E.EmpId=LE.EmpId Inner Join Leave L ON LE.LeaveId=L.Leaveid Where LE.LeaveEntryId =" + Convert.ToInt32(obj.LeaveEntryId);
                        dt = DAL.fnGetDataTable(strQry);                        
                        string EmpCode = dt.Rows[0]["EmpCode"].ToString();
                        string EmpName = dt.Rows[0]["Name"].ToString();
                        string LeaveCode = dt.Rows[0]["LeaveCode"].ToString();
                        string FromDate = Convert.ToDateTime(dt.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                        string ToDate = Convert.ToDateTime(dt.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                        string Days = dt.Rows[0]["Days"].ToString();
                        string Status = "Sanctioned";
                        string HREmailId = Convert.ToString(obj.HREmailId);

                        // text body
                        string readFile = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/MailTemplates/LeaveCancelRequest.html"));
                        string myString = "";
                        myString = readFile;

                        myString = myString.Replace("@EMPCODE", EmpCode);
                        myString = myString.Replace("@EMPNAME", EmpName);
                        myString = myString.Replace("@LEAVECODE", LeaveCode);
                        myString = myString.Replace("@FROMDATE", FromDate);
                        myString = myString.Replace("@TODATE", ToDate);
                        myString = myString.Replace("@DAYS", Days);
                        myString = myString.Replace("@STATUS", Status);

                        string HTMLMessage = myString;
                        //Mail Send to HR
                        if (!string.IsNullOrEmpty(HREmailId))
                        {
                            DAL.AutoEMail(HREmailId, "Leave Cancel Request", HTMLMessage);
                        }
                        strsql = "Mail Sent to HR";
                    }
                    else
                    {

                        // For a code containing CO, Delete_CoAvailEntry runs for this entry before
                        // the LeaveEntry row itself is deleted.
                        if(obj.LeaveCode!= null && Convert.ToString(obj.LeaveCode).Contains("CO"))
                        {
                            string sp = "Delete_CoAvailEntry";
                            object[] param = new object[] { obj.LeaveEntryId, null, null };
                            DAL.IUProcData(sp, param, "@ProceedFlag", "@Message");

                        }                        
                        // The delete is sent through fnGetIntScalar with only the integer entry id
                        // placed in the text.
                        string strSql = "Delete from Leaveentry Where LeaveEntryId=" + Convert.ToInt32(obj.LeaveEntryId) + "";
                        int nrow = DAL.fnGetIntScalar(strSql);                   
                        if (obj.LeaveCode!=null && Convert.ToString(obj.LeaveCode).Contains("HP"))
                        {
                        }
                        strsql = "Successfully Removed";
                    }

                
                if (strsql!=null)
                {                    
                    // The reply is the status message as a JSON string.
                    string json = JsonConvert.SerializeObject(strsql);
                    return json;
                }
                else
                    return JsonConvert.SerializeObject(strsql.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, including a missing row or a failed mail, is logged and answered
                // with the same generic text as the ownership check.
                log.Error("Error: " + ex.Message);
                return JsonConvert.SerializeObject("Some Error has occured");
            }
        }
    }
}
