/*
 * Serves a login endpoint that looks up a user by login id and a password passed through
 * EncryptPassword, left-joined to Employee by EmpCode. On a match it fills a dynamic expando with
 * identity, menu flags, geo settings and SMTP details, then returns it as JSON. Failures come back
 * as JSON-serialized strings rather than HTTP error codes, so callers must tell a quoted string
 * from an object.
 */
using SmartMISWebApiService.Models;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using log4net;
using System.Drawing.Imaging;
using log4net.Layout;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Core;
using Newtonsoft.Json;
using Dynamic = System.Dynamic;
using System.Web.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Mail;
using System.Security.AccessControl;
using System.ComponentModel.Design;
using Newtonsoft.Json.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using SmartMISWebApiService.App_Code;

namespace SmartMISWebApiService.Controllers
{
    public partial class UserManagementController : ApiController
    {
        /// <summary>
        /// Shared by every controller instance for error logging.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UserManagementController));
        /// <summary>
        /// Created per controller instance; runs every query and password transform here.
        /// </summary>
        private readonly BALWeb DAL = new BALWeb();

        [HttpPost]
        [Route("api/Login")]
        public string Login(UserManagement um)
        {
            try
            {
                // ISNULL turns a missing Employee match into the sentinel 'USERTYPE', which
                // SetSessions checks to choose where the display name comes from.
                string sql = "Select UM.LoginId,UM.UserId,UM.UserType,ISNULL(E.Name,'USERTYPE') AS EmpName from UserManagement UM " +
                    "left join Employee E on E.EmpCode=UM.LoginId where UM.LoginId='" + EscapeSqlLiteral(um.LoginId) + "' " +
                    "and UM.PWord='" + EscapeSqlLiteral(DAL.EncryptPassword(um.PWord)) + "'";
                DataTable dtData = DAL.fnGetDataTable(sql);
                // Zero rows means the login id and transformed password matched no user. If
                // several rows match, only the first is used.
                if (dtData.Rows.Count == 0)
                {
                    // Serializing a plain string yields a quoted JSON string, not an object with a
                    // status field.
                    return JsonConvert.SerializeObject("Error: Invalid Login Id or Password");
                }
                return JsonConvert.SerializeObject(SetSessions(dtData, new Dynamic.ExpandoObject()));
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the caller gets a generic text.
                log.Error("Error: " + ex.Message);
                return JsonConvert.SerializeObject("Some Error has occured");
            }
        }

        /// <summary>
        /// Needs at least one row, which Login guarantees, and reads only row 0. Properties are
        /// added to the expando as they are assigned, so ones never assigned are absent from the
        /// JSON.
        /// </summary>
        private object SetSessions(DataTable dtData, dynamic empdata)
        {
            empdata.LOGINID = dtData.Rows[0]["LoginId"].ToString();
            empdata.LOGINTYPE = "NORMAL";
            empdata.USERID = dtData.Rows[0]["UserId"].ToString();
            empdata.USERTYPE = dtData.Rows[0]["UserType"].ToString();
            // JOINDATE and DESIGNATION are set only on this branch, so employee-backed logins omit
            // both keys.
            if (dtData.Rows[0]["EmpName"].Equals("USERTYPE"))
            {
                empdata.EMPNAME = dtData.Rows[0]["UserType"].ToString();
                // Current server time, formatted as day, abbreviated month and four-digit year.
                empdata.JOINDATE = DateTime.Now.ToString("dd-MMM-yyyy");
                empdata.DESIGNATION = dtData.Rows[0]["UserType"].ToString();
            }
            else
            {
                empdata.EMPNAME = dtData.Rows[0]["EmpName"].ToString();
            }
            // Flags start false and become true by a case-insensitive substring match, so a menu
            // entry such as "LeaveApprovalList" also sets MENULEAVEAPPROVAL.
            empdata.MENUTIMECARD = false;
            empdata.MENULEAVEAPPLICATION = false;
            empdata.MENULEAVEAPPROVAL = false;

            empdata.MENUREGULARIZATIONAPPLICATION = false;
            empdata.MENUREGULARIZATIONAPPROVAL = false;
            empdata.EMPLOYEEMENULIST = GetMenuString(dtData.Rows[0]["LoginId"].ToString());
            if (Convert.ToString(empdata.EMPLOYEEMENULIST).ToLower().Contains("TimeCard".ToLower()))
            {
                empdata.MENUTIMECARD = true;
            }
            if (Convert.ToString(empdata.EMPLOYEEMENULIST).ToLower().Contains("LeaveApplication".ToLower()))
            {
                empdata.MENULEAVEAPPLICATION = true;
            }
            if (Convert.ToString(empdata.EMPLOYEEMENULIST).ToLower().Contains("LeaveApproval".ToLower()))
            {
                empdata.MENULEAVEAPPROVAL = true;
            }
            if (Convert.ToString(empdata.EMPLOYEEMENULIST).ToLower().Contains("RegularizationApplication".ToLower()))
            {
                empdata.MENUREGULARIZATIONAPPLICATION = true;
            }
            if (Convert.ToString(empdata.EMPLOYEEMENULIST).ToLower().Contains("RegularizationApproval".ToLower()))
            {
                empdata.MENUREGULARIZATIONAPPROVAL = true;
            }
            try
            {
                // Doubling single quotes keeps the login id inside the SQL string literal.
                string sql = "select EnableGeoFence,EnableGeoTag from employee where empcode='" + dtData.Rows[0]["LoginId"].ToString().Replace("'", "''") + "'";
                DataTable dtgeo = DAL.fnGetDataTable(sql);
                // With no employee row, MENUGEOFENCE and MENUGEOTAG are never added.
                if (dtgeo.Rows.Count > 0)
                {
                    empdata.MENUGEOFENCE = dtgeo.Rows[0]["EnableGeoFence"].ToString();
                    empdata.MENUGEOTAG = dtgeo.Rows[0]["EnableGeoTag"].ToString();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in fetching GEOFencing and GeoTagging details: " + ex.Message);
                // Returning here also skips the SMTP lookup, so those keys are missing.
                return empdata;
            }
            try
            {
                // Only the first settings row is read.
                string sql = "Select * from SMTPSettings";
                DataTable dtsmtp = DAL.fnGetDataTable(sql);
                if (dtsmtp.Rows.Count > 0)
                {
                    // The key is SMPTPSERVER as written; clients must read that exact name.
                    empdata.SMPTPSERVER = dtsmtp.Rows[0]["smtpserver"].ToString();
                    empdata.FROMEMAIL = dtsmtp.Rows[0]["fromemail"].ToString();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in fetching SMTPSettings: " + ex.Message);
                return empdata;
            }

            return empdata;
        }
    }
}
