/*
 * Serves account and information endpoints: password change and an emailed one-time-password
 * reset, device registration by email, an app version check, dashboard counters, holiday years,
 * list and note, the time card, employee pick lists and a month value from Param. Each action
 * builds SQL text, or passes a routine name with arguments, to DAL and then turns the returned
 * DataTable rows into strings, lists or jsonobjects types serialized with JsonConvert. Most
 * replies carry "Success" or "Error" text, but some paths return unserialized text, null or an
 * empty string. The static ResetOTPs map is the only state shared between calls, and it ties
 * together the two calls that ResetPassword needs.
 */
using SmartMISWebApiService.App_Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SmartMISDAL;
using Newtonsoft.Json;
using System.IO;
using System.Web;
using System.Configuration;
using SmartMISWebApiService.Models;
using jsonobjects = SmartMISDAL.jsonobjects;
using HtmlAgilityPack;

namespace SmartMISWebApiService.Controllers
{
    public partial class UserManagementController : ApiController
    {
        /// <summary>
        /// Passes the name "GetMenuString" and the login id to DAL and returns the first cell of
        /// the first row. If no rows come back, it returns an empty string.
        /// </summary>
        public string GetMenuString(string sLoginId)
        {
            string strReturn = "";
            DataTable dt;
            dt = DAL.fnGetDataTable("GetMenuString", sLoginId);
            if (dt.Rows.Count > 0)
            {
                strReturn = dt.Rows[0][0].ToString();
            }
            return strReturn;
        }

        /// <summary>
        /// Lets a user who is not an admin change their own password. It compares the encrypted
        /// form of the supplied current password (PWord) with the stored value, then stores the
        /// encrypted NewPword.
        /// </summary>
        [HttpPost]
        [Route("api/ChangePassword")]
        public string ChangePassword(UserManagement um)
        {
            try
            {
                // UserType is upper-cased, so any casing of SUPERADMIN or ADMIN skips the whole
                // block and gets the plain error text from the final return.
                if (um.UserType.ToString().ToUpper() != "SUPERADMIN" && um.UserType.ToString().ToUpper() != "ADMIN")
                {
                    string sql = "Select PWord from UserManagement where loginid='" + EscapeSqlLiteral(um.LoginId.ToString()) + "'  ";

                    DataTable dt;

                    dt = DAL.fnGetDataTable(sql);
                    // If the login id has no row, Rows[0] throws and the outer catch returns the
                    // serialized generic error.
                    string sPasswordtmp = dt.Rows[0]["Pword"].ToString();

                    // Check old pass
                    string encry_pass = DAL.EncryptPassword(um.PWord.ToString());
                    // The check compares two encrypted strings, so it works only because
                    // EncryptPassword gives the same output for the same input as when the stored
                    // value was written.
                    if (sPasswordtmp != encry_pass)
                    {
                        return JsonConvert.SerializeObject("Error: Existing Password is Incorrect");
                    }

                    string encry_pass_New = DAL.EncryptPassword(um.NewPword.ToString());

                    string sqlIns = "Update Usermanagement Set Pword='" + EscapeSqlLiteral(encry_pass_New) + "'where loginid='" + EscapeSqlLiteral(um.LoginId.ToString()) + "' ";
                    int x = DAL.IUDQueryData(sqlIns);

                    // Only exactly one updated row counts as success. Any other count falls
                    // through to the unserialized error text below.
                    if (x == 1)
                    {
                        return JsonConvert.SerializeObject("Password Changed Succesfully");
                    }
                }

                // This reply is not passed through JsonConvert, unlike the other replies of this
                // action.
                return "Some Error has Occured";
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the log. The caller gets generic text.
                log.Info(ex.Message);
                return JsonConvert.SerializeObject("Some Error as occured");

            }
        }

