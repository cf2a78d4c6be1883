/*
 * Calls BALWeb's public methods inside a page request through site.Page and site.PageResult, then
 * checks what comes back: Excel workbooks read with EPPlus, a sign-out redirect, database results
 * and rendered HTML returned as JSON, and mails read through site.Mails(). Report calls take a
 * JArray of rows from Rows(), the period as strings and sometimes as DateTime values, a title, two
 * grouping names, and parallel arrays of field names and column headers. Workbook() and Cells()
 * turn a response into one sheet and that sheet's non-empty texts, so a test can check either
 * exact addresses or order and membership.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;

namespace SmartMIS.Tests
{
    // BALWeb's public calls from a page (tests/Pages/BalWeb.aspx), inside a request, as the SmartMIS pages make them.
    [Collection("site")]
    public class BalWebTests
    {
        readonly Site site;

        public BalWebTests(Site site)
        {
            this.site = site;
            // As in AccountTests, xUnit makes an instance per test, so Fresh runs before each one.
            site.Fresh();
        }

        // A report's rows as a page has them: every column that one of the reports reads.
        static JArray Rows()
        {
            var rows = new JArray();
            // Each inner array is id, code, name and department. The id fills Deptcode, Empid,
            // SrNo and ROWID, so the two rows fall in different departments but share location,
            // company and every other value.
            foreach (var e in new[] { new[] { "1", "E1", "Asha", "Sales" }, new[] { "2", "E2", "Ravi", "Stores" } })
                rows.Add(new JObject
                {
                    ["Location"] = "Mumbai", ["Company"] = "Acme", ["Loccode"] = "1", ["Deptcode"] = e[0], ["Department"] = e[3], ["Section"] = "Floor",
                    ["Empid"] = e[0], ["EmpCode"] = e[1], ["EmpName"] = e[2], ["SrNo"] = e[0], ["ShiftCode"] = "GEN", ["Status"] = "P", ["PRESENT"] = "1",
                    ["ROWID"] = e[0], ["Date"] = "01-Dec-2026", ["MonthDate"] = "01-Dec-2026", ["WorkHrs"] = "08:30", ["CoreHrs"] = "07:30",
                    ["InoutHrs"] = "09:00", ["PL"] = "1", ["CL"] = "2", ["SL"] = "0", ["AA"] = "1", ["BB"] = "0", ["CC"] = "0", ["GG"] = "0", ["RR"] = "0",
                    ["Total"] = "1", ["1"] = "P", ["16"] = "A", ["SanctionedName"] = "CL", ["CNT_LATE"] = "2", ["HRS_LATE"] = "1.5", ["FromDate"] = "01-Dec-2026",
                    ["ToDate"] = "02-Dec-2026", ["Opening_PL"] = "10", ["Opening_CL"] = "7", ["Opening_SL"] = "5", ["Closing_PL"] = "9", ["Closing_CL"] = "5",
                    ["Closing_SL"] = "5"
                });
            return rows;
        }

        /// <summary>
        /// These are the four fields most reports are given, passed both as the field list and as
        /// the headers.
        /// </summary>
        static readonly string[] Columns = { "SrNo", "EmpCode", "EmpName", "Status" };

        static ExcelWorksheet Workbook(HttpResponseMessage response)
        {
            // The body's text is the failure message, so if the call answered an error page
            // instead of a workbook, that page shows in the test output.
            Assert.True(response.Content.Headers.ContentType.MediaType == "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                response.Content.ReadAsStringAsync().Result);
            // The whole body is loaded into an in-memory EPPlus package, and only the sheet at
            // index 1 is returned for the assertions.
            return new ExcelPackage(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)).Workbook.Worksheets[1];
        }

        static string[] Cells(ExcelWorksheet sheet)
        {
            // The used range is enumerated cell by cell and blank texts are dropped, so the array
            // lists headings and values in order without their addresses. A sheet with no cells
            // has a null Dimension, and this line then throws.
            return sheet.Cells[sheet.Dimension.Address].Select(c => c.Text).Where(t => t != "").ToArray();
        }

        [Fact]
        public void TheGroupedReportsAreWorkbooksOfEachLocationCompanyAndGroup()
        {
            // The arguments are rows, from, to, title, group name, order name, a flag, fields and
            // headers. With Department as the group name, the group headings below read the
            // Department values.
            object[] args = { Rows(), "01-Dec-2026", "31-Dec-2026", "Attendance", "Department", "Employee", true, Columns, new[] { "Sr.No", "Code", "Name", "Status" } };
            ExcelWorksheet sheet = Workbook(site.Page("ExportXLReport", args));
            Assert.Equal("Attendance", sheet.Name);
            Assert.Equal("Report : Attendance Report From : 01-Dec-2026 : To : 31-Dec-2026", sheet.Cells["A1"].Text);
            string[] cells = Cells(sheet);
            // After the first two texts come the location, company and first department headings,
            // in that order.
            Assert.Equal(new[] { "Location : Mumbai", "Company : Acme", "Department : Sales" }, cells.Skip(2).Take(3));
            Assert.Contains("Department : Stores", cells);
            Assert.Contains("Asha", cells);
            // The record count covers both departments, so it reads 2.
            Assert.Contains("Total Records : 2", cells);
            JArray two = Rows();
            two[1]["Location"] = "Pune";
            args[0] = two;
            // Moving the second row to another location starts a new block whose location, company
            // and department headings come in the same order.
            Assert.Equal(new[] { "Location : Pune", "Company : Acme", "Department : Stores" }, Cells(Workbook(site.Page("ExportXLReport", args))).SkipWhile(c => c != "Location : Pune").Take(3));
            // Summary rows carry numeric counts keyed by location, company, group and order name
            // instead of per-employee rows.
            var counts = new JArray(new JObject { ["Location"] = "Mumbai", ["Company"] = "Acme", ["GroupName"] = "Sales", ["OrderName"] = "GEN", ["Present"] = 20.0,
                ["Absent"] = 1.0, ["WO"] = 4.0, ["HL"] = 1.0, ["Leave"] = 2.0, ["OT"] = 0.0, ["OTStrength"] = 0.0 });
            string[] header = { "Sr.No", "Shift", "Present", "Absent", "WO", "HL", "Leave", "OT", "OT Strength", "Total" };
            // An empty to-date makes the title read "as of" the from-date only.
            ExcelWorksheet summary = Workbook(site.Page("ExportXLSMRYReport", new object[] { counts, "01-Dec-2026", "", "Summary", "Department", "Shift", true, header, header }));
            Assert.Equal("Report : Summary Report as of 01-Dec-2026", summary.Cells["A1"].Text);
            Assert.Equal("Department : Sales", summary.Cells["A6"].Text);
            // Row 6 holds the group heading and row 8 the first data row: serial, shift, then the
            // counts as whole numbers, with the Total of 23 computed by the report.
            Assert.Equal(new[] { "1", "GEN", "20", "1", "4", "1", "2", "0", "0", "23" }, Enumerable.Range(1, 10).Select(c => summary.Cells[8, c].Text));
        }

        [Fact]
        public void TheMonthlyAndYearlyReportsAreWorkbooksTitledByTheirPeriod()
        {
            DateTime from = new DateTime(2026, 12, 1), to = new DateTime(2026, 12, 2);
            string[] daily = { "EmpCode", "EmpName", "Date", "WorkHrs", "CoreHrs", "InoutHrs" }, leave = { "EmpCode", "EmpName", "MonthDate", "Opening_PL",
                "Opening_CL", "Opening_SL", "PL", "CL", "SL", "Closing_PL", "Closing_CL", "Closing_SL" };
            JArray two = Rows();
            two[1]["Location"] = "Pune";
            var deployed = new JArray(new JObject { ["Location"] = "Mumbai", ["department"] = "Sales", ["srno"] = "1", ["section"] = "Floor", ["AA"] = "3", ["Total"] = "3" });
            // Each tuple holds the method, the title expected in A1, and the arguments. The
            // overloads differ: the core-hours and leave-summary reports also take the period as
            // DateTime values, the late and daily deployed reports take no trailing number, and
            // the monthly deployment rows use their own lower-case column names.
            var reports = new[]
            {
                Tuple.Create("ExportMonthlyXLReport", "Monthly Muster Report  : 01-Dec-2026 : To : 31-Dec-2026", new object[] { two, "01-Dec-2026", "31-Dec-2026", "Muster", "Employee", "Employee", Columns, Columns, 3 }),
                Tuple.Create("ExportYearlyXLReport", "Yearly Muster Report from : 01-Dec-2026 : To : 31-Dec-2026", new object[] { two, "01-Dec-2026", "31-Dec-2026", "Muster", "Employee", "Employee", Columns, Columns, 3 }),
                Tuple.Create("ExportMonthlyPunchReport", "Monthly Punch Report from : 01-Dec-2026 : To : 31-Dec-2026", new object[] { two, "01-Dec-2026", "31-Dec-2026", "Punch", "Employee", "Employee", new[] { "EmpCode", "EmpName", "1", "16" }, new[] { "Sr", "Code", "Name", "1", "16" }, 1 }),
                Tuple.Create("ExportMonthlyLeaveInfoReport", "Monthly Leave Report from : 01-Dec-2026 : To : 31-Dec-2026", new object[] { two, "01-Dec-2026", "31-Dec-2026", "Leave", "Employee", "Employee", new[] { "SrNo", "EmpCode", "EmpName", "SanctionedName" }, Columns, 1 }),
                Tuple.Create("ExportYearly_OT_LATE_EARLY_XLReport", "Yearly Late Report from : 01-Dec-2026 : To : 31-Dec-2026", new object[] { two, "01-Dec-2026", "31-Dec-2026", "Late", "Employee", "Employee", new[] { "SrNo", "EmpCode", "EmpName", "CNT_LATE", "HRS_LATE", "TOTCNT", "TOTHRS" }, Columns }),
                Tuple.Create("ExportMonthlyCoreHRSXLReport", "Monthly CoreHours Report from : 01-Dec-2026 : To : 02-Dec-2026", new object[] { Rows(), "01-Dec-2026", "02-Dec-2026", from, to, "CoreHours", "Employee", "Employee", daily, daily, 1 }),
                Tuple.Create("ExportYearlyLeaveSummaryXLReport", "Yearly LeaveSummary Report from : 01-Dec-2026 : To : 02-Dec-2026", new object[] { Rows(), "01-Dec-2026", "02-Dec-2026", from, to, "LeaveSummary", "Employee", "Employee", leave, leave, 1 }),
                Tuple.Create("ExportDailyDeployedXLReport", "Daily Deployed Report from : 01-Dec-2026", new object[] { Rows(), "01-Dec-2026", "01-Dec-2026", "Deployed", "Employee", "Employee", Columns, Columns }),
                Tuple.Create("ExportMonthlyDeployedXLReport", "Monthly Deployment Report from : 01-Dec-2026 : To : 31-Dec-2026", new object[] { deployed, "01-Dec-2026", "31-Dec-2026", "Deployment", "Employee", "Employee", new[] { "department", "srno", "section", "AA", "Total" }, new[] { "Department", "Sr", "Section", "AA", "Total" }, 1 }),
            };
            foreach (var report in reports)
            {
                ExcelWorksheet sheet = Workbook(site.Page(report.Item1, report.Item3));
                // Titles differ by report: most end with the to-date string, the daily deployed
                // one shows only the from-date, and the monthly muster title has two spaces before
                // its colon.
                Assert.Equal(report.Item2, sheet.Cells["A1"].Text);
                // More than four texts means data was written beyond the title and headings.
                Assert.True(Cells(sheet).Length > 4, report.Item1 + " wrote no rows");
                // Only the rows split over two locations are checked here. Each location block
                // repeats its company heading, so that heading appears twice.
                if (report.Item3[0] == two) Assert.Equal(2, Cells(sheet).Count(c => c == "Company : Acme"));
            }
            JArray days = Rows();
            // Both rows become the same employee on consecutive days. The dates are ISO strings
            // carrying a time and WorkHrs are numbers, 8.25 and 16.5, to check how the reports
            // format them.
            for (int i = 0; i < 2; i++)
            {
                days[i]["EmpCode"] = "E1";
                days[i]["Date"] = "2026-12-0" + (i + 1) + "T00:00:00";
                days[i]["WorkHrs"] = 8.25 * (i + 1);
            }
            string[] dated = { "SrNo", "EmpCode", "EmpName", "Date", "PRESENT" }, hours = { "SrNo", "EmpCode", "EmpName", "WorkHrs" };
            HttpResponseMessage monthly = site.Page("ExportMonthlyXLReport", new object[] { days, "01-Dec-2026", "31-Dec-2026", "Muster Dates", "Employee", "Employee", dated, dated, 1 });
            // The download is named after the title argument with .xlsx added.
            Assert.Contains("filename=\"Muster Dates.xlsx\"", monthly.Content.Headers.GetValues("content-disposition").Single());
            ExcelWorksheet muster = Workbook(monthly);
            // ISO date strings are rewritten as day/month-name/year in column D, where rows 7 and
            // 8 hold the two data rows.
            Assert.Equal(new[] { "01/Dec/2026", "02/Dec/2026" }, new[] { "D7", "D8" }.Select(c => muster.Cells[c].Text));
            ExcelWorksheet yearly = Workbook(site.Page("ExportYearlyXLReport", new object[] { days, "01-Jan-2026", "31-Dec-2026", "Hours", "Employee", "Employee", hours, hours, 1 }));
            // Numeric hours are written with two decimals: the second row's 16.5 reads 16.50 in
            // D8.
            Assert.Equal("16.50", yearly.Cells["D8"].Text);
            JArray quarter = Rows();
            quarter[0]["MonthDate"] = "01-Feb-2026";
            // The second row is replaced by a copy of the first, so both rows are the same
            // employee, in February and March, with opening PL of 10 and 8.
            quarter[1].Replace(((JObject)quarter[0]).DeepClone());
            quarter[1]["MonthDate"] = "01-Mar-2026";
            quarter[1]["Opening_PL"] = "8";
            ExcelWorksheet summary = Workbook(site.Page("ExportYearlyLeaveSummaryXLReport", new object[] { quarter, "01-Jan-2026", "31-Mar-2026",
                new DateTime(2026, 1, 1), new DateTime(2026, 3, 31), "LeaveSummary", "Employee", "Employee", leave, leave, 1 }));
            // On row 5 the months sit ten columns apart from column 5. January has no row and
            // stays blank, February at column 15 reads 10, and March at column 25 reads 8.
            Assert.Equal(new[] { "", "10", "8" }, new[] { 5, 15, 25 }.Select(c => summary.Cells[5, c].Text));
        }

        [Fact]
        public void TheTimeCardAndTabularExportsWriteTheRowsUnderTheirTitles()
        {
            ExcelWorksheet card = Workbook(site.Page("ExportTimeCardReport", new object[] { Rows(), "Time Card of E1", Columns, new[] { "Code", "Name", "Status" } }));
            Assert.Equal("TimeCard", card.Name);
            // The sheet opens with the title and a printed-on line holding today's date in
            // dd-MMM-yyyy, then the headers and the first row's values.
            Assert.Equal(new[] { "Time Card of E1", "Printed on : " + DateTime.Now.ToString("dd-MMM-yyyy"), "Code", "Name", "Status", "E1", "Asha", "P" },
                Cells(card).Take(8));
            ExcelWorksheet table = Workbook(site.Page("ExportXLTablularReport", new object[] { Rows(), "Employees", Columns, Columns }));
            Assert.Equal("Employees", table.Name);
            // Tabular data starts at row 5, with the fields in the order given.
            Assert.Equal(new[] { "1", "E1", "Asha", "P" }, Enumerable.Range(1, 4).Select(c => table.Cells[5, c].Text));
            // With the extra string argument, Staff names both the sheet and the downloaded file.
            HttpResponseMessage named = site.Page("ExportXLTablularReport", new object[] { Rows(), "Employees of Mumbai", "Staff", Columns, Columns });
            Assert.Equal("Staff", Workbook(named).Name);
            Assert.Contains("filename=\"Staff.xlsx\"", named.Content.Headers.GetValues("content-disposition").Single());
        }

        [Fact]
        public void TheCoreHoursReportForMailingIsSavedUnderMailReports()
        {
            string[] columns = { "EmpCode", "EmpName", "Date", "WorkHrs", "CoreHrs", "InoutHrs" };
            // No period is passed, yet the title below carries the rows' FromDate and ToDate. The
            // workbook is written to a file named after the first argument rather than returned,
            // and site.MailReport gives that file's path.
            site.PageResult("ExportDBMailMonthlyCoreHRSXLReport", new object[] { "E2", Rows(), "CoreHours", "Employee", "Employee", columns, columns });
            using (var package = new ExcelPackage(new FileInfo(site.MailReport("E2.xlsx"))))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                Assert.Equal("Monthly CoreHours Report from : 01-Dec-2026 : To : 02-Dec-2026", sheet.Cells["A1"].Text);
                // Row 6, columns 3 to 8, holds the first row: its code, then its department (which
                // is not in the field list), then the name and the three hour values.
                Assert.Equal(new[] { "E1", "Sales", "Asha", "08:30", "07:30", "09:00" }, Enumerable.Range(3, 6).Select(c => sheet.Cells[6, c].Text));
            }
        }

        [Fact]
        public void SigningOutEndsTheSessionAndSendsToTheLogInPage()
        {
            // LoginSignout takes no arguments and answers a redirect, not a page.
            HttpResponseMessage response = site.Page("LoginSignout", new object[0]);
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.EndsWith("login.aspx", response.Headers.Location.ToString());
            // The session cookie is sent again empty with an expiry, which makes the browser drop
            // it.
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("ASP.NET_SessionId=;") && c.Contains("expires="));
        }

        [Fact]
        public void TheDataAccessCallsReadAndWriteTheDatabase()
        {
            // The third argument, when not null, is a comma list of parameter type names that
            // picks one among same-named methods. The "result" field holds the method's return
            // value as JSON.
            Func<string, object[], string, JToken> call = (name, args, sig) => site.PageResult(name, args, sig)["result"];
            // The seed holds five employees.
            Assert.Equal(5, (int)call("fnGetIntScalar", new object[] { "SELECT COUNT(*) FROM Employee" }, null));
            Assert.Equal("Asha", (string)call("fnGetStringScalar", new object[] { "SELECT [Name] FROM Employee WHERE EmpCode = 'E1'" }, null));
            // A query that finds no row answers null, not an empty string.
            Assert.Null((string)call("fnGetStringScalar", new object[] { "SELECT [Name] FROM Employee WHERE EmpCode = 'E9'" }, null));
            // Queries on Muster, and a WOHL_Count call with only one value, fail the whole request
            // instead of answering a value.
            Assert.False(site.Page("fnGetIntScalar", new object[] { "SELECT COUNT(*) FROM Muster" }).IsSuccessStatusCode);
            Assert.False(site.Page("fnGetStringScalar", new object[] { "SELECT [Name] FROM Muster" }).IsSuccessStatusCode);
            Assert.False(site.Page("fnReturnScalar", new object[] { "WOHL_Count", new object[] { 1 }, "@TotalWOHL" }).IsSuccessStatusCode);
            // A procedure name with its values runs the stored procedure, and the table comes back
            // as a JSON array of rows.
            Assert.Equal("E1", (string)call("fnGetDataTable", new object[] { "GetEmployee", new object[] { 4 } }, null)[0]["EmpCode"]);
            // The String signature runs the text as plain SQL, while the Object one passes a
            // procedure name with no values.
            Assert.Equal("Pune", (string)call("fnGetDataTable", new object[] { "SELECT Location FROM Location WHERE LocId = 23" }, "String")[0]["Location"]);
            site.Sql("INSERT INTO LeaveReason (Reason) VALUES ('Personal')");
            Assert.Equal("Personal", (string)call("fnGetDataTable", new object[] { "GetLeaveReason" }, "Object")[0]["Reason"]);
            // Each result set of a batch becomes its own table, named Table, Table1 and so on.
            JToken set = call("fnGetDataset", new object[] { "SELECT EmpCode FROM Employee WHERE Empid = 1; SELECT LeaveCode FROM Leave WHERE Leaveid = 2" }, "String");
            Assert.Equal(new[] { "E1", "LWP" }, new[] { (string)set["Table"][0]["EmpCode"], (string)set["Table1"][0]["LeaveCode"] });
            Assert.Equal("E5", (string)call("fnGetDataset", new object[] { "GetEmployee", new object[] { 5 } }, null)["Table"].Last["EmpCode"]);
            // WOHL_Count given all five values answers its @TotalWOHL output.
            Assert.Equal("3", (string)call("fnReturnScalar", new object[] { "WOHL_Count", new object[] { 1, "2026-06-07", "2026-06-21", "CL", null }, "@TotalWOHL" }, null));
            // The answer is the count of rows changed. AND binds tighter than OR in this WHERE
            // clause.
            Assert.Equal(2, (int)call("IUDQueryData", new object[] { "UPDATE Employee SET Prefix = 'Dr.' WHERE LocId = 1 AND ReptTo IS NOT NULL OR HODId = 3" }, null));
            site.Sql("INSERT INTO LeaveEntry (EmpId, LeaveId, AppDate, FromDate, ToDate, [Days]) VALUES (1, 1, '2026-01-01', '2026-06-01', '2026-06-01', 1), (1, 1, '2026-01-01', '2026-06-02', '2026-06-02', 1)");
            // IUProcData answers the two named outputs joined by a hyphen, flag first. Running the
            // same sanction again through IUProcData1 finds it no longer pending.
            Assert.Equal("True-Leave Application Sanctioned", (string)call("IUProcData", new object[] { "LeaveSanction", new object[] { 1, 2, "RA1", null, null }, "@ProceedFlag", "@Message" }, null));
            Assert.Equal("False-Leave Application is not pending", (string)call("IUProcData1", new object[] { "LeaveSanction", new object[] { 1, 2, "RA1", null, null }, "@ProceedFlag", "@Message" }, null));
            // These are the same four values that InsertErrorLog takes after its code and message.
            object[] log = { "E1", "Leave", "LeaveApplication.aspx", "Save" };
            Assert.Equal("Comp-off Released", (string)call("IUDProcData", new object[] { "Delete_CoAvailEntry", new object[] { 2, null, null }, log }, null));
            // The five-argument form leads with two nulls before the procedure name and answers
            // the procedure's message.
            Assert.Equal("Leave Application Sanctioned", (string)call("IUDProcData", new object[] { null, null, "LeaveSanction", new object[] { 2, 3, "RA2", null, null }, log }, null));
            call("IUDProcData1", new object[] { "CancelLeaveRequest", new object[] { 1, 1, null }, log }, null);
            // Both forms of IUDProcData1 cancel their entry, which the CancelRequest check below
            // confirms.
            call("IUDProcData1", new object[] { null, null, "CancelLeaveRequest", new object[] { 2, 1, null }, log }, null);
            call("IUDExecProcQuery", new object[] { "InsertErrorLog", new object[] { "7", "Disk full", "E1", "Leave", "LeaveApplication.aspx", "Save" }, log }, null);
            // Here a single value is passed where the procedure expects more. The mismatch is
            // written to ErrorLog, once here and once more for IUProcData below, which answers an
            // empty string.
            call("IUDProcData", new object[] { "LeaveSanction", new object[] { 1 }, log }, null);
            Assert.Equal("", (string)call("IUProcData", new object[] { "LeaveSanction", new object[] { 1 }, "@ProceedFlag", "@Message" }, null));
            call("InsertErrorLog", new object[] { "9", "Timeout", "E2", "Muster", "Muster.aspx", "Load" }, null);
            Assert.Equal(new object[] { true, true }, site.Sql("SELECT CancelRequest FROM LeaveEntry ORDER BY LeaveEntryId").Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            string mismatch = "The number of parameters does not match number of values for stored procedure.";
            // The log order traces the calls: Disk full, then the mismatches from the two short
            // calls, then Timeout.
            Assert.Equal(new[] { "Disk full", mismatch, mismatch, "Timeout" },
                site.Sql("SELECT ErrorMessage FROM ErrorLog ORDER BY ErrorLogId").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            // A call that fails after the procedure ran (IULeaveEntry answers no @Message) leaves none of its work.
            object[] entry = { 1, "2026", 1, "2026-07-01", "2026-07-01", 1, 0, 0, "2026-06-01", "E1", "Trip", "", "", false, null, null };
            Assert.Equal("", (string)call("IUDProcData", new object[] { "IULeaveEntry", entry, log }, null));
            Assert.Equal("", (string)call("IUProcData", new object[] { "IULeaveEntry", entry, "@ProceedFlag", "@Message" }, null));
            Assert.Equal("", (string)call("IUProcData1", new object[] { "IULeaveEntry", entry, "@ProceedFlag", "@Message" }, null));
            // Only the two entries inserted earlier remain.
            Assert.Equal(2, (int)site.Scalar("SELECT COUNT(*) FROM LeaveEntry"));
            // GetUserAccess answers three rights joined by hyphens. For a page with no rights they
            // come back as lower-case false.
            Assert.Equal("True-False-False", (string)call("GetUserAccess", new object[] { "LeaveApplication.aspx", 1 }, null));
            Assert.Equal("false-false-false", (string)call("GetUserAccess", new object[] { "Muster.aspx", 1 }, null));
        }
    
        [Fact]
        public void MailGoesOutThroughTheSmtpSettingsOrTheSessionsServer()
        {
            // AutoEMail sends through the server in SMTPSettings. AutoEMailWithAttach adds a copy
            // recipient and a file attachment.
            site.PageResult("AutoEMail", new object[] { "asha@example.com", "Muster", "<p>Muster is ready</p>" });
            string attachment = Path.Combine(site.Root, "Masters", "MobileAppOTP.html");
            site.PageResult("AutoEMailWithAttach", new object[] { "ravi@example.com", "kiran@example.com", "Report", "<p>Attached</p>", attachment });
            // With no mail server in the session, AutoEMail1 sends nothing, yet the request still
            // succeeds. Given a session object, it sends through that server with the session's
            // sender.
            Assert.True(site.Page("AutoEMail1", new object[] { "gopal@example.com", "Notice", "<p>No server</p>" }).IsSuccessStatusCode);
            var session = new { smtpserver = Site.MailHost, fromemail = "hr@example.com", username = "hr", pwd = "" };
            Assert.True(site.Page("AutoEMail1", new object[] { "meera@example.com", "Notice", "<p>Holiday tomorrow</p>" }, null, session).IsSuccessStatusCode);
            var mails = site.Mails();
            // Exactly these three mails went out, in this order.
            Assert.Equal(new[] { "asha@example.com:Muster", "ravi@example.com:Report", "meera@example.com:Notice" }, mails.Select(m => m.To + ":" + m.Subject));
            Assert.Contains("<p>Muster is ready</p>", mails[0].Text);
            Assert.Contains("Cc: <kiran@example.com>", mails[1].Text);
            Assert.Contains("MobileAppOTP.html", mails[1].Text);
            Assert.Contains("From: hr@example.com", mails[2].Text);
            // With SMTPSettings emptied, or holding a blank server, the calls send nothing and the
            // mail count stays at three.
            site.Sql("DELETE FROM SMTPSettings");
            site.PageResult("AutoEMail", new object[] { "asha@example.com", "Muster", "again" });
            site.Sql("INSERT INTO SMTPSettings VALUES ('', 'smartmis@example.com', 'smartmis', '')");
            site.PageResult("AutoEMail", new object[] { "asha@example.com", "Muster", "no server" });
            site.PageResult("AutoEMailWithAttach", new object[] { "ravi@example.com", "", "Report", "no server", attachment });
            Assert.Equal(3, site.Mails().Count);
        }

        [Fact]
        public void TheWebFormsHelpersFillAndReadTheControls()
        {
            var people = new JArray(new JObject { ["EmpCode"] = "E1", ["Name"] = "Asha", ["LocId"] = 1 }, new JObject { ["EmpCode"] = "E4", ["Name"] = "Gopal", ["LocId"] = 23 });
            // Two column names yield an empty-row cell spanning four columns, with the no-data
            // text.
            string empty = (string)site.PageResult("SetGridViewEmptyTemplate", new object[] { new { columns = new[] { "EmpCode", "Name" } }, null })["html"];
            Assert.Contains("colspan=\"4\"", empty);
            Assert.Contains("No Data Founds", empty);
            string table = (string)site.PageResult("SetGridViewHeaderRowFooterRow", new object[] { people })["html"];
            Assert.Contains("<thead>", table);
            Assert.Contains("<tfoot>", table);
            // The filter expression selects rows from the table before they are bound to the grid.
            string filtered = (string)site.PageResult("fnGetFilterData", new object[] { null, people, "LocId = 23" }, "GridView,DataTable,String")["html"];
            Assert.Contains("Gopal", filtered);
            Assert.DoesNotContain("Asha", filtered);
            // The list form binds Name as the text and EmpCode as the value. The true flag adds a
            // leading Select entry valued NA.
            string list = (string)site.PageResult("fnGetFilterData", new object[] { new object[0], people, "LocId = 1", "Name", "EmpCode", true })["html"];
            Assert.Contains("<option value=\"NA\">Select</option>", list);
            Assert.Contains("<option value=\"E1\">Asha</option>", list);
            Assert.DoesNotContain("Gopal", list);
            // The two-argument form answers the filtered rows themselves.
            Assert.Equal("Gopal", (string)site.PageResult("fnGetFilterData", new object[] { people, "EmpCode = 'E4'" })["result"].Single()["Name"]);
            // Each item is its text, its value, and whether it is selected.
            var items = new[] { new object[] { "Casual", "1", true }, new object[] { "Sick", "2", false }, new object[] { "Paid", "3", true } };
            Assert.True((bool)site.PageResult("IsSelected", new object[] { items })["result"]);
            Assert.False((bool)site.PageResult("IsSelected", new object[] { new[] { new object[] { "Casual", "1", false } } })["result"]);
            Assert.Equal(2, (int)site.PageResult("CheckedCount", new object[] { items })["result"]);
            // The values of the selected items are joined by commas, so items 1 and 3 give "1,3".
            Assert.Equal("1,3", (string)site.PageResult("GetSelectedItems", new object[] { items })["result"]);
            // With true, the script text is put into the page. With false, the given script
            // element is written as is, on its own lines.
            string page = site.Page("ClientFuncCallBack", new object[] { null, null, "saved", "alert('Leave saved');", true }).Content.ReadAsStringAsync().Result;
            Assert.Contains("alert('Leave saved');", page);
            page = site.Page("ClientFuncCallBack", new object[] { null, null, "saved", "<script>alert('Leave saved');</script>", false }).Content.ReadAsStringAsync().Result;
            Assert.Contains("\n<script>alert('Leave saved');</script>\n", page);
            Assert.Equal("", (string)site.PageResult("ValidateEmail", new object[] { "asha.k@example.co.in" })["result"]);
            // A domain without a dot is rejected, while a valid address answers an empty string.
            Assert.Equal("Invalid Email-ID", (string)site.PageResult("ValidateEmail", new object[] { "asha@example" })["result"]);
        }

        [Fact]
        public void TheConversionsOfDatesTimesAndPasswords()
        {
            // The first element names the method, and the rest are its arguments.
            Func<object[], JToken> call = args => site.PageResult((string)args[0], args.Skip(1).ToArray())["result"];
            Assert.True((bool)call(new object[] { "fnIsDate", "22-Dec-2026" }));
            Assert.False((bool)call(new object[] { "fnIsDate", "31/31/2026" }));
            // EncryptPassword of "secret" gives Site.Secret, the same value AccountTests stores as
            // a PWord.
            Assert.Equal(Site.Secret, (string)call(new object[] { "EncryptPassword", "secret" }));
            // StringToTime reads minutes: 570 = 9×60 + 30 gives 09:30, and 1505 = 25×60 + 5 gives
            // 25:05, so hours do not wrap at 24.
            Assert.Equal("09:30", (string)call(new object[] { "StringToTime", "570" }));
            Assert.Equal("25:05", (string)call(new object[] { "StringToTime", "1505" }));
            // TimetoInt goes the other way: 18×60 + 5 = 1085.
            Assert.Equal(1085, (int)call(new object[] { "TimetoInt", "18:05" }));
            // The weekday of an ISO date-time is named in capitals.
            Assert.Equal("TUESDAY", (string)call(new object[] { "GetWeekDayName", "2026-12-22T15:00:00" }));
            // Only the part before the first separator is answered.
            Assert.Equal("E1", (string)call(new object[] { "ConvertStringToArray", "E1|Asha", "|" }));
            // The suffixes follow English ordinals, so 12 takes th and 22 takes nd. The answer
            // also carries the month and year, which are cut off here before comparing.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "12th", "22nd" },
                new[] { 1, 2, 3, 4, 12, 22 }.Select(d => ((string)call(new object[] { "DateOrdinal", "2026-12-" + d.ToString("00") })).Replace(" Dec 2026", "")));
        }
}
}
