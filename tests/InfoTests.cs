/*
 * Exercises the site's information endpoints against a freshly reset database: dashboard counts,
 * holiday years, lists and note, optional holidays, the monthly time card, employee lists, the top
 * month parameter and a time-to-minutes call. The constructor resets the shared Site fixture and
 * then seeds holidays for the current and previous year, so every test sees the employees from
 * Fresh plus these holidays. Each test posts through Site and compares JSON fields, with Values
 * pulling one column of an array as strings.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SmartMIS.Tests
{
    [Collection("site")]
    public class InfoTests
    {
        readonly Site site;
        /// <summary>
        /// Taken from Site.Year so that seeded dates and expected text follow the calendar year the
        /// run happens in.
        /// </summary>
        readonly int year = Site.Year;

        public InfoTests(Site site)
        {
            this.site = site;
            // Fresh must run before the inserts, since it copies the schema database back over the
            // file and would wipe rows inserted earlier.
            site.Fresh();
            // Three holidays fall in the current year: two at location 1, one of them optional,
            // and one at location 23. One more falls in the previous year. HolidayCategory puts
            // holidays 1, 2 and 4 in category 1, which the expectations below bear out, so the
            // location 23 holiday is outside employee E1's category.
            site.Sql("INSERT INTO Holiday (HDate, Holiday, Optional, LocId) VALUES ('" + year + "-01-26', 'Republic Day', 0, 1), ('" + year
                + "-11-08', 'Diwali', 1, 1), ('" + year + "-08-15', 'Independence Day', 0, 23), ('" + (year - 1) + "-12-25', 'Christmas', 0, 1)"
                + " INSERT INTO HolidayCategory VALUES (1, 1), (2, 1), (4, 1)");
        }

        /// <summary>
        /// Casts each row's column to string, so a row without that column gives a null entry
        /// rather than an exception.
        /// </summary>
        static string[] Values(JArray rows, string column) { return rows.Select(r => (string)r[column]).ToArray(); }

        [Fact]
        public void TheDashboardCountsHolidaysAbsencesPendingLeavesAndRegularizations()
        {
            // Two days back may fall in the previous month, which is why the time-card expectation
            // below branches on the month.
            DateTime absent = DateTime.Today.AddDays(-2);
            // The muster table is named by the year. The rest of the batch adds pending leaves for
            // employees 1 and 2, a sanctioned leave for employee 1, and one pending regularization
            // for employee 1.
            site.Sql("INSERT INTO [" + year + "] ([Date], EmpID, Locid, [Status]) VALUES ('" + absent.ToString("yyyy-MM-dd") + "', 1, 1, 'A'), ('"
                + DateTime.Today.ToString("yyyy-MM-dd") + "', 1, 1, 'A')"
                + " INSERT INTO LeaveEntry (EmpId, LeaveId, AppDate, FromDate, ToDate, [Days], [Status]) VALUES (1, 1, '" + year + "-01-02', '" + year
                + "-06-01', '" + year + "-06-01', 1, 'P'), (2, 1, '" + year + "-01-02', '" + year + "-06-02', '" + year + "-06-02', 1, 'P'), (1, 1, '"
                + year + "-01-02', '" + year + "-03-01', '" + year + "-03-01', 1, 'S')"
                + " INSERT INTO ManualSanctionEntry (EmpId, FromDate, ToDate, [Status]) VALUES (1, '" + year + "-06-01', '" + year + "-06-01', 'P')");
            JObject employee = site.PostObject("Dashboard_WidgetData", new { empid = "1", UserType = "EMPLOYEE" });
            // Only the two current-year holidays of E1's category count; last year's holiday and
            // the location 23 one do not.
            Assert.Equal("2", (string)employee["InfoHLCount"]);
            // The suffix is the next year modulo 100 printed as an int, so a year Y gives "Y-"
            // followed by the last two digits of Y+1.
            Assert.Equal("Holidays in FY " + year + "-" + (year + 1) % 100, (string)employee["InfoHLDescription"]);
            // The expectation counts only the absence two days back, and only when it is in this
            // month; today's absence never adds to the count.
            Assert.Equal(absent.Month == DateTime.Today.Month ? "1" : "No", (string)employee["InfoTCCount"]);
            // The sanctioned ('S') leave is left out, so only employee 1's pending leave counts.
            Assert.Equal("1", (string)employee["InfoPLCount"]);
            Assert.Equal("Pending Leaves", (string)employee["InfoPLDescription"]);
            Assert.Equal(new[] { "1", "Pending Regularization" }, new[] { "InfoRegCount", "InfoRegDescription" }.Select(c => (string)employee[c]));
            Assert.Null((string)employee["ReturnErrorReason"]);
            // Employees 1 and 2 both have HODId 3 in Fresh, so the HOD sees both pending leaves,
            // under a different description.
            JObject hod = site.PostObject("Dashboard_WidgetData", new { empid = "3", UserType = "HOD" });
            Assert.Equal("2", (string)hod["InfoPLCount"]);
            Assert.Equal("Leave Request", (string)hod["InfoPLDescription"]);
            Assert.Equal("1", (string)hod["InfoRegCount"]);
            // Only employee 1 has ReptTo 2, so the recommender sees one pending leave.
            Assert.Equal("1", (string)site.PostObject("Dashboard_WidgetData", new { empid = "2", UserType = "RECOMMEND" })["InfoPLCount"]);
        }

        [Fact]
        public void HolidaysAreListedByYearForTheEmployeesCategoryOrTheAdminsLocations()
        {
            // The years come back ascending, and the previous year appears because its holiday is
            // in E1's category.
            Assert.Equal(new[] { (year - 1).ToString(), year.ToString() }, site.PostArray("GetHolidayYears", new { empid = "1", usertype = "EMPLOYEE" }).Select(y => (string)y));
            JArray list = site.PostArray("GetHolidayList", new { empid = "1", usertype = "EMPLOYEE", year = year.ToString() });
            Assert.Equal(new[] { "Republic Day", "Diwali" }, Values(list, "Holiday"));
            Assert.Equal("26 Jan " + year, (string)list[0]["HolidayDate"]);
            Assert.Equal(new DateTime(year, 1, 26).DayOfWeek.ToString().ToUpper(), (string)list[0]["Day"]);
            Assert.Equal(new[] { "Fixed holiday", "Optional holiday" }, Values(list, "HolidayType"));
            // User 4 is tied to locations 1 and 23 by SubUserManagement in Fresh, so the admin
            // list spans both locations and names each one.
            JArray admin = site.PostArray("GetHolidayList", new { userid = "4", usertype = "ADMIN", year = year.ToString() });
            Assert.Equal(new[] { "Republic Day", "Diwali", "Independence Day" }, Values(admin, "Holiday"));
            Assert.Equal(new[] { "Mumbai", "Mumbai", "Pune" }, Values(admin, "Location"));
            // A year without holidays answers an empty string rather than an empty array, so Post
            // is used; JArray.Parse would fail on it.
            Assert.Equal("", site.Post("GetHolidayList", new { empid = "1", usertype = "EMPLOYEE", year = "1990" }));
        }

        [Fact]
        public void TheHolidayNoteAndTheOptionalHolidaysOfTheEmployeesLocation()
        {
            // The DEC parameter holds HTML and the note comes back with its tags stripped.
            // SubUserManagement (1, 1) gives user 1 location 1.
            site.Sql("INSERT INTO Param VALUES ('DEC', '<p>Holidays <b>as notified</b> by HR</p>') INSERT INTO SubUserManagement VALUES (1, 1)");
            Assert.Equal("Holidays as notified by HR", site.Post("GetHolidayNote", new { }));
            JArray optional = site.PostArray("GetOptionalHoliday", new { Userid = "1", Empid = "1", Loginid = "E1" });
            // The trailing space in Date and the double space before the colon in DateText are
            // exactly how the endpoint formats them.
            Assert.Equal("08 Nov " + year + " ", (string)optional.Single()["Date"]);
            Assert.Equal("08 Nov " + year + "  : Diwali", (string)optional.Single()["DateText"]);
            // A login with no match gives an empty string.
            Assert.Equal("", site.Post("GetOptionalHoliday", new { Userid = "1", Empid = "1", Loginid = "E9" }));
        }

        [Fact]
        public void TheTimeCardListsTheMonthsAttendanceFromTheMusterOfTheYear()
        {
            // Rows are inserted positionally into all the muster columns. The April row and
            // employee 2's row must both stay out of employee 1's March card.
            site.Sql("INSERT INTO [" + year + "] VALUES ('" + year + "-03-02', 1, 1, 'GEN', '09:10', '00:10', '18:00', '00:00', '08:50', '07:30', 'P', '', 'P'),"
                + " ('" + year + "-03-03', 1, 1, 'GEN', '', '', '', '', '', '', 'A', '', 'A'), ('" + year + "-04-01', 1, 1, 'GEN', '', '', '', '', '', '', 'P', '', 'P'),"
                + " ('" + year + "-03-02', 2, 1, 'GEN', '', '', '', '', '', '', 'P', '', 'P')");
            JArray card = site.PostArray("GetTimeCard", new { empid = "1", startOfMonth = year + "-03-01", endOfMonth = year + "-03-31" });
            // Dates come back as dd/MM/yyyy, in date order.
            Assert.Equal(new[] { "02/03/" + year, "03/03/" + year }, Values(card, "TDate"));
            Assert.Equal(new[] { "09:10", "00:10", "18:00", "08:50", "07:30", "P" },
                new[] { "Intime", "Late", "Outtime", "WorkHrs", "CoreHrs", "Status" }.Select(c => (string)card[0][c]));
            Assert.Equal("A", (string)card[1]["AttStatus"]);
            // An employee with no rows answers JSON null, which Read turns into a C# null.
            Assert.Null(site.Post("GetTimeCard", new { empid = "99", startOfMonth = year + "-03-01", endOfMonth = year + "-03-31" }));
        }

        [Fact]
        public void EmployeeListsForAdminsHodsRecommendersAndLeave()
        {
            // This list includes E4 even though E4 has a LeftDate.
            Assert.Equal(new[] { "E1:Asha", "E2:Ravi", "E3:Kiran", "E4:Gopal", "E5:Meera" }, Values(site.GetArray("GetAllEmployees"), "empdisplay"));
            // E4 is missing even though its location 23 is one of user 4's locations.
            Assert.Equal(new[] { "E1:Asha", "E2:Ravi", "E3:Kiran", "E5:Meera" }, Values(site.GetArray("GetEmployeesADMIN/4"), "empdisplay"));
            // The HOD comes first, followed by the employees whose HODId is 3.
            Assert.Equal(new[] { "E3:Kiran", "E1:Asha", "E2:Ravi" }, Values(site.GetArray("GetEmpUnderHOD/3"), "empdisplay"));
            // The recommender comes first, followed by employee 1, whose ReptTo is 2.
            Assert.Equal(new[] { "2", "1" }, Values(site.GetArray("GetEmpUnderRec/2"), "empid"));
            Assert.Equal(new[] { "E1", "E2", "E3", "E4", "E5" }, Values(site.PostArray("GetLeaveEmployees", new { userid = "4" }), "EmpCode"));
            // User 1 has no admin locations, so the answer is null.
            Assert.Null(site.Post("GetLeaveEmployees", new { userid = "1" }));
            // Employee 4 is the only seeded employee at location 23.
            Assert.Equal("true", site.Get("CheckForLocationTwentyThreeByEmpId/4"));
            Assert.Equal("false", site.Get("CheckForLocationTwentyThreeByEmpId/1"));
            // A muster row with only a date and an employee id is enough for GetEmpExistinMuster
            // to find employee 2. Employee 1 has no row and gets null.
            site.Sql("INSERT INTO [" + year + "] ([Date], EmpID) VALUES ('" + year + "-01-01', 2)");
            Assert.Equal(2, (int)site.PostArray("GetEmpExistinMuster", new { Fyear = year.ToString(), Empid = "2" }).Single()["empid"]);
            Assert.Null(site.Post("GetEmpExistinMuster", new { Fyear = year.ToString(), Empid = "1" }));
        }

        [Fact]
        public void TheParametersMonthAndMinutesOfATime()
        {
            // This Param row supplies the top month that the call reads back.
            site.Sql("INSERT INTO Param VALUES ('MAR-" + year + "', '')");
            Assert.Equal("MAR-" + year, site.Get("SelectTopmonthfromparam"));
            // Minutes since midnight: 9 × 60 + 30 = 570, and 18 × 60 + 5 = 1085.
            Assert.Equal("570", site.Post("dboMINS", new { time = "09:30" }));
            Assert.Equal("1085", site.Post("dboMINS", new { time = "18:05" }));
            Assert.Equal("0", site.Post("dboMINS", new { time = "00:00" }));
            // Input without a colon gives an empty string rather than a number.
            Assert.Equal("", site.Post("dboMINS", new { time = "930" }));
        }
    }
}