        /// <summary>
        /// Mails a one-time password to a registered employee email. The code comes from the caller
        /// in sOTP and is not generated or stored here. The reply puts the employee code first,
        /// then a '|', then the success text.
        /// </summary>
        [HttpPost]
        [Route("api/RegisterMobileSendEmail")]
        public string RegisterMobileSendEmail(UserManagement um)
        {
            try
            {
                if (!string.IsNullOrEmpty(um.Email))
                {
                    log.Info("verify Register mobile : " + um.Email);
                    string sql = "Select Count(Email) as Count from employee where Email='" + EscapeSqlLiteral(Convert.ToString(um.Email)) + "'  ";

                    DataTable dt;
                    dt = DAL.fnGetDataTable(sql);

                    // COUNT without GROUP BY returns exactly one row, so Rows[0] exists even when
                    // no employee matches. This count does not filter on LeftDate.
                    int iCount = Convert.ToInt32(dt.Rows[0]["Count"].ToString());

                    string OTP = um.sOTP;

                    // A count of zero or of two or more both give the "not valid" reply, so the
                    // email must belong to exactly one employee row.
                    if (iCount == 1)
                    {

                        try
                        {
                            //Send Email of verification
                            DataTable dtt;
                            string sqlt = "Select EmpCode,Name from employee where Email='" + EscapeSqlLiteral(um.Email) + "'";
                            dtt = DAL.fnGetDataTable(sqlt);
                            string sEmpName = dtt.Rows[0]["Name"].ToString();
                            string sEmpCode = Convert.ToString(dtt.Rows[0]["EmpCode"]);

                            // The template is read from Masters/MobileAppOTP.html on each call.
                            // String.Replace swaps every @EmpName and @OTP placeholder. A null OTP
                            // removes the @OTP placeholder instead of filling it.
                            string ReadMailBodyforEmp = File.ReadAllText(HttpContext.Current.Server.MapPath(@"~/Masters/MobileAppOTP.html"));
                            string updateMailBodyforEmp = "";
                            updateMailBodyforEmp = ReadMailBodyforEmp;

                            updateMailBodyforEmp = updateMailBodyforEmp.Replace("@EmpName", sEmpName);
                            updateMailBodyforEmp = updateMailBodyforEmp.Replace("@OTP", OTP);
                            string msgBodyForEmp = updateMailBodyforEmp;
                            if (!string.IsNullOrEmpty(um.Email))
                                DAL.AutoEMail(um.Email, "SmartMIS App : One Time Password Verification", msgBodyForEmp);

                            // Example: employee code E01 gives "E01|Success : Please check your
                            // mail. You would have received OTP".
                            return JsonConvert.SerializeObject(sEmpCode + "|Success : Please check your mail. You would have received OTP");

                        }
                        catch (Exception)
                        {
                            // A failed lookup, template read or mail send all end here. The
                            // exception is discarded without logging.
                            return JsonConvert.SerializeObject("Error : In Sending Email");
                        }
                    }
                    else
                    {
                        return JsonConvert.SerializeObject("Error : Your Email is not valid one.");
                    }
                }
                // Reached only for a null or empty email. The text is returned without JSON
                // serialization.
                return "Some Error has Occured, please try again later";
            }
            catch (Exception ex)
            {
                log.Info(ex.Message);
                return JsonConvert.SerializeObject("Some Error as occured");

            }
        }

        /// <summary>
        /// Counts current employees with the given email, meaning LeftDate is null or an empty
        /// string. Exactly one match gives the success reply. Zero or several matches give the "No
        /// entry" error. This action writes nothing.
        /// </summary>
        [HttpPost]
        [Route("api/RegisterMobileVerifyOTP")]
        public string RegisterMobileVerifyOTP(UserManagement um)
        {
            try
            {
                string sEmail = um.Email;
                if (!string.IsNullOrEmpty(sEmail))
                {
                    string sql = "Select Count(Email) as Count from employee " +
                        "where EMail='" + EscapeSqlLiteral(Convert.ToString(sEmail)) + "' and (LeftDate is null or LeftDate = '')";

                    DataTable dt;
                    dt = DAL.fnGetDataTable(sql);

                    int iCount = Convert.ToInt32(dt.Rows[0]["Count"].ToString());

                    if (iCount == 1)
                    {
                        log.Info(sEmail + "registered with following device : ");
                        return JsonConvert.SerializeObject("Success : Thank you for registering your device");
                    }
                    else
                    {
                        log.Info("Error : No entry in Employee found.");
                        return JsonConvert.SerializeObject("Error : No entry in Employee found.");
                    }
                }
                // A null or empty email lands here. The reply is plain text, not JSON-serialized.
                log.Info("Some Error has Occured, please try again later");
                return "Some Error has Occured, please try again later";
            }
            catch (Exception ex)
            {

                log.Info(ex.Message);
                return JsonConvert.SerializeObject("Some Error as occured");

            }
        }

