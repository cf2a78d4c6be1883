/*
 * Drives the account calls of the web API over HTTP and checks their answers: log-in with its
 * session data, password change, device registration by a one-time password sent in a mail,
 * password reset by a server-made one-time password, and the app version check. Each test starts
 * from site.Fresh(), posts anonymous objects whose property names match the UserManagement fields,
 * and reads back plain-text answers or JSON. Mails the service sends are read through
 * site.Mails(), and site.Sql changes the data to force the failure cases.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SmartMIS.Tests
{
    /// <summary>
    /// Sharing the "site" collection with BalWebTests means xUnit runs the tests of both classes
    /// one at a time against the one Site passed to the constructor, never in parallel.
    /// </summary>
    [Collection("site")]
    public class AccountTests
    {
        readonly Site site;

        public AccountTests(Site site)
        {
            this.site = site;
            // xUnit builds a new instance for every test, so Fresh runs before each one, and the
            // tests below rely on starting from the same seeded users and settings.
            site.Fresh();
        }

        JToken LogIn(string loginId, string password)
        {
            string answer = site.Post("Login", new { LoginId = loginId, PWord = password });
            // A good log-in answers a JSON object and a refusal answers a plain message. Anything
            // not starting with "{" is wrapped in a JValue, so callers can cast either kind to
            // string, as the error checks do.
            return answer.StartsWith("{") ? JToken.Parse(answer) : new JValue(answer);
        }

        [Fact]
        public void LogInAnswersTheSessionDataWithMenusGeoFlagsAndMailSettings()
        {
            JToken session = LogIn("E1", "secret");
            // Session keys come back upper-case. The menu flags are JSON booleans while the geo
            // flags are the strings True and False, so the casts differ.
            Assert.Equal("E1", (string)session["LOGINID"]);
            Assert.Equal("1", (string)session["USERID"]);
            Assert.Equal("EMPLOYEE", (string)session["USERTYPE"]);
            Assert.Equal("Asha", (string)session["EMPNAME"]);
            Assert.True((bool)session["MENUTIMECARD"]);
            Assert.True((bool)session["MENULEAVEAPPLICATION"]);
            Assert.False((bool)session["MENULEAVEAPPROVAL"]);
            Assert.Equal("True", (string)session["MENUGEOFENCE"]);
            Assert.Equal("False", (string)session["MENUGEOTAG"]);
            Assert.Equal(Site.MailHost, (string)session["SMPTPSERVER"]);
            Assert.Equal("smartmis@example.com", (string)session["FROMEMAIL"]);
            // A JObject indexer answers a C# null only for an absent key, since a JSON null would
            // be a JValue. These asserts therefore require that no user name or password field is
            // sent at all.
            Assert.Null(session["USERNAME"]);
            Assert.Null(session["PWD"]);
        }

        [Fact]
        public void LogInRefusesAWrongPasswordAndNamesAUserWithoutAnEmployeeByItsType()
        {
            // The password comparison is case-sensitive: "Secret" fails with the same message as
            // an unknown log-in id.
            Assert.Equal("Error: Invalid Login Id or Password", (string)LogIn("E1", "Secret"));
            Assert.Equal("Error: Invalid Login Id or Password", (string)LogIn("nobody", "secret"));
            JToken admin = LogIn("admin", "secret");
            // The admin log-in answers its user type in EMPNAME and DESIGNATION, together with an
            // empty employee menu list.
            Assert.Equal("ADMIN", (string)admin["EMPNAME"]);
            Assert.Equal("ADMIN", (string)admin["DESIGNATION"]);
            Assert.Equal("", (string)admin["EMPLOYEEMENULIST"]);
        }

        [Fact]
        public void ChangePasswordNeedsTheExistingOneAndIsNotForAdmins()
        {
            // The existing password is checked first. The change takes effect only after the right
            // one is given, which the two log-ins below confirm both ways.
            Assert.Equal("Error: Existing Password is Incorrect",
                site.Post("ChangePassword", new { LoginId = "E1", PWord = "wrong", NewPword = "fresh", UserType = "EMPLOYEE" }));
            Assert.Equal("Password Changed Succesfully",
                site.Post("ChangePassword", new { LoginId = "E1", PWord = "secret", NewPword = "fresh", UserType = "EMPLOYEE" }));
            Assert.Equal("E1", (string)LogIn("E1", "fresh")["LOGINID"]);
            Assert.Equal("Error: Invalid Login Id or Password", (string)LogIn("E1", "secret"));
            // With UserType ADMIN the change answers the generic error, even though the existing
            // password is right.
            Assert.Equal("Some Error has Occured", site.Post("ChangePassword", new { LoginId = "admin", PWord = "secret", NewPword = "x", UserType = "ADMIN" }));
        }

        [Fact]
        public void RegisteringADeviceMailsTheOneTimePasswordThenVerifiesTheEmail()
        {
            // The success answer puts the matching log-in id before a "|" and then the message.
            // The one-time password is the sOTP the client sent, not one the server makes.
            Assert.Equal("E1|Success : Please check your mail. You would have received OTP",
                site.Post("RegisterMobileSendEmail", new { Email = "asha@example.com", sOTP = "4821" }));
            // Single() also asserts that exactly one mail went out.
            Mail mail = site.Mails().Single();
            Assert.Equal("asha@example.com", mail.To);
            Assert.Equal("SmartMIS App : One Time Password Verification", mail.Subject);
            Assert.Contains("Dear Asha,", mail.Text);
            Assert.Contains("<b>4821</b>", mail.Text);
            // After the mail is built from its template, site.OpenTemplates() must count none
            // still open.
            Assert.Equal(0, site.OpenTemplates());
            // Verification posts only the email, with no sOTP.
            Assert.Equal("Success : Thank you for registering your device", site.Post("RegisterMobileVerifyOTP", new { Email = "asha@example.com" }));
        }

        [Fact]
        public void RegisteringADeviceRefusesAnUnknownEmailAndAnEmployeeWhoLeft()
        {
            // An email with no employee is refused before any mail is sent, as the empty mail list
            // shows.
            Assert.Equal("Error : Your Email is not valid one.", site.Post("RegisterMobileSendEmail", new { Email = "who@example.com", sOTP = "1" }));
            Assert.Empty(site.Mails());
            Assert.Equal("Error : No entry in Employee found.", site.Post("RegisterMobileVerifyOTP", new { Email = "gopal@example.com" }));
            // Pointing SMTPSettings at another server makes the send fail, and the call answers
            // the sending error rather than throwing.
            site.Sql("UPDATE SMTPSettings SET smtpserver = '127.0.0.9'");
            Assert.Equal("Error : In Sending Email", site.Post("RegisterMobileSendEmail", new { Email = "asha@example.com", sOTP = "4821" }));
        }

        [Fact]
        public void ResetPasswordSetsItByTheOneTimePasswordMailedToTheEmployeeUnlessTheyLeft()
        {
            // Without an sOTP, ResetPassword makes a one-time password itself and mails it. The
            // password stays unchanged until the second call, because the old one still logs in.
            Assert.Equal("Success : Please check your mail. You would have received OTP", site.Post("ResetPassword", new { Email = "asha@example.com", NewPword = "fresh" }));
            Assert.Equal("E1", (string)LogIn("E1", "secret")["LOGINID"]);
            Mail mail = site.Mails().Single();
            Assert.Equal("asha@example.com", mail.To);
            // The mailed password is six digits in bold, and the regex pulls it out of the HTML
            // body.
            string otp = System.Text.RegularExpressions.Regex.Match(mail.Text, "<b>([0-9]{6})</b>").Groups[1].Value;
            // The one-time password is tied to the email it was mailed to. It is accepted once for
            // that email and refused on reuse.
            Assert.Equal("Error : OTP is not valid", site.Post("ResetPassword", new { Email = "ravi@example.com", NewPword = "fresh", sOTP = otp }));
            Assert.Equal("Password set Succesfully", site.Post("ResetPassword", new { Email = "asha@example.com", NewPword = "fresh", sOTP = otp }));
            Assert.Equal("E1", (string)LogIn("E1", "fresh")["LOGINID"]);
            Assert.Equal("Error : OTP is not valid", site.Post("ResetPassword", new { Email = "asha@example.com", NewPword = "again", sOTP = otp }));
            // A UserManagement row for E4 is added first, yet the reset for this email still
            // answers the no-entry error.
            site.Sql("INSERT INTO UserManagement (LoginId, PWord, UserType) VALUES ('E4', '" + Site.Secret + "', 'EMPLOYEE')");
            Assert.Equal("Error : Password Reset UnSuccesfull, No entry found against your id",
                site.Post("ResetPassword", new { Email = "gopal@example.com", NewPword = "fresh" }));
        }

        [Fact]
        public void TheAppVersionCheckComparesWithTheConfiguredVersions()
        {
            // Either platform's version field is checked on its own, and surrounding spaces are
            // ignored, since " 1.0.5 " passes. 1.0.4 is told to update.
            Assert.Equal("Success: Using Updated", site.Post("CheckLatestAppVersionOnServer", new { VersionCodeForAndroid = "1.0.5" }));
            Assert.Equal("Success: Using Updated", site.Post("CheckLatestAppVersionOnServer", new { VersionCodeForIOS = " 1.0.5 " }));
            Assert.Equal("Please update Your Application to continue using it.",
                site.Post("CheckLatestAppVersionOnServer", new { VersionCodeForAndroid = "1.0.4" }));
        }
    }
}
