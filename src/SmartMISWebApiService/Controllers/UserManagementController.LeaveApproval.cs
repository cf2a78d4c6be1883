/*
 * Serves the leave-approval web endpoints for two approval stages. The first stage is the
 * employee's ReptTo manager (Recommend column, code "RA1"); the second is the employee's HOD (HOD
 * column, code "RA2"). List endpoints return pending LeaveEntry rows as JSON. Action endpoints
 * first check that the calling user is the employee's manager or HOD, then read that stage's
 * LeaveFlow row for the employee's location to decide between forwarding to the next approver and
 * sanctioning through the LeaveSanction procedure. Mail is sent only where the LeaveFlow Mail flag
 * allows it, built from HTML templates with @-placeholders. The remaining endpoints wrap
 * ConsolidatedLeaveView, dbo.MINS and IUManualSanction, and every method turns exceptions into a
 * logged message plus an empty or error reply.
 */
using SmartMISDAL.jsonobjects;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SmartMISWebApiService.App_Code;
using Newtonsoft.Json;
using log4net;

namespace SmartMISWebApiService.Controllers
{
    public partial class UserManagementController : ApiController
    {
        /// <summary>
        /// Lists the first-stage queue: entries with Status 'P' and Recommend 0, newest AppDate
        /// first. ADMIN users see every location tied to their userid in SubUserManagement, while
        /// other users see entries of employees whose ReptTo equals obj.empid. The result is a JSON
        /// array of rows when any match, a JSON-encoded empty string when none match, and null when
        /// an exception occurs.
        /// </summary>
        [HttpPost, Route("api/LeaveApprovalREC_GetRA1PendingLeaveApproval")]
        public string LeaveApprovalREC_GetRA1PendingLeaveApproval(objGetTimeCard obj)
        {
            try
            {

                DataTable dtEmployees;
                string strSql;

                // A null usertype becomes empty, and the value is upper-cased so that "admin",
                // "Admin" and "ADMIN" all take the location-based branch.
                string EmpType = Convert.ToString(obj.usertype ?? string.Empty).ToUpper();

                // Convert.ToInt32 runs while each query text is built, so an id it cannot convert
                // throws here, and the request ends in the catch with a null reply.
                if (EmpType == "ADMIN")
                {
                    strSql = @"select le.LeaveEntryId,le.EmpId ,E.Empcode,E.Name,L.LeaveCode ,LE.AppDate ,LE.FromDate,LE.ToDate,LE.[Days],Le.Reason from LeaveEntry LE inner join employee E  on LE.EmpId =E.Empid  inner join Leave L on l.Leaveid =le.LeaveId inner join SubUserManagement s on e.locid=s.locid  where  s.userid =" + Convert.ToInt32(obj.userid) + "  and LE.[Status]  ='P' and LE.Recommend=0 Order by LE.AppDate desc";
                }
                else
                {
                    strSql = @"select le.LeaveEntryId,le.EmpId ,E.Empcode,E.Name,L.LeaveCode ,LE.AppDate ,LE.FromDate,LE.ToDate,LE.[Days],Le.Reason from LeaveEntry LE inner join employee E  on LE.EmpId =E.Empid  inner join Leave L on l.Leaveid =le.LeaveId where LE.EmpId in(select EmpId from employee where ReptTo =" + Convert.ToInt32(obj.empid).ToString() + ") and LE.[Status]  ='P' and LE.Recommend=0  Order by LE.AppDate desc";
                }
                // Only one of the two queries runs; both select the same ten columns, so the
                // client sees the same row shape for admin and non-admin callers.
                dtEmployees = DAL.fnGetDataTable(strSql);

                if (dtEmployees.Rows.Count > 0)
                {

                    // Newtonsoft writes a DataTable as an array of objects, one per row, with the
                    // column names as keys.
                    return JsonConvert.SerializeObject(dtEmployees);
                }
                // Serialising string.Empty yields the two-character JSON text "" (quotes
                // included), which differs from the bare empty string returned by
                // HODLeaveApproval_GetLeaveHOD when it finds nothing.
                return JsonConvert.SerializeObject(string.Empty);

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller receives null rather than
                // any JSON.
                log.Error("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Handles the first-stage decision and reports every outcome by sending obj back as JSON
        /// with ErrorReason set. The steps are: confirm the caller is the employee's ReptTo manager
        /// for this entry, then read the 'Recommend' LeaveFlow row for the location. A Command of
        /// "Sanction" either forwards (Recommend=1, optional mail to the HOD) or sanctions through
        /// LeaveSanction. A Command of "Reject" sets Status 'R' after a reason check. Any path that
        /// sets no message ends at the generic "Try again Later !!!".
        /// </summary>
        [HttpPost, Route("api/LeaveApprovalRec_ApproveReject")]
        public string LeaveApprovalRec_ApproveReject(objGetEmployeeReturn obj)
        {
            try
            {
                int leaveEntryKey;
                // TryParse leaves 0 when LeaveEntryId is null or not numeric. For example, "abc"
                // becomes "0", the check below then finds no row, and the reply is the generic
                // retry message. The string form is reused in every later query.
                int.TryParse(obj.LeaveEntryId, out leaveEntryKey);
                string LeaveEntryId = leaveEntryKey.ToString();
                int empKey = Convert.ToInt32(obj.empid);
                // A row comes back only when all three conditions hold: the employee owns this
                // leave entry, the employee's ReptTo points to an Employee, and that Employee's
                // EmpCode equals the LoginId of obj.UserId in UserManagement.
                string strEmpDetails = "Select LocId,EmpCode from Employee where Empid=" + empKey + " and Empid in (Select EmpId from LeaveEntry where LeaveEntryId=" + LeaveEntryId + ") " +
                    "and ReptTo in (Select E.Empid from Employee E inner join UserManagement UM on UM.LoginId=E.EmpCode where UM.UserId=" + Convert.ToInt32(obj.UserId) + ")";
                DataTable dtEmpDetails = DAL.fnGetDataTable(strEmpDetails);
                if (dtEmpDetails.Rows.Count > 0)
                {
                    // LocId selects the LeaveFlow settings used below, and EmpCode appears in
                    // reply texts and mail bodies.
                    int LocCode = Convert.ToInt32(dtEmpDetails.Rows[0]["Locid"].ToString());
                    string EmpCode = dtEmpDetails.Rows[0]["EmpCode"].ToString();
                    DataTable dt;
                    // The 'Recommend' row holds this stage's Forward and Sanction flags. When
                    // there is no such row, no action is taken and the generic reply is returned.
                    string strLF = "Select Forward,Sanction from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='Recommend' ";
                    dt = DAL.fnGetDataTable(strLF);
                    if (dt.Rows.Count > 0)
                    {
                        // Convert.ToBoolean on text accepts only "True" or "False", ignoring case,
                        // which is how a bit column prints. Any other text throws FormatException,
                        // and the catch reports that message.
                        bool AllowForward = Convert.ToBoolean(dt.Rows[0]["Forward"].ToString());
                        bool AllowSanction = Convert.ToBoolean(dt.Rows[0]["Sanction"].ToString());
                        // The comparison is exact and case-sensitive, unlike the HOD method, which
                        // uses Contains. When both flags are set, Forward wins, because the
                        // Sanction branch is an else-if.
                        if (obj.Command == "Sanction")
                        {
                            //===========true is forward==========
                            if (AllowForward)
                            {
                                //update Recommend to 1
                                int UId = Convert.ToInt32(obj.UserId.ToString());
                                // Sets Recommend to 1, which removes the entry from the
                                // first-stage list above, and stores the acting UserId in
                                // ApprovalByRecommend.
                                string str = "Update LeaveEntry set Recommend=1,ApprovalByRecommend=" + UId + " where LeaveEntryId=" + LeaveEntryId + "";
                                int flag = DAL.IUDQueryData(str);
                                // Only a result of exactly 1 leads on to the mail step. Any other
                                // value falls through to the reply at the end of the method, as do
                                // a missing 'HOD' LeaveFlow row or a false Mail flag.
                                if (flag == 1)
                                {
                                    DataTable dtLocAdmin = null;
                                    // Whether the HOD is mailed depends on the Mail flag of the
                                    // 'HOD' stage, not on the 'Recommend' stage's own row.
                                    string strLocAdmin = "Select Mail from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='HOD' ";
                                    dtLocAdmin = DAL.fnGetDataTable(strLocAdmin);
                                    if (dtLocAdmin.Rows.Count > 0)
                                    {
                                        bool AllowsendMail = Convert.ToBoolean(dtLocAdmin.Rows[0]["Mail"].ToString());
                                        if (AllowsendMail)
                                        {
                                            DataTable dtLeave;
                                            // Rows[0] below assumes the entry still joins to its
                                            // employee and Leave rows. An empty result throws, and
                                            // the catch then reports the error even though the
                                            // update has already run.
                                            string sql = "SELECT L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + LeaveEntryId + " ";
                                            dtLeave = DAL.fnGetDataTable(sql);
                                            string LeaveName = dtLeave.Rows[0]["LeaveCode"].ToString();
                                            // The quoted '/' characters force slash separators
                                            // whatever the server culture, giving a zero-padded
                                            // day, a zero-padded month and a four-digit year.
                                            string FromDate = Convert.ToDateTime(dtLeave.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                                            string ToDate = Convert.ToDateTime(dtLeave.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                                            string Days = dtLeave.Rows[0]["Days"].ToString();
                                            string Status = dtLeave.Rows[0]["Status"].ToString();



                                            // Now Send Mail to HOD
                                            DataTable dtHODname;
                                            // The left join means that an employee without a HODid
                                            // still returns one row, but with null HOD columns.
                                            // Their ToString is empty, so HODEmail is empty and no
                                            // mail goes out, while the reply still says the
                                            // application was forwarded.
                                            string strHODName = "select E.[name] as EmpName,E1.Empcode as HODCode,E1.Name,E1.EMail,E1.Prefix from employee E left join employee E1 on E.HODid =E1.empid where E.Empid  =" + empKey + "";
                                            dtHODname = DAL.fnGetDataTable(strHODName);
                                            string EmpName = dtHODname.Rows[0]["EmpName"].ToString();
                                            string HODCode = dtHODname.Rows[0]["HODCode"].ToString();
                                            string HODPrefix = dtHODname.Rows[0]["Prefix"].ToString();
                                            string HODName = dtHODname.Rows[0]["Name"].ToString();
                                            string HODEmail = dtHODname.Rows[0]["Email"].ToString();

                                            // The template is read from disk on every call.
                                            // MapPath goes through HttpContext.Current, so this
                                            // line works only while an HTTP request is being
                                            // served.
                                            string mailbody = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/HODMailApproval.html"));
                                            string EmpMailBody = "";

                                            EmpMailBody = mailbody;

                                            // A stored prefix of "NA" means no prefix, so the
                                            // placeholder is replaced with nothing.
                                            if (HODPrefix == "NA") HODPrefix = "";
                                            // string.Replace is ordinal and case-sensitive and
                                            // replaces every occurrence. A placeholder missing
                                            // from the template is simply skipped, and the values
                                            // are inserted into the HTML exactly as they come from
                                            // the database.
                                            EmpMailBody = EmpMailBody.Replace("@PREFIX", HODPrefix);
                                            EmpMailBody = EmpMailBody.Replace("@HODNAME", HODName);
                                            EmpMailBody = EmpMailBody.Replace("@EMPCODE", EmpCode);
                                            EmpMailBody = EmpMailBody.Replace("@EMPNAME", EmpName);
                                            EmpMailBody = EmpMailBody.Replace("@LEAVECODE", LeaveName);
                                            EmpMailBody = EmpMailBody.Replace("@FROMDATE", FromDate);
                                            EmpMailBody = EmpMailBody.Replace("@TODATE", ToDate);
                                            EmpMailBody = EmpMailBody.Replace("@DAYS", Days);

                                            // The link is built from the scheme, host and port of
                                            // the current request, plus the name of the folder
                                            // that holds the request path. For a path such as
                                            // /site/api/LeaveApprovalRec_ApproveReject,
                                            // GetDirectoryName gives \site\api and GetFileName
                                            // then gives "api", so the link becomes
                                            // authority/api/LFMVRHA.aspx.
                                            string url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                                            string path = HttpContext.Current.Request.Url.AbsolutePath;
                                            string folder = Path.GetFileName(Path.GetDirectoryName(path));
                                            // The query string carries u set to the HOD's employee
                                            // code and l set to the numeric leave entry id, both
                                            // inserted as they are. The href value is not quoted,
                                            // so it ends at the first space.
                                            string urlLink = "<a href=" + url + "/" + folder + "/LFMVRHA.aspx?u=" + HODCode + "&l=" + LeaveEntryId + "> Leave Approval</a>";

                                            EmpMailBody = EmpMailBody.Replace("@urlLink", urlLink);

                                            string body2 = EmpMailBody;


                                            // Mail goes out only when an address exists. The
                                            // "Forwarded" reply is returned in either case.
                                            if (!string.IsNullOrEmpty(HODEmail)) DAL.AutoEMail(HODEmail, "Leave Application Request", body2);

                                            obj.ErrorReason = "Leave Application Forwarded " + EmpCode + " ";
                                            return JsonConvert.SerializeObject(obj);
                                        }


                                    }


                                }
                            }
                            else if (AllowSanction)
                            {
                                //---------record sanctioned start
                                string flag;
                                // The values are positional: the numeric entry id, the UserId as
                                // an int, the stage code "RA1", and two nulls. IUProcData also
                                // receives the names @ProceedFlag and @Message, and its reply is
                                // read below as a status and a message joined by '-'.
                                object[] objParams = new object[] {
                                    Convert.ToInt32(LeaveEntryId),
                                    Convert.ToInt32(obj.UserId),
                                    "RA1",
                                    null,
                                    null
                                    };
                                string strSP = "LeaveSanction";
                                flag = DAL.IUProcData(strSP, objParams, "@ProceedFlag", "@Message");
                                // An empty reply skips all handling and falls through to the
                                // generic retry message.
                                if (flag != "")
                                {
                                    // The reply is split on every '-'. For example, "FALSE-xyz"
                                    // gives status FALSE and message xyz, but a message that
                                    // itself contains '-' is cut at its first hyphen. A reply with
                                    // no '-' makes str[1] throw, and the catch then reports an
                                    // index error.
                                    string[] str = flag.Split('-');
                                    string strKeyStatus = str[0].ToString();
                                    string strKeyMsg = str[1].ToString();

                                    // Status is upper-cased before comparison, so "false" or
                                    // "True" also match. A status that is neither TRUE nor FALSE
                                    // sets no message, and the generic reply follows.
                                    if (strKeyStatus.ToUpper() == "FALSE" && !string.IsNullOrEmpty(strKeyMsg))
                                    {
                                        obj.ErrorReason = strKeyMsg;
                                    }
                                    else if (strKeyStatus.ToUpper() == "FALSE")
                                    {
                                        obj.ErrorReason = "Some Error Has Occured";
                                    }
                                    else if (strKeyStatus.ToUpper() == "TRUE")
                                    {
                                        //----------send mail

                                        DataTable dtLocAdmin = null;
                                        // The employee's notification depends on the Mail flag of
                                        // the 'Entry' stage row. If that row is missing, the
                                        // method falls through to the generic reply even after a
                                        // successful sanction.
                                        string strLocAdmin = "Select Mail from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='Entry' ";
                                        dtLocAdmin = DAL.fnGetDataTable(strLocAdmin);
                                        if (dtLocAdmin.Rows.Count > 0)
                                        {
                                            bool AllowsendMail = Convert.ToBoolean(dtLocAdmin.Rows[0]["Mail"].ToString());
                                            if (AllowsendMail)
                                            {
                                                DataTable dtLeave;
                                                string sql = "SELECT L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + LeaveEntryId + " ";
                                                dtLeave = DAL.fnGetDataTable(sql);
                                                string LeaveName = dtLeave.Rows[0]["LeaveCode"].ToString();
                                                string FromDate = Convert.ToDateTime(dtLeave.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                                                string ToDate = Convert.ToDateTime(dtLeave.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                                                string Days = dtLeave.Rows[0]["Days"].ToString();
                                                string Status = dtLeave.Rows[0]["Status"].ToString();
                                                // Only the code 'S' is turned into readable text.
                                                // Any other status code goes into @STATUS as stored.
                                                if (Status.ToUpper() == "S") Status = "Approved";
                                                DataTable dtEmpname;
                                                string strEmpName = "Select Prefix, Name,EMail from employee   where Empid  =" + empKey + "";
                                                dtEmpname = DAL.fnGetDataTable(strEmpName);
                                                string EmpPrefix = dtEmpname.Rows[0]["Prefix"].ToString();

                                                string EmpName = dtEmpname.Rows[0]["Name"].ToString();
                                                string EmpEmail = dtEmpname.Rows[0]["Email"].ToString();

                                                // The same EmpLeaveSanctionMail template is used by
                                                // all four employee notifications, and @STATUS is
                                                // the only text that tells approval from rejection.
                                                string mailbody = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/EmpLeaveSanctionMail.html"));
                                                string EmpMailBody = "";

                                                EmpMailBody = mailbody;
                                                if (EmpPrefix == "NA") EmpPrefix = "";
                                                EmpMailBody = EmpMailBody.Replace("@PREFIX", EmpPrefix);
                                                EmpMailBody = EmpMailBody.Replace("@EMPCODE", EmpCode);
                                                EmpMailBody = EmpMailBody.Replace("@EMPNAME", EmpName);
                                                EmpMailBody = EmpMailBody.Replace("@LEAVECODE", LeaveName);
                                                EmpMailBody = EmpMailBody.Replace("@FROMDATE", FromDate);
                                                EmpMailBody = EmpMailBody.Replace("@TODATE", ToDate);
                                                EmpMailBody = EmpMailBody.Replace("@DAYS", Days);
                                                EmpMailBody = EmpMailBody.Replace("@STATUS", Status);


                                                string body2 = EmpMailBody;


                                                // The subject is fixed as approved. If the employee
                                                // has no address, the send is skipped, but the reply
                                                // below still says mail was sent.
                                                if (!string.IsNullOrEmpty(EmpEmail)) DAL.AutoEMail(EmpEmail, "Leave Application Approved", body2);

                                                obj.ErrorReason = "Leave Application Approved and Mail Sent" + EmpCode + " ";
                                                return JsonConvert.SerializeObject(obj);
                                            }
                                            else

                                            {
                                                // This reply means the sanction succeeded but the
                                                // 'Entry' stage has mail switched off.
                                                obj.ErrorReason = "Leave Application Approved " + EmpCode + " ";
                                                return JsonConvert.SerializeObject(obj);
                                            }

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the 'Recommend' row has both Forward and Sanction
                                // set to false, so no approval action is possible.
                                obj.ErrorReason = "Please Check the LeaveFlow Settings for Location of Employee " + EmpCode + " ";
                                return JsonConvert.SerializeObject(obj);
                            }
                        }
                        // This is a separate if, not an else-if. A "Sanction" call that has not
                        // returned reaches this check, fails it, and ends at the generic reply.
                        if (obj.Command == "Reject")
                        {
                            // Rejection is allowed only when this stage has at least one of
                            // Forward or Sanction enabled, which matches the check used for
                            // approval.
                            if (!AllowForward && !AllowSanction)
                            {
                                obj.ErrorReason = "Please Check the LeaveFlow Settings for Location of Employee " + EmpCode + " ";
                                return JsonConvert.SerializeObject(obj);
                            }

                            string RjReason = obj.Reason;
                            // A null or empty obj.Reason stops the rejection and asks the caller
                            // to supply a reason; nothing is written.
                            if (string.IsNullOrEmpty(RjReason))
                            {
                                obj.ErrorReason = "Please Enter Reason for Rejection";
                                return JsonConvert.SerializeObject(obj);
                            }
                            else
                            {
                                // Single quotes in the reason are doubled so the text fits inside
                                // the SQL string literal; for example, it's becomes it''s.
                                // RejRecommend=1 records that the rejection came from this stage.
                                string strUpd = "Update LeaveEntry set Status='R',RejRecommend =1,RejRecommendReason ='" + RjReason.Replace("'", "''") + "' Where LeaveEntryId=" + LeaveEntryId + "";
                                int flag = DAL.IUDQueryData(strUpd);
                                // Reason is cleared so that the rejection text is not sent back in
                                // the serialized obj.
                                obj.Reason = "";
                                //---------send mail

                                DataTable dtLocAdmin = null;
                                // The mail step runs whatever the update count was; the reply at
                                // the end of this block depends only on that count.
                                string strLocAdmin = "Select Mail from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='Entry' ";
                                dtLocAdmin = DAL.fnGetDataTable(strLocAdmin);
                                if (dtLocAdmin.Rows.Count > 0)
                                {
                                    bool AllowsendMail = Convert.ToBoolean(dtLocAdmin.Rows[0]["Mail"].ToString());
                                    if (AllowsendMail)
                                    {
                                        DataTable dtLeave;
                                        string sql = "SELECT L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + LeaveEntryId + " ";
                                        dtLeave = DAL.fnGetDataTable(sql);
                                        string LeaveName = dtLeave.Rows[0]["LeaveCode"].ToString();
                                        string FromDate = Convert.ToDateTime(dtLeave.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                                        string ToDate = Convert.ToDateTime(dtLeave.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                                        string Days = dtLeave.Rows[0]["Days"].ToString();
                                        string Status = dtLeave.Rows[0]["Status"].ToString();
                                        // Only the code 'R' is turned into "Rejected". If the
                                        // update did not apply, the stored status goes into the
                                        // mail as it is.
                                        if (Status.ToUpper() == "R") Status = "Rejected";
                                        DataTable dtEmpname;
                                        string strEmpName = "Select Prefix, Name,EMail from employee   where Empid  =" + empKey + "";
                                        dtEmpname = DAL.fnGetDataTable(strEmpName);
                                        string EmpPrefix = dtEmpname.Rows[0]["Prefix"].ToString();
                                        string EmpName = dtEmpname.Rows[0]["Name"].ToString();
                                        string EmpEmail = dtEmpname.Rows[0]["Email"].ToString();

                                        string mailbody = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/EmpLeaveSanctionMail.html"));
                                        string EmpMailBody = "";

                                        EmpMailBody = mailbody;
                                        if (EmpPrefix == "NA") EmpPrefix = "";
                                        EmpMailBody = EmpMailBody.Replace("@PREFIX", EmpPrefix);
                                        EmpMailBody = EmpMailBody.Replace("@EMPCODE", EmpCode);
                                        EmpMailBody = EmpMailBody.Replace("@EMPNAME", EmpName);
                                        EmpMailBody = EmpMailBody.Replace("@LEAVECODE", LeaveName);
                                        EmpMailBody = EmpMailBody.Replace("@FROMDATE", FromDate);
                                        EmpMailBody = EmpMailBody.Replace("@TODATE", ToDate);
                                        EmpMailBody = EmpMailBody.Replace("@DAYS", Days);
                                        EmpMailBody = EmpMailBody.Replace("@STATUS", Status);


                                        string body2 = EmpMailBody;


                                        if (!string.IsNullOrEmpty(EmpEmail)) DAL.AutoEMail(EmpEmail, "Leave Application Rejected", body2);
                                    }
                                }

                                // Exactly one updated row gives the success text, and any other
                                // count asks the caller to retry, whether or not a mail was sent.
                                obj.ErrorReason = flag == 1 ? "Rejected Status sent !!!" : "Try again Later !!!";
                                return JsonConvert.SerializeObject(obj);
                            }

                        }

                    }
                }
                // This is the shared fallback. It is reached when the ownership check fails, when
                // there is no 'Recommend' row, when Command matches neither action, or when a
                // forward or sanction path ends without a return.
                obj.ErrorReason = "Try again Later !!!";
                return JsonConvert.SerializeObject(obj);
                
            }
            catch (Exception ex)
            {
                // The exception message is copied into ErrorReason, so the caller sees the raw
                // error text inside the serialized obj.
                log.Error("Error : " + ex.Message);
                obj.ErrorReason = ex.Message;
                return JsonConvert.SerializeObject(obj);
                
            }
        }

        /// <summary>
        /// Lists the HOD queue: entries with Status 'P' and HOD 0 belonging to employees whose
        /// HODId equals obj.empid, in no set order. It returns a JSON array, or a bare empty string
        /// both when nothing matches and on error.
        /// </summary>
        [HttpPost, Route("api/HODLeaveApproval_GetLeaveHOD")]
        public string HODLeaveApproval_GetLeaveHOD(objGetTimeCard obj)
        {
            try
            {
                DataTable dtHOD;
                // The numeric id is wrapped in quotes, so the HODId comparison depends on the
                // database converting the text to a number.
                string str = "Select le.LeaveEntryId,le.EmpId ,E.Empcode,E.Name,L.LeaveCode ,LE.AppDate ,LE.FromDate,LE.ToDate,LE.[Days],Le.Reason from LeaveEntry LE inner join employee E  on LE.EmpId =E.Empid  inner join Leave L on l.Leaveid =le.LeaveId where LE.EmpId  in(select EmpId from employee where HODId ='" + Convert.ToInt32(obj.empid) + "') and LE.[Status]  ='P' and LE.HOD=0";
                dtHOD = DAL.fnGetDataTable(str);
                // This method checks for a null table before counting rows, so a null from the
                // query gives the empty reply instead of an exception.
                if (dtHOD != null && dtHOD.Rows.Count > 0)
                {
                    return JsonConvert.SerializeObject(dtHOD);
                }
                return ( "");
            }
            catch (Exception ex)
            {
                log.Error("Error : " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Handles the HOD-stage decision with the same structure as
        /// LeaveApprovalRec_ApproveReject, but returns a plain message string instead of obj. It
        /// checks HODId instead of ReptTo and reads the 'HOD' LeaveFlow row. Forwarding sets HOD=1
        /// and mails the location's active admins, while sanctioning calls LeaveSanction with stage
        /// "RA2". An exception returns an empty string.
        /// </summary>
        [HttpPost, Route("api/HODApproveRejectLeave")]
        public string HODApproveRejectLeave(objGetEmployeeReturn obj)
        {
            try
            {
                // This is the reply whenever no branch assigns a message, for example when the
                // ownership check fails or when there is no 'HOD' LeaveFlow row.
                string returnValue = "Try again Later !!!";
                int leaveEntryKey;
                int.TryParse(obj.LeaveEntryId, out leaveEntryKey);
                string LeaveEntryId = leaveEntryKey.ToString();
                int empKey = Convert.ToInt32(obj.empid);
                // The ownership check matches the first-stage one, except that the employee's
                // HODId, not ReptTo, must be the Employee linked to obj.UserId.
                string strEmpDetails = "Select LocId,EmpCode from Employee Where Empid=" + empKey + " and Empid in (Select EmpId from LeaveEntry where LeaveEntryId=" + LeaveEntryId + ") " +
                    "and HODId in (Select E.Empid from Employee E inner join UserManagement UM on UM.LoginId=E.EmpCode where UM.UserId=" + Convert.ToInt32(obj.UserId) + ")";
                DataTable dtEmpDetails = DAL.fnGetDataTable(strEmpDetails);
                if (dtEmpDetails.Rows.Count > 0)
                {
                    int LocCode = Convert.ToInt32(dtEmpDetails.Rows[0]["Locid"].ToString());
                    string EmpCode = dtEmpDetails.Rows[0]["EmpCode"].ToString();
                    DataTable dt;
                    string strLF = "Select Forward,Sanction from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='HOD' ";
                    dt = DAL.fnGetDataTable(strLF);
                    if (dt.Rows.Count > 0)
                    {
                        bool AllowForward = Convert.ToBoolean(dt.Rows[0]["Forward"].ToString());
                        bool AllowSanction = Convert.ToBoolean(dt.Rows[0]["Sanction"].ToString());
                        // Contains matches any Command that includes the text "Sanction". A
                        // Command holding both words would run this block and then the reject
                        // block in turn.
                        if (obj.Command != null && obj.Command.Contains("Sanction"))
                        {
                            //===========true is forward==========
                            if (AllowForward)
                            {
                                // Setting HOD to 1 removes the entry from the list in
                                // HODLeaveApproval_GetLeaveHOD. Unlike the first stage, no
                                // approving user is recorded.
                                string str = "Update LeaveEntry set HOD=1 where LeaveEntryId=" + LeaveEntryId + "";
                                int flag = DAL.IUDQueryData(str);
                                if (flag == 1)
                                {
                                    // The success text is set before mailing. If an error occurs
                                    // during mailing, the catch returns an empty string even
                                    // though the update has been committed.
                                    returnValue = "Leave Application Approved ";
                                    DataTable dtLocAdmin = null;
                                    // Whether admins are mailed depends on the Mail flag of the
                                    // 'Admin' stage row for the location.
                                    string strLocAdmin = "Select Mail from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='Admin' ";
                                    dtLocAdmin = DAL.fnGetDataTable(strLocAdmin);
                                    if (dtLocAdmin.Rows.Count > 0)
                                    {
                                        bool AllowsendMail = Convert.ToBoolean(dtLocAdmin.Rows[0]["Mail"].ToString());
                                        if (AllowsendMail)
                                        {
                                            DataTable dtLeave;
                                            // E.Name is selected twice, once under the alias
                                            // EmpName. Only Name, LeaveCode, the dates, Days and
                                            // Status are read below.
                                            string sql = "SELECT E.Name,L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status],E.Name as EmpName,E.Locid  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + LeaveEntryId + " ";
                                            dtLeave = DAL.fnGetDataTable(sql);
                                            string strEmpName = dtLeave.Rows[0]["Name"].ToString();
                                            string LeaveName = dtLeave.Rows[0]["LeaveCode"].ToString();
                                            string FromDate = Convert.ToDateTime(dtLeave.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                                            string ToDate = Convert.ToDateTime(dtLeave.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                                            string Days = dtLeave.Rows[0]["Days"].ToString();
                                            string Status = dtLeave.Rows[0]["Status"].ToString();



                                            // Now Send Mail to the location admins
                                            DataTable dtAdmins;
                                            // Recipients are active UserManagement users of type
                                            // 'ADM' who meet two conditions: their employee record
                                            // is at this location, and they hold a
                                            // SubUserManagement entry for the same location. Each
                                            // recipient gets a separate mail, and when nothing
                                            // matches, no mail is sent.
                                            string strAdmins = "SELECT UM.LoginId AS AdminCode, E.Prefix, E.Name AS Name, E.EMail " +
                                                                "FROM employee E INNER JOIN UserManagement UM ON E.EmpCode=UM.LoginId " +
                                                                "INNER JOIN SUBUSERMANAGEMENT SM ON SM.UserId=UM.UserId AND SM.LocId=E.Locid " +
                                                                "Where UM.Active=1 AND UM.UserType='ADM' AND E.LocId=" + LocCode + "";
                                            dtAdmins = DAL.fnGetDataTable(strAdmins);
                                            foreach (DataRow dr in dtAdmins.Rows)
                                            {
                                                string AdminCode = dr["AdminCode"].ToString();
                                                string AdminPrefix = dr["Prefix"].ToString();
                                                string AdminName = dr["Name"].ToString();
                                                string AdminEmail = dr["Email"].ToString();

                                                // The template is read again and filled freshly for
                                                // each admin, so placeholders replaced for one
                                                // recipient do not carry over to the next.
                                                string mailbody = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/AdminMailApproval.html"));
                                                string AdminMailBody = "";

                                                AdminMailBody = mailbody;

                                                if (AdminPrefix == "NA") AdminPrefix = "";
                                                AdminMailBody = AdminMailBody.Replace("@PREFIX", AdminPrefix);
                                                AdminMailBody = AdminMailBody.Replace("@ADMINNAME", AdminName);
                                                AdminMailBody = AdminMailBody.Replace("@EMPCODE", EmpCode);
                                                AdminMailBody = AdminMailBody.Replace("@EMPNAME", strEmpName);
                                                AdminMailBody = AdminMailBody.Replace("@LEAVECODE", LeaveName);
                                                AdminMailBody = AdminMailBody.Replace("@FROMDATE", FromDate);
                                                AdminMailBody = AdminMailBody.Replace("@TODATE", ToDate);
                                                AdminMailBody = AdminMailBody.Replace("@DAYS", Days);





                                                string url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                                                string path = HttpContext.Current.Request.Url.AbsolutePath;
                                                string folder = Path.GetFileName(Path.GetDirectoryName(path));
                                                // This builds the same link as the first stage, but
                                                // u carries the admin's login code, so each admin
                                                // gets their own link.
                                                string urlLink = "<a href=" + url + "/" + folder + "/LFMVRHA.aspx?u=" + AdminCode + "&l=" + LeaveEntryId + "> Leave Approval</a>";


                                                AdminMailBody = AdminMailBody.Replace("@urlLink", urlLink);

                                                string body2 = AdminMailBody;


                                                if (!string.IsNullOrEmpty(AdminEmail)) DAL.AutoEMail(AdminEmail, "Leave Application Request", body2);
                                            }
                                        }
                                    }

                                }
                            }
                            else if (AllowSanction)
                            {
                                //---------record sanctioned start
                                string flag;
                                // Unlike the first stage, obj.UserId is passed as received rather
                                // than converted to an int, and the stage code is "RA2".
                                object[] objParams = new object[] {
                                    Convert.ToInt32(LeaveEntryId),
                                    obj.UserId,
                                    "RA2",
                                    null,
                                    null
                                    };
                                string strSP = "LeaveSanction";
                                flag = DAL.IUProcData(strSP, objParams, "@ProceedFlag", "@Message");
                                if (flag != "")
                                {
                                    // The reply is parsed the same way as in the first stage, so a
                                    // reply without '-' throws here, and the catch returns an
                                    // empty string.
                                    string[] str = flag.Split('-');
                                    string strKeyStatus = str[0].ToString();
                                    string strKeyMsg = str[1].ToString();

                                    if (strKeyStatus.ToUpper() == "FALSE" && !string.IsNullOrEmpty(strKeyMsg))
                                    {
                                        returnValue = strKeyMsg;
                                    }
                                    else if (strKeyStatus.ToUpper() == "FALSE")
                                    {
                                        returnValue = "Some error has occured";
                                    }
                                    else if (strKeyStatus.ToUpper() == "TRUE")
                                    {
                                        // A TRUE status gives the approval text whether or not the
                                        // mail below is sent.
                                        returnValue = "Leave Application Approved ";
                                        //----------send mail

                                        DataTable dtLocAdmin = null;
                                        // As at the first stage, the employee's notification
                                        // depends on the 'Entry' stage Mail flag.
                                        string strLocAdmin = "Select Mail from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='Entry' ";
                                        dtLocAdmin = DAL.fnGetDataTable(strLocAdmin);
                                        if (dtLocAdmin.Rows.Count > 0)
                                        {
                                            bool AllowsendMail = Convert.ToBoolean(dtLocAdmin.Rows[0]["Mail"].ToString());
                                            if (AllowsendMail)
                                            {
                                                DataTable dtLeave;
                                                string sql = "SELECT L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + LeaveEntryId + " ";
                                                dtLeave = DAL.fnGetDataTable(sql);
                                                string LeaveName = dtLeave.Rows[0]["LeaveCode"].ToString();
                                                string FromDate = Convert.ToDateTime(dtLeave.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                                                string ToDate = Convert.ToDateTime(dtLeave.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                                                string Days = dtLeave.Rows[0]["Days"].ToString();
                                                string Status = dtLeave.Rows[0]["Status"].ToString();
                                                if (Status.ToUpper() == "S") Status = "Approved";
                                                DataTable dtEmpname;
                                                string strEmpName = "Select Prefix, Name,EMail from employee   where Empid  =" + empKey + "";
                                                dtEmpname = DAL.fnGetDataTable(strEmpName);
                                                string EmpPrefix = dtEmpname.Rows[0]["Prefix"].ToString();

                                                string EmpName = dtEmpname.Rows[0]["Name"].ToString();
                                                string EmpEmail = dtEmpname.Rows[0]["Email"].ToString();

                                                string mailbody = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/EmpLeaveSanctionMail.html"));
                                                string EmpMailBody = "";

                                                EmpMailBody = mailbody;
                                                if (EmpPrefix == "NA") EmpPrefix = "";
                                                EmpMailBody = EmpMailBody.Replace("@PREFIX", EmpPrefix);
                                                EmpMailBody = EmpMailBody.Replace("@EMPCODE", EmpCode);
                                                EmpMailBody = EmpMailBody.Replace("@EMPNAME", EmpName);
                                                EmpMailBody = EmpMailBody.Replace("@LEAVECODE", LeaveName);
                                                EmpMailBody = EmpMailBody.Replace("@FROMDATE", FromDate);
                                                EmpMailBody = EmpMailBody.Replace("@TODATE", ToDate);
                                                EmpMailBody = EmpMailBody.Replace("@DAYS", Days);
                                                EmpMailBody = EmpMailBody.Replace("@STATUS", Status);


                                                string body2 = EmpMailBody;


                                                if (!string.IsNullOrEmpty(EmpEmail)) DAL.AutoEMail(EmpEmail, "Leave Application Approved", body2);

                                            }


                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Both flags on the 'HOD' row are false, so neither forwarding nor
                                // sanctioning is possible.
                                returnValue = "Please Check the LeaveFlow Settings for Location of Employee " + EmpCode + " ";
                            }
                        }
                        if (obj.Command != null && obj.Command.Contains("Reject"))
                        {
                            // This returns at once, bypassing the shared exit at the end of the
                            // method.
                            if (!AllowForward && !AllowSanction)
                            {
                                returnValue = "Please Check the LeaveFlow Settings for Location of Employee " + EmpCode + " ";
                                return returnValue;
                            }

                            // The HOD's reason comes from RejHODReason, not from Reason, and a
                            // null value is treated as empty.
                            string RjReason = obj.RejHODReason ?? string.Empty;
                            if (string.IsNullOrEmpty(RjReason))
                            {
                                returnValue = "Please Enter Reason for Rejection";
                            }
                            else
                            {
                                // Quotes are doubled as in the first stage, and RejHOD=1 marks the
                                // HOD as the rejecting stage. The update count is not checked
                                // here, so the reply says the application was rejected whatever
                                // the count.
                                string strUpd = "Update LeaveEntry set Status='R',RejHOD =1,RejHODReason ='" + RjReason.Replace("'", "''") + "' Where LeaveEntryId =" + LeaveEntryId + "  ";
                                int flag = DAL.IUDQueryData(strUpd);
                                returnValue = "Leave Application Rejected";
                                //---------send mail

                                DataTable dtLocAdmin = null;
                                // The employee is told about the rejection only when the 'Entry'
                                // stage has Mail enabled.
                                string strLocAdmin = "Select Mail from LeaveFlow where LocId=" + LocCode + " and LeaveFlowDesc='Entry' ";
                                dtLocAdmin = DAL.fnGetDataTable(strLocAdmin);
                                if (dtLocAdmin.Rows.Count > 0)
                                {
                                    bool AllowsendMail = Convert.ToBoolean(dtLocAdmin.Rows[0]["Mail"].ToString());
                                    if (AllowsendMail)
                                    {
                                        DataTable dtLeave;
                                        string sql = "SELECT L.LEAVECODE,LE.FromDate ,LE.ToDate,LE.[Days] ,LE.[Status]  FROM LEAVEENTRY LE inner join employee  E on E.Empid =LE.EmpId inner join Leave L on LE.LeaveId=L.Leaveid    WHERE LE.LeaveEntryId =" + LeaveEntryId + " ";
                                        dtLeave = DAL.fnGetDataTable(sql);
                                        string LeaveName = dtLeave.Rows[0]["LeaveCode"].ToString();
                                        string FromDate = Convert.ToDateTime(dtLeave.Rows[0]["FromDate"]).ToString("dd'/'MM'/'yyyy");
                                        string ToDate = Convert.ToDateTime(dtLeave.Rows[0]["ToDate"]).ToString("dd'/'MM'/'yyyy");
                                        string Days = dtLeave.Rows[0]["Days"].ToString();
                                        string Status = dtLeave.Rows[0]["Status"].ToString();
                                        if (Status.ToUpper() == "R") Status = "Rejected";
                                        DataTable dtEmpname;
                                        string strEmpName = "Select Prefix, Name,EMail from employee   where Empid  =" + empKey + "";
                                        dtEmpname = DAL.fnGetDataTable(strEmpName);
                                        string EmpPrefix = dtEmpname.Rows[0]["Prefix"].ToString();
                                        string EmpName = dtEmpname.Rows[0]["Name"].ToString();
                                        string EmpEmail = dtEmpname.Rows[0]["Email"].ToString();

                                        string mailbody = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Masters/EmpLeaveSanctionMail.html"));
                                        string EmpMailBody = "";

                                        EmpMailBody = mailbody;
                                        if (EmpPrefix == "NA") EmpPrefix = "";
                                        EmpMailBody = EmpMailBody.Replace("@PREFIX", EmpPrefix);
                                        EmpMailBody = EmpMailBody.Replace("@EMPCODE", EmpCode);
                                        EmpMailBody = EmpMailBody.Replace("@EMPNAME", EmpName);
                                        EmpMailBody = EmpMailBody.Replace("@LEAVECODE", LeaveName);
                                        EmpMailBody = EmpMailBody.Replace("@FROMDATE", FromDate);
                                        EmpMailBody = EmpMailBody.Replace("@TODATE", ToDate);
                                        EmpMailBody = EmpMailBody.Replace("@DAYS", Days);
                                        EmpMailBody = EmpMailBody.Replace("@STATUS", Status);


                                        string body2 = EmpMailBody;


                                        if (!string.IsNullOrEmpty(EmpEmail)) DAL.AutoEMail(EmpEmail, "Leave Application Rejected", body2);
                                        // This repeats the value already set at 570, so the reply
                                        // is the same with or without mail.
                                        returnValue = "Leave Application Rejected";
                                    }

                                }
                            }

                        }

                    }
                }
                // Returns the message built along whichever path was taken; the only early exit
                // without an error is the flag check at 558.
                return returnValue;
            }
            catch (Exception ex)
            {
                log.Error("Error : " + ex.Message);
                return ("");
            }
        }

        /// <summary>
        /// Calls the ConsolidatedLeaveView procedure with empid and FromDate in that order and
        /// returns the result as a JSON array. "NoLeaveEntries" is returned when there are no rows
        /// and also when an exception occurs, including a null table.
        /// </summary>
        [HttpPost, Route("api/GetEmpUnderHOD_Recommend_ConsolidatedLeaveView")]
        public string GetEmpUnderHOD_Recommend_ConsolidatedLeaveView(objGetEmployeeReturn obj)
        {
            try
            {
                string strProc = "";
                strProc = "ConsolidatedLeaveView";
                object[] param = new object[] {
                    obj.empid,
                    obj.FromDate
                };
                DataTable dt = DAL.fnGetDataTable(strProc, param);
                if (dt.Rows.Count > 0)
                {
                    string strLVData = JsonConvert.SerializeObject(dt);
                    return strLVData;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error : " + ex.Message);
                return "NoLeaveEntries";
            }
            return "NoLeaveEntries";
        }

        /// <summary>
        /// Passes obj.time to the database scalar function dbo.MINS and returns the integer result
        /// as a JSON string. Prefixing with "" turns a null time into an empty string, and doubling
        /// quotes keeps the text inside its literal.
        /// </summary>
        [HttpPost, Route("api/dboMINS")]
        public string dboMINS(objGetEmployeeReturn obj)
        {
            try
            {
                string strSql = "Select dbo.MINS('" + ("" + obj.time).Replace("'", "''") + "')";
                int flag = DAL.fnGetIntScalar(strSql);
                // An int always prints to non-empty text, so every call that succeeds returns the
                // JSON-quoted number, for example "90" with its quotes.
                if (!string.IsNullOrEmpty(flag.ToString()))
                {
                    string strLVData = JsonConvert.SerializeObject(flag.ToString());
                    return strLVData;
                }
                return "";
            }
            catch (Exception ex)
            {
                log.Error("Error : " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Sends one manual sanction to IUManualSanction and returns the procedure's reply as a
        /// JSON string, or an empty string when the reply is empty or an error occurs.
        /// </summary>
        [HttpPost, Route("api/Reg_IUManualSanctionEntry")]
        public string Reg_IUManualSanctionEntry(objGetEmployeeReturn obj)
        {
            try
            {
                // Convert.ToDateTime parses with the server's current culture, and dd-MMM-yyyy
                // then writes the month as that culture's abbreviated name. Text that cannot be
                // parsed throws, and the catch returns an empty string.
                string fromdate = String.Format("{0:dd-MMM-yyyy}", Convert.ToDateTime(obj.sFromDate));
                string todate = String.Format("{0:dd-MMM-yyyy}", Convert.ToDateTime(obj.sTodate));
                
                // The twelve values are positional and must follow the procedure's parameter
                // order. Three of the slots are passed as null, and the two names given to
                // IUProcData are @ProceedFlag and @Message.
                object[] objParams1 = new object[] {
                            Convert.ToInt32( obj.empid),
                            fromdate,
                            todate,
                            obj.sOperation,
                            obj.sReason,
                            obj.sInTime,
                            obj.sOutTime,
                            obj.iShiftId,
                           null,
                            obj.UserId,
                            null,
                            null,
                            };
                string flag;
                string procName = "IUManualSanction";
                flag = DAL.IUProcData(procName, objParams1, "@ProceedFlag", "@Message");
                // A null reply makes flag.ToString() throw, and the catch returns an empty string.
                // Any non-empty reply comes back JSON-quoted and is not split into status and
                // message.
                if (!string.IsNullOrEmpty(flag.ToString()))
                {
                    string strLVData = JsonConvert.SerializeObject(flag.ToString());
                    return strLVData;
                }
                return "";
            }
            catch (Exception ex)
            {
                log.Error("Error : " + ex.Message);
                return "";
            }

        }
    }
}