        // The one-time password last mailed for a reset, by email; a reset takes it once.
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> ResetOTPs =
            new System.Collections.Concurrent.ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Resets a password in two calls. First call it with an empty sOTP to mail a fresh
        /// six-digit code, which is stored in ResetOTPs under the email. Then call it with that
        /// code in sOTP and the new password in NewPword to store the encrypted password.
        /// </summary>
        [HttpPost]
        [Route("api/ResetPassword")]
        public string ResetPassword(UserManagement um)
        {
            try
            {
                if (string.IsNullOrEmpty(um.sOTP))
                {
                    //Send Email with the OTP that the reset asks for
                    DataTable dtt = DAL.fnGetDataTable("Select Name from employee where EMail='" + EscapeSqlLiteral(um.Email.ToString()) + "' and (LeftDate is null or LeftDate = '')");
                    // Only an email held by exactly one current employee gets a code. Zero or
                    // several matches return the "No entry found" error before anything is mailed
                    // or stored.
                    if (dtt.Rows.Count != 1)
                        return JsonConvert.SerializeObject("Error : Password Reset UnSuccesfull, No entry found against your id");
                    // Four bytes from the cryptographic generator become an unsigned integer,
                    // reduced modulo one million and padded to six digits with "D6".
                    byte[] random = new byte[4];
                    using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) rng.GetBytes(random);
                    // Example: 4294967295 % 1000000 = 967295 gives "967295", and a value of 42
                    // gives "000042".
                    string OTP = (BitConverter.ToUInt32(random, 0) % 1000000).ToString("D6");
                    string mailBody = File.ReadAllText(HttpContext.Current.Server.MapPath(@"~/Masters/MobileAppOTP.html"));
                    // The mail goes out before the code is stored. If AutoEMail throws, nothing is
                    // stored and the outer catch returns the generic error.
                    DAL.AutoEMail(um.Email, "SmartMIS App : One Time Password Verification", mailBody.Replace("@EmpName", dtt.Rows[0]["Name"].ToString()).Replace("@OTP", OTP));
                    // The indexer overwrites any earlier pending code for the same email. The
                    // comparer ignores case, so only the latest mailed code is accepted.
                    ResetOTPs[um.Email] = OTP;
                    return JsonConvert.SerializeObject("Success : Please check your mail. You would have received OTP");
                }
                // TryRemove takes the stored code out before comparing it. A wrong code therefore
                // still uses it up, and a new one must be requested. An email with no pending code
                // fails the same way. Codes are held only in this process's memory and have no
                // expiry here.
                if (!ResetOTPs.TryRemove(um.Email, out string sentOTP) || sentOTP != um.sOTP)
                    return JsonConvert.SerializeObject("Error : OTP is not valid");
                string encry_pass_New = DAL.EncryptPassword(um.NewPword.ToString());
                // Updates the UserManagement row whose loginid equals the employee code of the
                // current employee with this email.
                string sqlIns = "update u set u.pword='" + EscapeSqlLiteral(encry_pass_New) + "' " +
                                "from  UserManagement u, Employee  e " +
                                "where u.loginid = e.empcode and e.EMail='" + EscapeSqlLiteral(um.Email.ToString()) + "' " +
                                "and(e.LeftDate is null or e.LeftDate = '')";

                int x = DAL.IUDQueryData(sqlIns);

                // Only a count of exactly one is success. Zero, for example when no login matches
                // the employee code, is reported with the affected row count in the log.
                if (x == 1)
                {
                    log.Info("Password Reset Succesfully//" + um.Email);
                    return JsonConvert.SerializeObject("Password set Succesfully");
                }
                else
                {
                    log.Info("Password Reset UnSuccesfully//" + um.Email + " RowsAffected: " + Convert.ToString(x));
                    return JsonConvert.SerializeObject("Error : Password Reset UnSuccesfull, No entry found against your id");
                }
            }
            catch (Exception ex)
            {
                log.Info(ex.Message);
                return JsonConvert.SerializeObject("Some Error as occured");

            }
        }

        /// <summary>
        /// Compares the version codes sent by the client with the appSettings keys
        /// androidVersionCodeForAndroid and androidVersionCodeForIOS. Both sides are trimmed and
        /// lower-cased, and the Android code is checked first. A match on either platform is
        /// enough.
        /// </summary>
        [HttpPost]
        [Route("api/CheckLatestAppVersionOnServer")]
        public string CheckLatestAppVersionOnServer(UserManagement um)
        {
            try
            {
                string versionCodeForAndroid = ConfigurationSettings.AppSettings["androidVersionCodeForAndroid"];
                string versionCodeForIOS = ConfigurationSettings.AppSettings["androidVersionCodeForIOS"];

                // Example: setting "12 " and client value "12" both become "12", which matches. An
                // empty client value skips to the next branch instead of comparing.
                if (!string.IsNullOrEmpty(um.VersionCodeForAndroid) && versionCodeForAndroid.ToLower().Trim() == um.VersionCodeForAndroid.ToLower().Trim())
                {
                    return JsonConvert.SerializeObject("Success: Using Updated");
                }
                else if (!string.IsNullOrEmpty(um.VersionCodeForIOS) && versionCodeForIOS.ToLower().Trim() == um.VersionCodeForIOS.ToLower().Trim())
                {
                    return JsonConvert.SerializeObject("Success: Using Updated");
                }
                else
                {
                    // Any mismatch, or both client codes being empty, asks for an update.
                    return JsonConvert.SerializeObject("Please update Your Application to continue using it.");
                }
            }
            catch (Exception ex)
            {
                log.Info(ex.Message);
                // A missing setting makes ToLower throw on null. The caught exception still
                // produces a reply beginning with "Success".
                return JsonConvert.SerializeObject("Success: Unable to Check the Version code");
            }
        }

