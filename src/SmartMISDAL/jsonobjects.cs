// The request and response objects that the SmartMIS app sends and reads as JSON.
namespace SmartMISDAL.jsonobjects
{
    /// <summary>
    /// Every member is a string, so the year and the month bounds come as text in whatever form the
    /// sender chose; this class neither checks nor parses them.
    /// </summary>
    public class objGetTimeCard
    {
        public string empid { get; set; }
        public string userid { get; set; }
        public string usertype { get; set; }
        public string year { get; set; }
        public string startOfMonth { get; set; }
        public string endOfMonth { get; set; }
    }

    /// <summary>
    /// Each member is a string, times, hours and statuses included. The casing here (Empid) differs
    /// from the request's empid; with Web API's default JSON settings, each property's own name and
    /// casing is the member name written out.
    /// </summary>
    public class objGetTimeCardreturn
    {
        public string Date { get; set; }
        public string Empid { get; set; }
        public string LocId { get; set; }
        public string TDate { get; set; }
        public string Shiftcode { get; set; }
        public string Intime { get; set; }
        public string Late { get; set; }
        public string Outtime { get; set; }
        public string Early { get; set; }
        public string WorkHrs { get; set; }
        public string CoreHrs { get; set; }
        public string AttStatus { get; set; }
        public string OTStatus { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Members fall into groups by name: leave and date fields; outcome fields
    /// (IsLeaveProceessSuccesful, ErrorReason, ReturnErrorReason); time and shift fields (sInTime,
    /// sOutTime, iShiftId); and four Info groups (HL, TC, PL, Reg), each with a count, a
    /// description and a link label.
    /// </summary>
    public class objGetEmployeeReturn
    {
        public string empid { get; set; }
        public string empdisplay { get; set; }
        public string UserId { get; set; }
        public string UserType { get; set; }
        public string LoginId { get; set; }
        public string Fyear { get; set; }
        public string sYear { get; set; }
        public string LeaveId { get; set; }
        public string LeaveCode { get; set; }
        public string LeaveEntryId { get; set; }
        public string ddleavetypeslecteditemval { get; set; }
        public string sFromDate { get; set; }
        public string sTodate { get; set; }
        public string FromDate { get; set; }
        public string leavedatefrom { get; set; }
        public string leavedateto { get; set; }
        public string Scodate { get; set; }
        public string AppliedDate { get; set; }
        public string Days { get; set; }
        public string Caldays { get; set; }
        public string HalfDay1 { get; set; }
        public string HalfDay2 { get; set; }
        public string Reason { get; set; }
        public string RejHODReason { get; set; }
        public string Status { get; set; }
        public string Command { get; set; }
        public string MailTo { get; set; }
        public string HREmailId { get; set; }
        /// <summary>
        /// Though it reads as a flag, this is a string like the rest. Under default settings its
        /// spelling is the JSON member name, so correcting the spelling would change what clients
        /// see.
        /// </summary>
        public string IsLeaveProceessSuccesful { get; set; }
        public string ErrorReason { get; set; }
        public string ReturnErrorReason { get; set; }
        public string sOperation { get; set; }
        public string sReason { get; set; }
        public string sInTime { get; set; }
        public string sOutTime { get; set; }
        public string iShiftId { get; set; }
        public string time { get; set; }
        public string InfoHLCount { get; set; }
        public string InfoHLDescription { get; set; }
        public string InfoHLLinkLabel { get; set; }
        public string InfoTCCount { get; set; }
        public string InfoTCDescription { get; set; }
        public string InfoTCLinkLabel { get; set; }
        public string InfoPLCount { get; set; }
        public string InfoPLDescription { get; set; }
        public string InfoPLLinkLabel { get; set; }
        public string InfoRegCount { get; set; }
        public string InfoRegDescription { get; set; }
        public string InfoRegLinkLabel { get; set; }
    }

    /// <summary>
    /// All six members are strings, ids included, so null and an empty string reach the code that
    /// reads them as two different inputs.
    /// </summary>
    public class objGetBindLeaveCode
    {
        public string Userid { get; set; }
        public string Empid { get; set; }
        public string Loginid { get; set; }
        public string Fyear { get; set; }
        public string Recommendname { get; set; }
        public string Hodname { get; set; }
    }

    public class objGetEmpLeaveData
    {
        public string userid { get; set; }
    }
}
