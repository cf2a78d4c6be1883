/*
 * Drives the leave workflow over HTTP: rule checks, applications, mails to the next approver,
 * comp-off use, cancellation, recommender and HOD decisions, consolidated views and
 * regularization. Each test starts from Fresh. There, E1 reports to recommender E2 and HOD E3, E5
 * administers location 1, and the LeaveFlow rows for location 1 decide whether each stage forwards
 * or sanctions. The helpers build the posted bodies, appending "-MM-dd" suffixes to the current
 * year, and answers are checked against database rows read with Site.Sql and against mail files.
 * After a mail is sent, tests expect OpenTemplates to be zero.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SmartMIS.Tests
{
    [Collection("site")]
    public class LeaveTests
    {
        readonly Site site;
        /// <summary>
        /// Held as a string because it is concatenated into every date and year field.
        /// </summary>
        readonly string y = Site.Year.ToString();

        public LeaveTests(Site site)
        {
            this.site = site;
            site.Fresh();
        }

        /// <summary>
        /// Only checks the rules; it writes no entry, which is why an Apply after a Check still
        /// gets LeaveEntryId 1.
        /// </summary>
        string Check(string empid, string leaveId, string from, string to, string days)
        {
            return site.Post("LeaveRulesCheck", new { empid, sYear = y, LeaveId = leaveId, sFromDate = y + from, sTodate = y + to, Days = days,
                HalfDay1 = "0", HalfDay2 = "0", UserId = "1", AppliedDate = y + "-01-05" });
        }

        /// <summary>
        /// The answer is "True-" followed by the stage the application goes to next. loginId
        /// defaults to E1, the applicant in most tests.
        /// </summary>
        string Apply(string empid, string leaveId, string from, string to, string days, string loginId = "E1")
        {
            return site.Post("LeaveEntry_IULeaveEntry", new { empid, sYear = y, LeaveId = leaveId, sFromDate = y + from, sTodate = y + to,
                Caldays = days, HalfDay1 = "0", HalfDay2 = "0", AppliedDate = y + "-01-05", LoginId = loginId, Reason = "Family function", sInTime = "", sOutTime = "" });
        }

        /// <summary>
        /// Reads the status straight from the table, bypassing the API.
        /// </summary>
        string Status(int leaveEntryId) { return (string)site.Scalar("SELECT [Status] FROM LeaveEntry WHERE LeaveEntryId = " + leaveEntryId); }

        [Fact]
        public void TheLeaveApplicationData()
        {
            // Seeds two reasons and one comp-off each for employees 1 and 2. It also adds a
            // category 1 holiday that falls inside the week counted by WOHL_Count below.
            site.Sql("INSERT INTO LeaveReason (Reason) VALUES ('Personal'), ('Medical') INSERT INTO CompOff (EmpId, CoDate) VALUES (1, '" + y + "-02-01'), (2, '" + y
                + "-02-08') INSERT INTO Holiday (HDate, Holiday) VALUES ('" + y + "-06-10', 'Founders Day') INSERT INTO HolidayCategory VALUES (1, 1)");
            JObject names = site.PostObject("GetLeaveHodandRecommendName", new { Loginid = "E1" });
            // Each name comes back as its role followed by code:name.
            Assert.Equal("Recommend : E2:Ravi", (string)names["Recommendname"]);
            Assert.Equal("HOD : E3:Kiran", (string)names["Hodname"]);
            // E3 has neither a recommender nor a HOD, so the answer is null.
            Assert.Null(site.Post("GetLeaveHodandRecommendName", new { Loginid = "E3" }));
            // Reasons come back sorted by name, not in insertion order.
            Assert.Equal(new[] { "Medical", "Personal" }, site.PostArray("GetLeaveReasons", new { userid = "1" }).Select(r => (string)r["Reason"]));
            Assert.Equal(new[] { "CL:1", "LWP:2", "CO:3" }, site.PostArray("GetBindLeaveCode", new { Userid = "1", Empid = "1" })
                .Select(r => r["LeaveName"] + ":" + r["Leaveid"]));
            // CL's Leave row has Balance 1, and only employee 1 has a LeaveBalance row, so
            // employee 2 is offered just LWP and CO.
            Assert.Equal(new[] { "LWP", "CO" }, site.PostArray("GetBindLeaveCode", new { Userid = "1", Empid = "2" }).Select(r => (string)r["LeaveName"]));
            Assert.Equal("True-RECOMMEND", Apply("1", "1", "-06-08", "-06-09", "2"));
            // The opening of 5 comes from LeaveBalance. The pending two-day application already
            // counts as availed: 5 − 2 = 3.
            JObject balance = (JObject)site.PostArray("GetEmpYearLeaveList", new { empid = "1", Fyear = y }).Single();
            Assert.Equal("CL", (string)balance["LeaveCode"]);
            Assert.Equal(new[] { 5m, 2m, 3m }, new[] { "Opening", "Availed", "Balance" }.Select(c => (decimal)balance[c]));
            // Only employee 1's comp-off date is listed.
            Assert.Equal(new System.DateTime(Site.Year, 2, 1), (System.DateTime)site.PostArray("GetEmpCooffList", new { empid = "1" }).Single()["CoDate"]);
            JObject entry = (JObject)site.PostArray("GetLeaveEntry", new { empid = "1", Fyear = y }).Single();
            Assert.Equal(new[] { "CL", "Pending", "Family function" }, new[] { "LeaveCode", "Status", "Reason" }.Select(c => (string)entry[c]));
            // An employee with no entries gets this marker string instead of an empty array.
            Assert.Equal("NoLeaveEntries", site.Post("GetLeaveEntry", new { empid = "2", Fyear = y }));
            // Counts the Sundays from 7 to 14 June, the eight days in the range. Location 1's
            // weekly off is Sunday.
            var sundays = Enumerable.Range(7, 8).Select(d => new System.DateTime(Site.Year, 6, d)).Count(d => d.DayOfWeek == System.DayOfWeek.Sunday);
            // The expected count is the Sundays plus one for the holiday on 10 June.
            Assert.Equal((sundays + 1).ToString(), site.Post("WOHL_Count", new { empid = "1", leavedatefrom = y + "-06-07", leavedateto = y + "-06-14", LeaveCode = "CL" }));
            Assert.Equal("true", site.Post("applyleaverequest1", new { ddleavetypeslecteditemval = "1" }));
            Assert.Equal("false", site.Post("applyleaverequest1", new { ddleavetypeslecteditemval = "2" }));
        }

        [Fact]
        public void ApplyingForLeaveChecksTheRulesRecordsItAndMailsTheRecommender()
        {
            // A Check on its own answers Proceed rather than naming a stage.
            Assert.Equal("True-Proceed", Check("1", "1", "-06-08", "-06-09", "2"));
            // E1 has a ReptTo and the Recommend flow forwards, so the first stage is RECOMMEND.
            Assert.Equal("True-RECOMMEND", Apply("1", "1", "-06-08", "-06-09", "2"));
            Assert.Equal("P", Status(1));
            // A second employee's application is added so the mail must pick employee 1's entry.
            Apply("2", "2", "-06-10", "-06-10", "1", "E2");
            JObject answer = site.PostObject("LeaveEntry_SendMailOnSuccess", new { MailTo = "RECOMMEND", empid = "1" });
            // The flag reads false even though the mail below is sent.
            Assert.Equal("false", (string)answer["IsLeaveProceessSuccesful"]);
            Mail mail = site.Mails().Single();
            Assert.Equal("ravi@example.com", mail.To);
            Assert.Equal("Leave Application Request", mail.Subject);
            Assert.Contains("Dear Mr. Ravi,", mail.Text);
            Assert.Contains("E1 : Asha has applied for CL from 08/06/" + y + " to 09/06/" + y + " (2.0 day(s))", mail.Text);
            // The link carries the recommender's code and the entry id.
            Assert.Contains("LFMVRHA.aspx?u=E2&l=1>", mail.Text);
            // Zero means the server closed the mail template files after writing the mail.
            Assert.Equal(0, site.OpenTemplates());
        }

        [Fact]
        public void TheRulesRefuseABackwardRangeAnOverlapAndMoreThanTheBalance()
        {
            // A To date before the From date is refused before any balance check.
            Assert.Equal("False-To Date should not be before From Date", Check("1", "1", "-06-09", "-06-08", "1"));
            // Six CL days against an opening of 5 are refused.
            Assert.Equal("False-Insufficient leave balance: 5.0 day(s) available", Check("1", "1", "-07-01", "-07-06", "6"));
            // The same six days as LWP pass, so this leave type gets no balance check.
            Assert.Equal("True-Proceed", Check("1", "2", "-07-01", "-07-06", "6"));
            Apply("1", "1", "-06-08", "-06-10", "3");
            // The overlap is refused even for a different leave type. After the three CL days, the
            // balance is 5 − 3 = 2.
            Assert.Equal("False-Leave already applied for these dates", Check("1", "2", "-06-10", "-06-12", "3"));
            Assert.Equal("False-Insufficient leave balance: 2.0 day(s) available", Check("1", "1", "-07-01", "-07-03", "3"));
            site.Sql("UPDATE LeaveEntry SET [Status] = 'R'");
            // Once the entry is rejected, it no longer counts as an overlap or as availed leave.
            Assert.Equal("True-Proceed", Check("1", "1", "-06-10", "-06-12", "3"));
        }

        [Fact]
        public void TheNextMailGoesToTheHodOrTheLocationAdminsByTheLeaveFlow()
        {
            // E2 has no ReptTo, so the application goes straight to the HOD.
            Assert.Equal("True-HOD", Apply("2", "2", "-06-08", "-06-08", "1", "E2"));
            site.PostObject("LeaveEntry_SendMailOnSuccess", new { MailTo = "HOD", empid = "2" });
            // E3's prefix is NA and prints as nothing, which leaves two spaces after "Dear".
            Assert.Contains("Dear  Kiran,", site.Mails().Single(m => m.To == "kiran@example.com").Text);
            // E3 has neither a recommender nor a HOD, so the application goes to the admins.
            Assert.Equal("True-ADMIN", Apply("3", "2", "-06-09", "-06-09", "1", "E3"));
            site.PostObject("LeaveEntry_SendMailOnSuccess", new { MailTo = "ADMIN", empid = "3" });
            // The admin mail reaches E5, the ADM user tied to location 1 by SubUserManagement (5,
            // 1).
            Mail admin = site.Mails().Single(m => m.To == "meera@example.com");
            Assert.Contains("Dear Ms. Meera,", admin.Text);
            Assert.Contains("E3 : Kiran has applied for LWP", admin.Text);
            Assert.Equal(0, site.OpenTemplates());
            site.Sql("UPDATE LeaveFlow SET Forward = 0 WHERE LeaveFlowDesc = 'Recommend'");
            // With the Recommend stage no longer forwarding, E1 goes straight to the HOD despite
            // having a recommender.
            Assert.Equal("True-HOD", Apply("1", "2", "-06-10", "-06-10", "1"));
        }

        [Fact]
        public void AComputOffIsAvailedOnceAndReleasedWhenItsPendingLeaveIsCancelled()
        {
            site.Sql("INSERT INTO CompOff (EmpId, CoDate) VALUES (1, '" + y + "-02-01')");
            // One body is reused so that the second call tries to avail the same earned date.
            object coff = new { empid = "1", LeaveId = "3", sFromDate = y + "-06-08", sTodate = y + "-06-08", Scodate = y + "-02-01", Caldays = "1", UserId = "1" };
            Assert.Equal("True-Comp-off availed", site.Post("LeaveEntry_COFFAvail", coff));
            Assert.Equal("False-No comp-off earned on that date is left to avail", site.Post("LeaveEntry_COFFAvail", coff));
            // The only comp-off is used up, so the list answers null.
            Assert.Null(site.Post("GetEmpCooffList", new { empid = "1" }));
            Apply("1", "3", "-06-08", "-06-08", "1");
            // Cancelling a pending CO leave deletes the entry, and the list below shows the
            // comp-off is released again.
            Assert.Equal("Successfully Removed", site.Post("LeaveEntry_CancelLeaveRequest", new { LeaveEntryId = "1", UserId = "1", Status = "Pending", LeaveCode = "CO" }));
            Assert.Equal(0, (int)site.Scalar("SELECT COUNT(*) FROM LeaveEntry"));
            Assert.Single(site.PostArray("GetEmpCooffList", new { empid = "1" }));
        }

        [Fact]
        public void CancellingASanctionedLeaveRecordsTheRequestAndMailsHr()
        {
            Apply("1", "1", "-06-08", "-06-09", "2");
            site.Sql("UPDATE LeaveEntry SET [Status] = 'S'");
            // User 2 is not the applicant's user, so the request fails and no mail is sent.
            Assert.Equal("Some Error has occured", site.Post("LeaveEntry_CancelLeaveRequest",
                new { LeaveEntryId = "1", UserId = "2", Status = "Sanctioned", HREmailId = "hr@example.com" }));
            Assert.Empty(site.Mails());
            Assert.Equal("Mail Sent to HR", site.Post("LeaveEntry_CancelLeaveRequest",
                new { LeaveEntryId = "1", UserId = "1", Status = "Sanctioned", HREmailId = "hr@example.com" }));
            // A sanctioned leave is not deleted; only its CancelRequest flag is set, and HR is
            // mailed.
            Assert.Equal(true, site.Scalar("SELECT CancelRequest FROM LeaveEntry"));
            Mail mail = site.Mails().Single();
            Assert.Equal("Leave Cancel Request", mail.Subject);
            Assert.Contains("E1 : Asha asks to cancel the Sanctioned CL from 08/06/" + y + " to 09/06/" + y, mail.Text);
            Assert.Equal(0, site.OpenTemplates());
            Apply("1", "2", "-07-08", "-07-08", "1");
            // The pending LWP entry is removed while the sanctioned one stays, which leaves one
            // row.
            Assert.Equal("Successfully Removed", site.Post("LeaveEntry_CancelLeaveRequest", new { LeaveEntryId = "2", UserId = "1", Status = "Pending", LeaveCode = "LWP" }));
            Assert.Equal(1, (int)site.Scalar("SELECT COUNT(*) FROM LeaveEntry"));
        }

        /// <summary>
        /// Always acts on entry 1 of employee 1. The default user 2 is E2, that employee's
        /// recommender.
        /// </summary>
        JObject Recommend(string command, string reason = null, string userId = "2")
        {
            return site.PostObject("LeaveApprovalRec_ApproveReject", new { LeaveEntryId = "1", empid = "1", Command = command, UserId = userId, Reason = reason });
        }

        [Fact]
        public void TheRecommenderForwardsAPendingLeaveToTheHod()
        {
            Apply("1", "1", "-06-08", "-06-09", "2");
            Assert.Equal("E1", (string)site.PostArray("LeaveApprovalREC_GetRA1PendingLeaveApproval", new { empid = "2" }).Single()["Empcode"]);
            // An admin whose locations include location 1 sees the same pending leave.
            Assert.Equal("E1", (string)site.PostArray("LeaveApprovalREC_GetRA1PendingLeaveApproval", new { userid = "4", usertype = "ADMIN" }).Single()["Empcode"]);
            // User 3 is not the recommender, so the call is refused and the Recommend flag stays
            // false.
            Assert.Equal("Try again Later !!!", (string)Recommend("Sanction", null, "3")["ErrorReason"]);
            Assert.Equal(false, site.Scalar("SELECT Recommend FROM LeaveEntry"));
            // The message ends with the employee code and a space.
            Assert.Equal("Leave Application Forwarded E1 ", (string)Recommend("Sanction")["ErrorReason"]);
            Assert.Equal(new object[] { true, 2 }, site.Sql("SELECT Recommend, ApprovalByRecommend FROM LeaveEntry").Rows[0].ItemArray);
            // After forwarding, the recommender's list is empty and comes back as an empty string.
            Assert.Equal("", site.Post("LeaveApprovalREC_GetRA1PendingLeaveApproval", new { empid = "2" }));
            Mail mail = site.Mails().Single();
            Assert.Equal("kiran@example.com", mail.To);
            Assert.Contains("LFMVRHA.aspx?u=E3&l=1>", mail.Text);
            Assert.Equal(0, site.OpenTemplates());
            // Clearing the flag and the HOD lets the forward run again. With no HOD to write to,
            // no new mail is sent, so the count stays at one.
            site.Sql("UPDATE LeaveEntry SET Recommend = 0 UPDATE Employee SET HODId = NULL WHERE Empid = 1");
            Assert.Equal("Leave Application Forwarded E1 ", (string)Recommend("Sanction")["ErrorReason"]);
            Assert.Single(site.Mails());
        }

        [Fact]
        public void TheRecommenderSanctionsWhereTheLeaveFlowSaysSoAndTheEmployeeIsMailed()
        {
            // This LeaveFlow update makes the Recommend stage sanction instead of forwarding.
            site.Sql("UPDATE LeaveFlow SET Forward = 0, Sanction = 1 WHERE LeaveFlowDesc = 'Recommend'");
            Apply("1", "1", "-06-08", "-06-09", "2");
            Assert.Equal("Leave Application Approved and Mail SentE1 ", (string)Recommend("Sanction")["ErrorReason"]);
            // Sanction level RA1 marks the recommender stage; SanctionBy holds user 2.
            Assert.Equal(new object[] { "S", "RA1", 2 }, site.Sql("SELECT [Status], SanctionLevel, SanctionBy FROM LeaveEntry").Rows[0].ItemArray);
            Mail mail = site.Mails().Single();
            Assert.Equal("asha@example.com", mail.To);
            Assert.Contains("Your application for CL from 08/06/" + y + " to 09/06/" + y + " (2.0 day(s)) is Approved.", mail.Text);
            Assert.Equal(0, site.OpenTemplates());
            // A second sanction of an already sanctioned entry is refused and sends no further
            // mail.
            Assert.Equal("Try again Later !!!", (string)Recommend("Sanction")["ErrorReason"]);
            Assert.Single(site.Mails());
        }

        [Fact]
        public void TheRecommenderRejectsOnlyWithAReasonAndOnlyByALeaveFlowThatAllowsIt()
        {
            Apply("1", "1", "-06-08", "-06-09", "2");
            // Rejecting without a reason is refused and leaves the entry pending.
            Assert.Equal("Please Enter Reason for Rejection", (string)Recommend("Reject")["ErrorReason"]);
            Assert.Equal("P", Status(1));
            Assert.Equal("Rejected Status sent !!!", (string)Recommend("Reject", "Project deadline")["ErrorReason"]);
            Assert.Equal(new object[] { "R", true, "Project deadline" }, site.Sql("SELECT [Status], RejRecommend, RejRecommendReason FROM LeaveEntry").Rows[0].ItemArray);
            Assert.Equal("Leave Application Rejected", site.Mails().Single().Subject);
            Assert.Equal(0, site.OpenTemplates());
            // Rejection still succeeds after the Entry row is gone from LeaveFlow.
            site.Sql("UPDATE LeaveEntry SET [Status] = 'P' DELETE FROM LeaveFlow WHERE LeaveFlowDesc = 'Entry'");
            Assert.Equal("Rejected Status sent !!!", (string)Recommend("Reject", "Project deadline")["ErrorReason"]);
            Assert.Equal("R", Status(1));
            // With neither forward nor sanction set on any stage, both commands answer the
            // settings message.
            site.Sql("UPDATE LeaveFlow SET Forward = 0, Sanction = 0");
            Assert.Equal("Please Check the LeaveFlow Settings for Location of Employee E1 ", (string)Recommend("Sanction")["ErrorReason"]);
            Assert.Equal("Please Check the LeaveFlow Settings for Location of Employee E1 ", (string)Recommend("Reject", "No")["ErrorReason"]);
        }

        /// <summary>
        /// Acts on entry 1 of employee 1 as user 3, E3, who is that employee's HOD.
        /// </summary>
        string Hod(string command, string reason = null)
        {
            return site.Post("HODApproveRejectLeave", new { LeaveEntryId = "1", empid = "1", Command = command, UserId = "3", RejHODReason = reason });
        }

        [Fact]
        public void TheHodSanctionsAPendingLeaveAndTheEmployeeIsMailed()
        {
            Apply("1", "1", "-06-08", "-06-09", "2");
            Assert.Equal("E1", (string)site.PostArray("HODLeaveApproval_GetLeaveHOD", new { empid = "3" }).Single()["Empcode"]);
            Apply("2", "2", "-06-10", "-06-10", "1", "E2");
            // User 2 is not the HOD, so the call is refused.
            Assert.Equal("Try again Later !!!", site.Post("HODApproveRejectLeave", new { LeaveEntryId = "1", empid = "1", Command = "Sanction", UserId = "2" }));
            // Entry 2 belongs to employee 2 while empid 1 is posted, so this call is refused too.
            Assert.Equal("Try again Later !!!", site.Post("HODApproveRejectLeave", new { LeaveEntryId = "2", empid = "1", Command = "Sanction", UserId = "3" }));
            Assert.Equal(new[] { "P", "P" }, site.Sql("SELECT [Status] FROM LeaveEntry").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            // Removing employee 2's entry leaves employee 1's as the only leave the HOD can act
            // on.
            site.Sql("DELETE FROM LeaveEntry WHERE LeaveEntryId = 2");
            Assert.Equal("Leave Application Approved ", Hod("Sanction"));
            // Sanction level RA2 marks the HOD stage; SanctionBy holds user 3.
            Assert.Equal(new object[] { "S", "RA2", 3 }, site.Sql("SELECT [Status], SanctionLevel, SanctionBy FROM LeaveEntry").Rows[0].ItemArray);
            Assert.Equal("", site.Post("HODLeaveApproval_GetLeaveHOD", new { empid = "3" }));
            Assert.Equal("asha@example.com", site.Mails().Single().To);
            Assert.Equal(0, site.OpenTemplates());
            // Once sanctioned, the entry is no longer pending, and a repeated sanction says so.
            Assert.Equal("Leave Application is not pending", Hod("Sanction"));
            site.Sql("UPDATE LeaveFlow SET Forward = 0, Sanction = 0 WHERE LeaveFlowDesc = 'HOD'");
            Assert.Equal("Please Check the LeaveFlow Settings for Location of Employee E1 ", Hod("Sanction"));
        }

        [Fact]
        public void TheHodForwardsToTheLocationAdminsWhereTheLeaveFlowSaysSo()
        {
            // The HOD stage is set to forward without sanctioning, so the leave stays pending and
            // goes on to the location admins.
            site.Sql("UPDATE LeaveFlow SET Forward = 1, Sanction = 0 WHERE LeaveFlowDesc = 'HOD'");
            Apply("1", "1", "-06-08", "-06-09", "2");
            Assert.Equal("Leave Application Approved ", Hod("Sanction"));
            // The status stays P while the HOD flag is set.
            Assert.Equal(new object[] { "P", true }, site.Sql("SELECT [Status], HOD FROM LeaveEntry").Rows[0].ItemArray);
            Mail mail = site.Mails().Single();
            Assert.Equal("meera@example.com", mail.To);
            Assert.Contains("LFMVRHA.aspx?u=E5&l=1>", mail.Text);
            Assert.Equal(0, site.OpenTemplates());
        }

        [Fact]
        public void TheHodRejectsOnlyWithAReason()
        {
            Apply("1", "1", "-06-08", "-06-09", "2");
            Assert.Equal("Please Enter Reason for Rejection", Hod("Reject"));
            // With a reason, the rejection sets RejHOD and the reason, and mails the employee.
            Assert.Equal("Leave Application Rejected", Hod("Reject", "Audit week"));
            Assert.Equal(new object[] { "R", true, "Audit week" }, site.Sql("SELECT [Status], RejHOD, RejHODReason FROM LeaveEntry").Rows[0].ItemArray);
            Assert.Contains("is Rejected.", site.Mails().Single().Text);
            Assert.Equal(0, site.OpenTemplates());
        }

        [Fact]
        public void TheConsolidatedViewListsTheLeavesOfTheEmployeesUnderTheHodOrRecommender()
        {
            Apply("1", "1", "-06-08", "-06-09", "2");
            Apply("2", "2", "-03-01", "-03-01", "1", "E2");
            Apply("2", "2", "-07-01", "-07-01", "1", "E2");
            // The April FromDate leaves out E2's March leave and keeps E1's CL and E2's July LWP.
            JArray view = site.PostArray("GetEmpUnderHOD_Recommend_ConsolidatedLeaveView", new { empid = "3", FromDate = y + "-04-01" });
            Assert.Equal(new[] { "E1:CL", "E2:LWP" }, view.Select(r => r["EmpCode"] + ":" + r["LeaveCode"]));
            Assert.Single(site.PostArray("GetEmpUnderHOD_Recommend_ConsolidatedLeaveView", new { empid = "2", FromDate = y + "-01-01" }));
            // Nobody reports to employee 1, so the answer is the marker string.
            Assert.Equal("NoLeaveEntries", site.Post("GetEmpUnderHOD_Recommend_ConsolidatedLeaveView", new { empid = "1", FromDate = y + "-01-01" }));
        }

        [Fact]
        public void RegularizationOffersTheShiftsAndRecordsAPendingRequest()
        {
            // GEN is at location 1 and NGT at location 23. Admin user 4 covers both, while user 1
            // has no admin locations and gets an empty string.
            site.Sql("INSERT INTO Shift (ShiftCode, LocId, InTime, OutTime) VALUES ('GEN', 1, '09:00', '18:00'), ('NGT', 23, '22:00', '06:00')");
            Assert.Equal(new[] { "GEN", "NGT" }, site.GetArray("GetMasterDataRegularize/4").Select(s => (string)s["ShiftCode"]));
            Assert.Equal("", site.Get("GetMasterDataRegularize/1"));
            // Saves a pending regularization with the chosen operation, times and shift, as the
            // row read below shows.
            Assert.Equal("True-Regularization Request Saved", site.Post("Reg_IUManualSanctionEntry", new { empid = "1", sFromDate = y + "-03-02",
                sTodate = y + "-03-02", sOperation = "Both", sReason = "Forgot card", sInTime = "09:00", sOutTime = "18:00", iShiftId = "1", UserId = "1" }));
            Assert.Equal(new object[] { 1, new System.DateTime(Site.Year, 3, 2), "Both", "09:00", "18:00", 1, "P" },
                site.Sql("SELECT EmpId, FromDate, Operation, InTime, OutTime, ShiftId, [Status] FROM ManualSanctionEntry").Rows[0].ItemArray);
        }
    }
}