        /// <summary>
        /// Fills the caller's object with four dashboard widgets, each with a count, a description
        /// and a link label: holidays (HL), absences (TC), pending leaves (PL) and regularizations
        /// (Reg). Each section has its own try. The first failing section sets its count to "-1",
        /// sets ReturnErrorReason and returns at once, so later sections stay unset.
        /// </summary>
        [HttpPost]
        [Route("api/Dashboard_WidgetData")]
        public string Dashboard_WidgetData(jsonobjects.objGetEmployeeReturn obj)
        {
            try
            {
                DataTable dt = new DataTable();

                //HOLIDAY COUNT

                string sHDQuery = "Select COUNT(*) as Count from Holiday Where HolidayId in(select HolidayId from HolidayCategory where CatID =(select CatID from employee where Empid ='" + EscapeSqlLiteral(obj.empid.ToString()) + "')) and HDATE>='01/JAN/" + DateTime.Now.Year + "' And HDATE<='31/DEC/" + DateTime.Now.Year + "'";

                // Counts holidays in the employee's holiday category from 1 January to 31 December
                // of the current calendar year.
                try
                {
                    dt = DAL.fnGetDataTable(sHDQuery);
                    obj.InfoHLCount = dt.Rows[0]["Count"].ToString();
                    // The label pairs the current year with the next year's last two digits. A
                    // year ending in 24, for example, gives "...-25".
                    obj.InfoHLDescription = "Holidays in FY " + DateTime.Now.Year + "-" + DateTime.Now.AddYears(1).ToString("yy");
                    obj.InfoHLLinkLabel = "View Holiday List";

                }
                catch (Exception ex)
                {
                    obj.InfoHLCount = "-1";
                    obj.ReturnErrorReason = "Some Error has occured. PLease contact the admin";
                    return JsonConvert.SerializeObject(obj);
                }

                // ABSENT COUNT
                dt = new DataTable();
                // Indexed by Month - 1, so January maps to "Jan" and June to "June".
                string[] sMonthList = { "Jan", "Feb", "Mar", "Apr", "May", "June", "July", "Aug", "Sep", "Oct", "Nov", "Dec" };
                try
                {
                    if (DateTime.Now.Month <= DateTime.Now.Month)
                    {
                        // The attendance table is named after the current year in brackets. The
                        // count takes status 'A' rows of the current month dated strictly before
                        // the same moment yesterday, because GETDATE()-1 subtracts one day.
                        string sAbsSql = "Select COUNT(*) as Count from [" + DateTime.Now.Year +
                            "] where empid='" + EscapeSqlLiteral(obj.empid.ToString()) + "' and status='A' and date<(GETDATE()-1) and  month(date)=" + DateTime.Now.Month;

                        dt = DAL.fnGetDataTable(sAbsSql);
                        int iAbsent = Convert.ToInt32(dt.Rows[0]["Count"].ToString());

                        // A zero count shows "No" with the description "Absent".
                        if (iAbsent > 0)
                        {
                            obj.InfoTCCount = iAbsent.ToString();
                            obj.InfoTCDescription = "Absent for " + sMonthList[DateTime.Now.Month - 1] + " " + DateTime.Now.Year;
                        }
                        else
                        {
                            obj.InfoTCCount = "No";
                            obj.InfoTCDescription = "Absent";
                        }
                    }
                    else
                    {
                        obj.InfoTCCount = "No";
                        obj.InfoTCDescription = "Absent";
                    }

                    obj.InfoTCLinkLabel = "View Time Card";
                }
                catch (Exception ex)
                {
                    obj.InfoTCCount = "-1";
                    obj.ReturnErrorReason = "Some Error has occured. PLease contact the admin";
                    return JsonConvert.SerializeObject(obj);
                }

                //PENDING COUNT
                DataTable dtPendingCount = new DataTable();

                try
                {
                    // UserType is compared case-sensitively. HOD counts pending ('P') leave
                    // entries of employees whose HodId is this empid, and RECOMMEND uses ReptTo.
                    // Any other type counts its own pending leaves whose fromdate falls in the
                    // current year.
                    if (obj.UserType.ToString() == "HOD")
                        sHDQuery = "Select COUNT(*) AS Pending_Leaves from LeaveEntry where EmpId in" +
                            "(Select Empid from Employee where HodId ='" + EscapeSqlLiteral(obj.empid.ToString()) + "') and status='P'";
                    else if (obj.UserType.ToString() == "RECOMMEND")
                        sHDQuery = "Select COUNT(*) AS Pending_Leaves from LeaveEntry where EmpId in" +
                            "(Select Empid from Employee where ReptTo ='" + EscapeSqlLiteral(obj.empid.ToString()) + "') and status='P'";
                    else
                        sHDQuery = "Select count(*) AS Pending_Leaves from Leaveentry where empid='" + EscapeSqlLiteral(obj.empid.ToString())
                            + "' and status='P' and year(fromdate)=" + DateTime.Now.Year.ToString() ?? "";

                    dtPendingCount = DAL.fnGetDataTable(sHDQuery);
                    obj.InfoPLCount = dtPendingCount.Rows[0]["Pending_Leaves"].ToString();
                    // Approvers get labels for acting on requests. Everyone else gets labels for
                    // applying.
                    if (obj.UserType.ToString() == "RECOMMEND" || obj.UserType.ToString() == "HOD")
                    {
                        obj.InfoPLDescription = "Leave Request";
                        obj.InfoPLLinkLabel = "Approve/Cancel Leave";
                    }
                    else
                    {
                        obj.InfoPLDescription = "Pending Leaves";
                        obj.InfoPLLinkLabel = "Apply Leave";
                    }

                }
                catch (Exception ex)
                {
                    obj.InfoPLCount = "-1";
                    obj.ReturnErrorReason = "Some Error has occured. PLease contact the admin";
                    return JsonConvert.SerializeObject(obj);
                }

                try
                {
                    // For EMPLOYEE, counts its own pending manual sanction entries through
                    // fnGetIntScalar. Other types are handled by the next block.
                    if (obj.UserType.ToString() == "EMPLOYEE")
                    {
                        string sqlCheckManual = @"SELECT COUNT(*) FROM EMPLOYEE AS E INNER JOIN MANUALSANCTIONENTRY M ON E.EmpId=M.EmpId
	        WHERE M.STATUS='P' AND E.EmpID='" + EscapeSqlLiteral(obj.empid.ToString()) + "'";
                        int iPendingManual = 0;

                        iPendingManual = DAL.fnGetIntScalar(sqlCheckManual);
                        obj.InfoRegCount = iPendingManual.ToString();
                        obj.InfoRegDescription = "Pending Regularization";
                        obj.InfoRegLinkLabel = "Apply Regularization";
                    }
                }
                catch (Exception ex)
                {
                    obj.InfoRegCount = "-1";
                    obj.ReturnErrorReason = "Some Error has occured. PLease contact the admin";
                    return JsonConvert.SerializeObject(obj);
                }

                //PENDING MANUAL ENTRY COUNT
                DataTable dtPendingManualCount = new DataTable();

                // This if guards the whole try/catch statement below, so the block runs only for
                // types other than EMPLOYEE.
                if (obj.UserType.ToString() != "EMPLOYEE")
                try
                {
                    // HOD counts pending manual sanction entries of employees whose HodId is this
                    // empid. Every other type, including RECOMMEND and any unrecognised value,
                    // uses ReptTo.
                    if (obj.UserType.ToString() == "HOD")
                        sHDQuery = @"SELECT COUNT(*) AS Total_PR FROM EMPLOYEE AS E INNER JOIN MANUALSANCTIONENTRY M ON E.EmpId=M.EmpId
	        WHERE M.STATUS='P' AND E.EmpID IN(Select Empid from Employee where HodId ='" + EscapeSqlLiteral(obj.empid.ToString()) + "')";
                    else
                        sHDQuery = @"SELECT COUNT(*) AS Total_PR FROM EMPLOYEE AS E INNER JOIN MANUALSANCTIONENTRY M ON E.EmpId=M.EmpId
	        WHERE M.STATUS='P' AND E.EmpID IN(Select Empid from Employee where ReptTo ='" + EscapeSqlLiteral(obj.empid.ToString()) + "')";

                    dtPendingManualCount = DAL.fnGetDataTable(sHDQuery);
                    obj.InfoRegCount = dtPendingManualCount.Rows[0]["Total_PR"].ToString();
                    obj.InfoRegDescription = "Regularization Request";
                    obj.InfoRegLinkLabel = "Approve/Cancel Regularization";

                }
                catch (Exception ex)
                {
                    obj.InfoRegCount = "-1";
                    log.Error("Error " + ex.Message);
                    obj.ReturnErrorReason = "Some Error has occured. PLease contact the admin";
                    return JsonConvert.SerializeObject(obj);
                }

                // The filled object is written to the log at Error level before it is returned.
                log.Error(JsonConvert.SerializeObject(obj));
                return JsonConvert.SerializeObject(obj);

            }
            catch (Exception ex)
            {
                // Catches anything outside the section handlers, such as a null UserType or empid
                // while a query is being built.
                log.Error("Error " + ex.Message);
                obj.ReturnErrorReason = "Some Error has occured. PLease contact the admin";
                return JsonConvert.SerializeObject(obj);
            }
        }

        /// <summary>
        /// Returns the distinct holiday years as a JSON array of strings in ascending order.
        /// SUPERADMIN and ADMIN see every year that has categorized holidays. Others see only their
        /// own category's years. No rows give an empty string, and an exception gives null.
        /// </summary>
        [HttpPost]
        [Route("api/GetHolidayYears")]
        public string GetHolidayYears(jsonobjects.objGetTimeCard obj)
        {
            try
            {
                string strSQL;
                // A null usertype becomes an empty string, so a missing type is treated as a
                // non-admin.
                if (Convert.ToString(obj.usertype ?? string.Empty).ToUpper() == "SUPERADMIN" || (Convert.ToString(obj.usertype ?? string.Empty).ToUpper() == "ADMIN"))
                {
                    strSQL = @"SELECT DISTINCT
                            YEAR(H.Hdate) AS HOLIDAYYEARS
                            FROM HolidayCategory HC inner join  Holiday H on H.HolidayId =HC.HolidayID  
                            ORDER BY YEAR(H.Hdate)";
                }
                else
                {
                    strSQL = @"SELECT DISTINCT
                            YEAR(H.Hdate) AS HOLIDAYYEARS
                            FROM HolidayCategory HC inner join  Holiday H on H.HolidayId =HC.HolidayID  
                            Where HC.CatID =(SELECT CatID from employee where Empid='" + EscapeSqlLiteral(obj.empid) + @"') 
                            ORDER BY YEAR(H.Hdate)";
                }

                DataTable dt = this.DAL.fnGetDataTable(strSQL);
                if (dt.Rows.Count>0)
                {
                    List<string> itemlist = new List<string>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        itemlist.Add(dt.Rows[i]["HOLIDAYYEARS"].ToString());
                    }
                    return JsonConvert.SerializeObject(itemlist);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the holidays of one year as a serialized DataTable. Admins see holidays at every
        /// location linked to their userid in SubUserManagement, numbered by location then date,
        /// with a Location column. Others see their category's holidays numbered by date. No rows
        /// give an empty string, and an exception gives null.
        /// </summary>
        [HttpPost]
        [Route("api/GetHolidayList")]
        public string GetHolidayList(jsonobjects.objGetTimeCard obj)
        {
            try
            {
                // FINDING EMPLOYEE is of SUPERADMIN OR ADMIN
                string strSQL;
                string uid = Convert.ToString(obj.userid);

                if (Convert.ToString(obj.usertype ?? string.Empty).ToUpper() == "SUPERADMIN" || (Convert.ToString(obj.usertype ?? string.Empty).ToUpper() == "ADMIN"))
                {
                    // CONVERT style 106 formats the date as day, abbreviated month and four-digit
                    // year. DATENAME(dw, ...) gives the weekday, which is then upper-cased.
                    strSQL = @"Select ROW_NUMBER() OVER(ORDER BY L.LocId, H.HDATE) AS SrNo, CONVERT(VARCHAR(11), (HDate), 106) as [HolidayDate], 
            UPPER(DATENAME(dw,Hdate)) AS [Day],Holiday,case when optional=1 then 'Optional holiday' else 'Fixed holiday' end as HolidayType, L.Location From Holiday H INNER JOIN Location L ON L.LocId=H.LocId
            Where l.LocId IN(Select LocId From SubUserManagement Where UserId='" + EscapeSqlLiteral(uid) + "') and year(h.HDATE)='" + EscapeSqlLiteral(Convert.ToString(obj.year)) + "'Order By L.locid, H.hdate";
                }
                else
                {
                    strSQL = @"Select ROW_NUMBER() OVER(ORDER BY HDATE) AS SrNo, CONVERT(VARCHAR(11), (HDate), 106) as [HolidayDate], 
            UPPER(DATENAME(dw,Hdate)) AS [Day], Holiday, case when optional=1 then 'Optional holiday' else 'Fixed holiday' end as HolidayType
            From Holiday inner join HolidayCategory  on  Holiday.HolidayId=HolidayCategory.HolidayId
            inner join employee on employee.catid=HolidayCategory.catid where employee.Empid ='" + EscapeSqlLiteral(Convert.ToString(obj.empid)) + "' And year(Holiday.HDATE)='" + EscapeSqlLiteral(Convert.ToString(obj.year)) + "' Order By Holiday.HDate";
                }


                DataTable dt = this.DAL.fnGetDataTable(strSQL);
                if (dt.Rows.Count > 0)
                {
                    // Json.NET writes the DataTable as an array of objects, one per row, keyed by
                    // column name.
                    return JsonConvert.SerializeObject(dt);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns HolidayNote from Param as plain text. HtmlAgilityPack parses the stored HTML and
        /// the text inside its tags is kept. This happens only when Param has exactly one row;
        /// otherwise, or on an exception, the result is an empty string.
        /// </summary>
        [HttpPost]
        [Route("api/GetHolidayNote")]
        public string GetHolidayNote()
        {
            try
            {
                string strSQL = @"Select HolidayNote from Param";

                DataTable dt = this.DAL.fnGetDataTable(strSQL);
                if (dt.Rows.Count == 1)
                {
                    string strHoliday = Convert.ToString(dt.Rows[0]["HolidayNote"]);
                    HtmlDocument htmlDoc = new HtmlDocument();
                    htmlDoc.LoadHtml(strHoliday);
                    string noHtml = htmlDoc.DocumentNode.InnerText;
                    return Convert.ToString(noHtml);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns one employee's time card rows for a date range. The employee lookup only
        /// confirms the empid exists, and its display name is not used in the reply. An unknown
        /// empid or any exception returns null.
        /// </summary>
        [HttpPost]
        [Route("api/GetTimeCard")]
        public string GetTimeCard(jsonobjects.objGetTimeCard obj)
        {
            try
            {
                DataTable dt;

                string sEmpName = "Select (EmpCode+' : '+[Name]) AS EmpName from employee where empid='" + EscapeSqlLiteral(obj.empid) + "'";

                dt = DAL.fnGetDataTable(sEmpName);

                if (dt.Rows.Count > 0)
                {
                    string strEmpCode = dt.Rows[0]["EmpName"].ToString();

                    //go through timecard only if fetched employee is right
                    DataTable dtTimeCard;
                    // The start and end values are parsed with the server's current culture and
                    // reformatted as yyyy-MM-dd. They are then passed with the name "GetTimeCard"
                    // and the empid to DAL.
                    dtTimeCard = DAL.fnGetDataTable("GetTimeCard", obj.empid, Convert.ToDateTime(obj.startOfMonth).ToString("yyyy-MM-dd"),
                        Convert.ToDateTime(obj.endOfMonth).ToString("yyyy-MM-dd"));



                    List<jsonobjects.objGetTimeCardreturn> timeCardList = new List<jsonobjects.objGetTimeCardreturn>();

                    // Each row maps to objGetTimeCardreturn by column name. A missing column
                    // throws and ends in the null reply, and a DBNull value becomes an empty
                    // string through ToString.
                    for (int i = 0; i < dtTimeCard.Rows.Count; i++)
                    {
                        timeCardList.Add(new jsonobjects.objGetTimeCardreturn()
                        {
                            Date = dtTimeCard.Rows[i]["Date"].ToString(),
                            Empid = dtTimeCard.Rows[i]["EmpID"].ToString(),
                            LocId = dtTimeCard.Rows[i]["Locid"].ToString(),
                            TDate = dtTimeCard.Rows[i]["TDate"].ToString(),
                            Shiftcode = dtTimeCard.Rows[i]["Shiftcode"].ToString(),
                            Intime = dtTimeCard.Rows[i]["Intime"].ToString(),
                            Late = dtTimeCard.Rows[i]["Late"].ToString(),
                            Outtime = dtTimeCard.Rows[i]["Outtime"].ToString(),
                            Early = dtTimeCard.Rows[i]["Early"].ToString(),
                            WorkHrs = dtTimeCard.Rows[i]["WorkHrs"].ToString(),
                            CoreHrs = dtTimeCard.Rows[i]["CoreHrs"].ToString(),
                            AttStatus = dtTimeCard.Rows[i]["AttStatus"].ToString(),
                            OTStatus = dtTimeCard.Rows[i]["OTStatus"].ToString(),
                            Status = dtTimeCard.Rows[i]["Status"].ToString()
                        });
                    }

                    string response = JsonConvert.SerializeObject(timeCardList);
                    return response;



                }

                return null;
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return null;
            }



        }

        /// <summary>
        /// Lists every employee, including those who have left, as pairs of empid and
        /// "EmpCode:Name". No rows or an exception give an empty string.
        /// </summary>
        [HttpGet]
        [Route("api/GetAllEmployees")]
        public string GetAllEmployees()
        {

            try
            {
                DataTable dt;
                string sql = "Select Empid, (EmpCode+':'+[Name]) AS EmpName From employee";
                dt = DAL.fnGetDataTable(sql);
                List<jsonobjects.objGetEmployeeReturn> returnlist = new List<jsonobjects.objGetEmployeeReturn>();
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        returnlist.Add(new jsonobjects.objGetEmployeeReturn()
                        {
                            empid = dt.Rows[i][0].ToString(),
                            empdisplay = dt.Rows[i][1].ToString()
                        });
                    }
                    string empjson = JsonConvert.SerializeObject(returnlist);
                    return empjson;



                }
                return "";
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Lists current employees at locations assigned to userId in SubUserManagement. Current
        /// means LeftDate is later than now, null or empty. No rows or an exception give an empty
        /// string.
        /// </summary>
        [HttpGet]
        [Route("api/GetEmployeesADMIN/{userId}")]

        public string GetEmployees(int userId)
        {
            try
            {
                DataTable dt;
                // userId is an int, so its text is only ever digits and an optional minus sign.
                string sql = "Select Empid, (EmpCode+':'+[Name]) AS EmpName From Employee Where Locid IN (Select Locid from SubUserManagement where UserId=" + userId + ") and (LeftDate>GETDATE() or ISNULL(LeftDate,'')='' )";
                dt = DAL.fnGetDataTable(sql);
                List<jsonobjects.objGetEmployeeReturn> returnlist = new List<jsonobjects.objGetEmployeeReturn>();
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        returnlist.Add(new jsonobjects.objGetEmployeeReturn()
                        {
                            empid = dt.Rows[i][0].ToString(),
                            empdisplay = dt.Rows[i][1].ToString()
                        });
                    }
                    string empjson = JsonConvert.SerializeObject(returnlist);
                    return empjson;



                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
            return "";
        }

        /// <summary>
        /// Returns the given employee's own row first, without a LeftDate filter. It then adds
        /// current employees whose HODId is that empid. UNION ALL keeps both parts as they are.
        /// </summary>
        [HttpGet]
        [Route("api/GetEmpUnderHOD/{empid}")]
        public string GetEmpUnderHOD(int empid)
        {
            try
            {
                DataTable dt;
                string sql = @"Select Empid, (EmpCode+':'+[Name]) AS EmpName From employee where Empid=" + empid + @" 
                            Union All
                            Select Empid, (EmpCode+':'+[Name]) AS EmpName 
                            From Employee Where Empid IN(Select Empid from Employee Where HODId=" + empid + " ) and (LeftDate>GETDATE() or ISNULL(LeftDate,'')='' )";
                dt = DAL.fnGetDataTable(sql);
                List<jsonobjects.objGetEmployeeReturn> returnlist = new List<jsonobjects.objGetEmployeeReturn>();
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        returnlist.Add(new jsonobjects.objGetEmployeeReturn()
                        {
                            empid = dt.Rows[i][0].ToString(),
                            empdisplay = dt.Rows[i][1].ToString()
                        });
                    }
                    string empjson = JsonConvert.SerializeObject(returnlist);
                    return empjson;



                }
            }
            catch (Exception ex)
            {
                // After logging, control falls to the empty-string return below.
                log.Error("Error: " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Same shape as GetEmpUnderHOD, but the second part selects current employees whose ReptTo
        /// is the given empid.
        /// </summary>
        [HttpGet]
        [Route("api/GetEmpUnderRec/{empid}")]
        public string GetEmpUnderRec(int empid)
        {
            try
            {
                DataTable dt;
                string sql = @" Select Empid, (EmpCode+':'+[Name]) AS EmpName From employee where Empid=" + empid + @" 
                                union all 
                             Select Empid, (EmpCode+':'+[Name]) AS EmpName 
                             From employee where Empid in (Select Empid from Employee where ReptTo=" + empid + " ) and (LeftDate>GETDATE() or ISNULL(LeftDate,'')='' )";
                dt = DAL.fnGetDataTable(sql);
                List<jsonobjects.objGetEmployeeReturn> returnlist = new List<jsonobjects.objGetEmployeeReturn>();
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        returnlist.Add(new jsonobjects.objGetEmployeeReturn()
                        {
                            empid = dt.Rows[i][0].ToString(),
                            empdisplay = dt.Rows[i][1].ToString()
                        });
                    }
                    string empjson = JsonConvert.SerializeObject(returnlist);
                    return empjson;



                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
            return "";
        }

        /// <summary>
        /// Returns the month column of one Param row as a JSON string. TOP 1 without ORDER BY takes
        /// whichever row the server returns first.
        /// </summary>
        [HttpGet]
        [Route("api/SelectTopmonthfromparam")]
        public string SelectTopmonthfromparam()
        {
            try
            {
                string month = "";
                string sql = @"Select  top 1 [month] from param";
                month = DAL.fnGetStringScalar(sql);
                // A null scalar, or an exception, gives an empty string instead of JSON.
                if (month != null)
                {
                    string r = JsonConvert.SerializeObject(month);
                    return r;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                return "";
            }
            return "";
        }
    }
}
