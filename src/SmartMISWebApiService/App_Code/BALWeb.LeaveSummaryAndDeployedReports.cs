/*
 * Builds three Excel workbooks with EPPlus from report DataTables and sends each one straight to
 * the browser as an .xlsx download through HttpContext.Current. Each method follows the same path:
 * it creates a single-sheet package, writes a heading in A1, lays out the header rows, walks the
 * rows of dtReport into cells, draws thin borders from row 3 down, autofits, freezes the header
 * rows and ends the response with the file bytes. The yearly leave summary spreads months across
 * columns, with one employee per row. The daily and monthly deployment reports group rows by
 * location and department and treat rows whose Section is "XXXX" as total lines. The methods share
 * no state, and each one needs a live HTTP request.
 */
using System;
using System.Linq;
using log4net;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Web;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
       
        /// <summary>
        /// Writes one row per distinct employee and, for every month from dtFrom up to but not
        /// including dtTo, a ten-column block of Opening, movement and Closing PL/CL/SL values.
        /// dtReport must carry EMPID, EMPCODE, EMPNAME and MonthDate, and DisplayColumns must
        /// include the nine value columns read below, or the projection and lookups throw.
        /// sFromDate and sToDate appear only in the heading text.
        /// </summary>
        public void ExportYearlyLeaveSummaryXLReport(DataTable dtReport, string sFromDate, string sToDate,DateTime dtFrom,DateTime dtTo,
         string sReportTitle, string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns,int iReportIndex)
        {
            
            using (ExcelPackage xls = new ExcelPackage())
            {
                // sReportTitle names the sheet, the workbook title and the downloaded file.
                ExcelWorksheet wsSheet1 = xls.Workbook.Worksheets.Add(sReportTitle);
                // A default width of 3 keeps the many month columns narrow until AutoFitColumns
                // widens the used range later.
                wsSheet1.DefaultColWidth = 3;
                wsSheet1.Cells.Style.Font.Size = 8;
                wsSheet1.Cells.Style.Font.Name = "Verdana";
                xls.Workbook.Properties.Company = "";
                xls.Workbook.Properties.Author = "";
                xls.Workbook.Properties.Subject = "Report : " + sReportTitle;
                xls.Workbook.Properties.Title = sReportTitle;
                // The bold and centring go on A1:A2, but only A1 receives text.
                wsSheet1.Cells["A1"].Value = "Yearly " + sReportTitle + " Report from : " + sFromDate + " : To : " +sToDate;
                wsSheet1.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                wsSheet1.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
               
                // Row 3 carries the fixed headers and the merged Opening/month/Closing captions,
                // row 4 carries the PL/CL/SL captions, and employee rows start at row 5.
                int iRowCount = 3;
                int iColCount = 0;

                
                DateTime ScFromDate = dtFrom;
                DateTime ScToDate = dtTo;

           

                // Column A stays empty for both headers and data, so SrNo, Emp code and Name sit
                // in columns B, C and D. iSCol keeps the value 1 so that every data row restarts
                // at the same offset.
                iColCount +=1;
                int iSCol = iColCount;
                wsSheet1.Cells[iRowCount,iColCount+1].Value = "SrNo";
                wsSheet1.Cells[iRowCount, iColCount+2].Value = "Emp code";
                wsSheet1.Cells[iRowCount, iColCount+3].Value = "Name";
               
                wsSheet1.Cells[iRowCount, iColCount + 1].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 2].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 3].Style.Font.Bold = true;

                // iColCount is now 4, so the first month block begins in column 5 (E).
                iColCount += 3;

                iRowCount +=1;
                // Months are counted with a strict less-than. Running from the 1st of one month to
                // the 1st of the month two later gives two blocks. An end date on the 15th of that
                // later month gives three blocks, because its 1st is still earlier than the end
                // date. Equal dates give no month columns at all.
                while (ScFromDate < ScToDate)
                {
                    string rDate = ScFromDate.ToString("MMMM-yyyy");
                    
                    // Each block writes its captions one row up, in row 3: Opening merged over the
                    // first three columns, the month in MMMM-yyyy form over the next three, and
                    // Closing over the last three.
                    wsSheet1.Cells[iRowCount-1, iColCount+1].Value = "Opening" ;
                    wsSheet1.Cells[iRowCount-1, iColCount+1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    wsSheet1.Cells[iRowCount-1, iColCount+1].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount-1, iColCount+1, iRowCount - 1, iColCount+3].Merge = true;
                    wsSheet1.Cells[iRowCount - 1, iColCount + 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    wsSheet1.Cells[iRowCount-1, iColCount+4].Value = rDate;
                    wsSheet1.Cells[iRowCount-1, iColCount+4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    wsSheet1.Cells[iRowCount-1, iColCount+4].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount - 1, iColCount + 4, iRowCount - 1, iColCount + 6].Merge = true;
                    wsSheet1.Cells[iRowCount - 1, iColCount + 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    wsSheet1.Cells[iRowCount-1, iColCount + 7].Value = "Closing";
                    wsSheet1.Cells[iRowCount-1, iColCount + 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    wsSheet1.Cells[iRowCount-1, iColCount + 7].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount-1, iColCount + 7, iRowCount - 1, iColCount + 9].Merge = true;
                    wsSheet1.Cells[iRowCount - 1, iColCount + 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center; ;


                    // Row 4 holds the PL/CL/SL captions of every block; centring the whole row is
                    // repeated on each pass with the same effect.
                    wsSheet1.Row(iRowCount).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    wsSheet1.Cells[iRowCount, iColCount + 1].Value = "PL";
                    wsSheet1.Cells[iRowCount, iColCount + 2].Value = "CL";
                    wsSheet1.Cells[iRowCount, iColCount + 3].Value = "SL";

                    wsSheet1.Cells[iRowCount, iColCount + 4].Value = "PL";
                    wsSheet1.Cells[iRowCount, iColCount + 5].Value = "CL";
                    wsSheet1.Cells[iRowCount, iColCount + 6].Value = "SL";
                    wsSheet1.Cells[iRowCount, iColCount + 7].Value = "PL";
                    wsSheet1.Cells[iRowCount, iColCount + 8].Value = "CL";
                    wsSheet1.Cells[iRowCount, iColCount + 9].Value = "SL";

                    wsSheet1.Cells[iRowCount, iColCount + 1].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount, iColCount + 2].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount, iColCount + 3].Style.Font.Bold = true;

                    wsSheet1.Cells[iRowCount, iColCount + 4].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount, iColCount + 5].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount, iColCount + 6].Style.Font.Bold = true;

                    wsSheet1.Cells[iRowCount, iColCount + 7].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount, iColCount + 8].Style.Font.Bold = true;
                    wsSheet1.Cells[iRowCount, iColCount + 9].Style.Font.Bold = true;

                    // The step is 10 although a block fills only 9 columns, which leaves one empty
                    // separator column. With two months the blocks span columns 5–13 and 15–23,
                    // and iColCount ends at 24.
                    iColCount = iColCount + 10;
                    ScFromDate = ScFromDate.AddMonths(1);
                }

                // iSCcounts keeps that final column index as the right edge of the border range.
                int iSCcounts = iColCount;


                DataTable dt1=new DataTable();

                // dt1 copies the rows as the default view currently filters and sorts them. dt2
                // keeps one row per distinct EMPID/EMPCODE/EMPNAME triple in that same order, and
                // this fixes the order of the employee rows.
                dt1 = dtReport.DefaultView.ToTable();

                DataTable dt2 = dtReport.DefaultView.ToTable(true, new string[] { "EMPID", "EMPCODE", "EMPNAME" });

                // dv1 is reused for every employee and month; only its RowFilter and Sort change.
                DataView dv1 = new DataView(dt1);

                string sEmpId = "";

                ScFromDate = dtFrom;
                ScToDate = dtTo;

                int iSrNo = 0;
                foreach (DataRow dt2r in dt2.Rows)
                {
                    iSrNo = iSrNo + 1;
                    iRowCount = iRowCount + 1;
                    sEmpId = dt2r["Empid"].ToString();

                    // Resetting to iSCol puts each employee's fixed values back in columns B–D
                    // before the month blocks are walked again.
                    iColCount = iSCol;
                    wsSheet1.Cells[iRowCount, iColCount + 1].Value = iSrNo;
                    wsSheet1.Cells[iRowCount, iColCount + 2].Value = dt2r["Empcode"].ToString();
                    wsSheet1.Cells[iRowCount, iColCount + 3].Value = dt2r["EmpName"].ToString();

                   
                    iColCount += 3;
                    // The month walk repeats the header loop exactly, from dtFrom in steps of one
                    // month, so each value block lands under its own caption.
                    ScFromDate = dtFrom;
                    ScToDate = dtTo;
                    while (ScFromDate < ScToDate)
                    {

                        // Rows are matched by employee id and by a MonthDate equal to the month's
                        // date in dd-MMM-yyyy form. AddMonths keeps dtFrom's day, so a start on
                        // the 1st asks for the 1st of each month. Single quotes in the id are
                        // doubled so they do not end the filter literal.
                        dv1.RowFilter = "Empid='" + sEmpId.Replace("'", "''")  + "' AND MonthDate='" + ScFromDate.ToString("dd-MMM-yyyy") + "'";

                        // A month with no matching row leaves its nine cells empty, but the column
                        // still advances below so that later months stay aligned.
                        if (dv1.Count > 0)
                        {

                            DataTable dtnew1 = new DataTable();


                            // When several rows match, each one writes the same nine cells, so the
                            // values of the last row in this sorted view remain.
                            dv1.Sort = "EmpCode";
                            // ToTable(false, DisplayColumns) keeps duplicate rows and only the
                            // listed columns. If any of the nine value columns is missing from
                            // DisplayColumns, the lookups below throw.
                            dtnew1 = dv1.ToTable(false, DisplayColumns);
                          


                            foreach (DataRow dr2 in dtnew1.Rows)
                            {

                                // Values are written as text through ToString, so a DBNull becomes
                                // an empty string.
                                wsSheet1.Cells[iRowCount, iColCount + 1].Value = dr2["Opening_PL"].ToString();
                                wsSheet1.Cells[iRowCount, iColCount + 2].Value = dr2["Opening_CL"].ToString();
                                wsSheet1.Cells[iRowCount, iColCount + 3].Value = dr2["Opening_SL"].ToString();

                                wsSheet1.Cells[iRowCount, iColCount + 4].Value = dr2["PL"].ToString();
                                wsSheet1.Cells[iRowCount, iColCount + 5].Value = dr2["CL"].ToString();
                                wsSheet1.Cells[iRowCount, iColCount + 6].Value = dr2["SL"].ToString();

                                wsSheet1.Cells[iRowCount, iColCount + 7].Value = dr2["Closing_PL"].ToString();
                                wsSheet1.Cells[iRowCount, iColCount + 8].Value = dr2["Closing_CL"].ToString();
                                wsSheet1.Cells[iRowCount, iColCount + 9].Value = dr2["Closing_SL"].ToString();

                            }

                        }
                        iColCount = iColCount + 10;
                        ScFromDate = ScFromDate.AddMonths(1);
                    }
                }

                // One more row below the last employee is bolded and enlarged in column A. Nothing
                // is written there, but it falls inside the border range.
                iRowCount = iRowCount + 1;

                wsSheet1.Cells["A" + iRowCount].Style.Font.Bold = true;
                wsSheet1.Cells["A" + iRowCount].Style.Font.Size = 12;
              

                int iLastCol = iSCcounts;
                // Borders start at row 3, so the heading row is left unframed. With two months
                // they span from A3 to column 24 of the last row.
                int iFirstRow = 3;
                int iLastRow = iRowCount;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                wsSheet1.Cells[wsSheet1.Dimension.Address].AutoFitColumns();
                // Column A is set after autofit, so the empty leading column keeps a fixed width
                // of 10.
                wsSheet1.Column(1).Width = 10;
                // FreezePanes(5, 1) freezes rows 1–4, which hold the heading and both caption
                // rows, and freezes no columns.
                wsSheet1.View.FreezePanes(5, 1);

                // The body holds the xlsx bytes, and the disposition header names the download
                // after the report title. Response.End then stops the request by aborting the
                // thread, so code after this method in the caller does not run.
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(xls.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }
        /// <summary>
        /// Lists one row per section with its AA, BB, CC, GG, RR and Total counts, grouped under
        /// location and department. The serial number restarts for each department, and total lines
        /// are printed for rows whose Section is "XXXX". Output follows the default view's row
        /// order exactly, so grouping and the placement of totals depend on that order.
        /// </summary>
        public void ExportDailyDeployedXLReport(DataTable dtReport, string sFromDate, string sToDate,
         string sReportTitle, string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns)
        {

            using (ExcelPackage xls = new ExcelPackage())
            {
                ExcelWorksheet wsSheet1 = xls.Workbook.Worksheets.Add(sReportTitle);
                wsSheet1.DefaultColWidth = 3;
                wsSheet1.Cells.Style.Font.Size = 8;
                wsSheet1.Cells.Style.Font.Name = "Verdana";
                xls.Workbook.Properties.Company = "";
                xls.Workbook.Properties.Author = "";
                xls.Workbook.Properties.Subject = "Report : " + sReportTitle;
                xls.Workbook.Properties.Title = sReportTitle;
                // Only sFromDate appears in this heading.
                wsSheet1.Cells["A1"].Value = "Daily " + sReportTitle + " Report from : " + sFromDate;
                wsSheet1.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                wsSheet1.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                int iRowCount = 3;
                int iColCount = 0;

               

                // Row 3 is left blank. Row 4 holds Department, SrNo and Section, with "Day wise -
                // Shift wise" merged across columns D–I. Row 5 holds the six count captions under
                // that merge.
                iRowCount = iRowCount + 1;
                wsSheet1.Cells[iRowCount, iColCount + 1].Value = "Department";
                wsSheet1.Cells[iRowCount, iColCount + 2].Value = "SrNo";
                wsSheet1.Cells[iRowCount, iColCount + 3].Value = "Section";
                wsSheet1.Cells[iRowCount, iColCount + 4].Value = "Day wise - Shift wise";
                wsSheet1.Cells[iRowCount, iColCount + 4, iRowCount, iColCount+9].Merge = true;

                wsSheet1.Cells[iRowCount, iColCount + 1].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 2].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 3].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 4].Style.Font.Bold = true;

                wsSheet1.Row(iRowCount).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                iRowCount = iRowCount + 1;
                wsSheet1.Cells[iRowCount, iColCount + 4].Value = "AA";
                wsSheet1.Cells[iRowCount, iColCount + 5].Value = "BB";
                wsSheet1.Cells[iRowCount, iColCount + 6].Value = "CC";
                wsSheet1.Cells[iRowCount, iColCount + 7].Value = "GG";
                wsSheet1.Cells[iRowCount, iColCount + 8].Value = "RR";
                wsSheet1.Cells[iRowCount, iColCount + 9].Value = "ToTal";
                wsSheet1.Cells[iRowCount, iColCount + 4].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 5].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 6].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 7].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 8].Style.Font.Bold = true;
                wsSheet1.Cells[iRowCount, iColCount + 9].Style.Font.Bold = true;
                wsSheet1.Row(iRowCount).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                // Data starts at row 6.
                iRowCount = iRowCount + 1;
                DataTable dt1=new DataTable();

              

                // The distinct is taken over all eleven columns, so source rows identical in every
                // listed column are written only once; order follows the default view.
                DataTable dt2 = dtReport.DefaultView.ToTable(true, new string[] { "Loccode", "Location", "Deptcode", "Department", "Section",
                                    "AA","BB","CC","GG","RR","Total" });

               


                // The empty starting values make the first row open a location and a department
                // header, unless its Loccode or Department is itself empty.
                string sPrevLocCode = "";
                string sPrevDepartment = "";

                int iSrNo = 0;
                foreach (DataRow dt2r in dt2.Rows)
                {
                    // A new location code writes a "Location : name" line in column A, bolds that
                    // row and moves down one row. It also clears sPrevDepartment, so the first
                    // department under the new location is printed again even if its name matches
                    // the previous one.
                    if (sPrevLocCode != dt2r["Loccode"].ToString())
                    {
                        iSrNo = 0;
                        wsSheet1.Cells["A"+iRowCount].Value = "Location : "+dt2r["Location"].ToString();
                        wsSheet1.Row(iRowCount).Style.Font.Bold = true;

                        iRowCount = iRowCount + 1;
                        sPrevDepartment = "";
                       
                    }
                    // A department name is printed in column A only on its first row, and the
                    // serial number restarts there. Later sections of the same department leave
                    // column A blank.
                    if (sPrevDepartment != dt2r["Department"].ToString())
                    {
                        iSrNo = 0;
                        wsSheet1.Cells[iRowCount, iColCount + 1].Value = dt2r["Department"].ToString();
                    }
                    // Total rows clear column A, which removes a department name just written on
                    // the same row, and they restart the serial number. The label is "GrandToTal"
                    // when Department is also "XXXX" and "ToTal" otherwise.
                    if (dt2r["Section"].ToString() == "XXXX")
                    {
                        wsSheet1.Cells[iRowCount, iColCount + 1].Value ="";
                        iSrNo = 0;

                        if (dt2r["Department"].ToString() == "XXXX")
                        {

                            wsSheet1.Cells[iRowCount, iColCount + 3].Value = "GrandToTal";
                        }
                        else
                        {

                            wsSheet1.Cells[iRowCount, iColCount + 3].Value = "ToTal";
                        }
                        wsSheet1.Row(iRowCount).Style.Font.Bold = true;
                    }
                    else
                    {
                        // For example, sections S1 and S2 followed by a total row get serial
                        // numbers 1 and 2 and an unnumbered total; the next department starts
                        // again at 1.
                        iSrNo = iSrNo + 1;
                        wsSheet1.Cells[iRowCount, iColCount + 2].Value = iSrNo;
                        wsSheet1.Cells[iRowCount, iColCount + 3].Value = dt2r["Section"].ToString();
                    }
                    // Counts are written as text through ToString, not as numbers. The "ToTal"
                    // lookup reads the Total column because DataRow column names are matched
                    // ignoring case when there is no exact match.
                    wsSheet1.Cells[iRowCount, iColCount + 4].Value = dt2r["AA"].ToString();
                    wsSheet1.Cells[iRowCount, iColCount + 5].Value = dt2r["BB"].ToString();
                    wsSheet1.Cells[iRowCount, iColCount + 6].Value = dt2r["CC"].ToString();
                    wsSheet1.Cells[iRowCount, iColCount + 7].Value = dt2r["GG"].ToString();
                    wsSheet1.Cells[iRowCount, iColCount + 8].Value = dt2r["RR"].ToString();
                    wsSheet1.Cells[iRowCount, iColCount + 9].Value = dt2r["ToTal"].ToString();
                    iRowCount = iRowCount + 1;
                    // The previous location and department are recorded after the row is written,
                    // so the comparisons above always look at the row before.
                    sPrevLocCode = dt2r["Loccode"].ToString();
                    sPrevDepartment = dt2r["Department"].ToString();
                }

                // One blank row after the last data row is styled bold at size 12 in column A and
                // is included in the borders.
                iRowCount = iRowCount + 1;

                wsSheet1.Cells["A" + iRowCount].Style.Font.Bold = true;
                wsSheet1.Cells["A" + iRowCount].Style.Font.Size = 12;

                // The grid is fixed at nine columns, A to I, matching the header layout.
                int iLastCol = 9;
                int iFirstRow = 3;
                int iLastRow = iRowCount;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                wsSheet1.Cells[wsSheet1.Dimension.Address].AutoFitColumns();
                wsSheet1.Column(1).Width = 20;
                // Rows 1–5, covering the heading and both caption rows, stay frozen.
                wsSheet1.View.FreezePanes(6, 1);

                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(xls.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }
        /// <summary>
        /// Writes PrintColumns as the header row, then prints a red label for each distinct
        /// location followed by that location's rows projected to DisplayColumns. Columns named
        /// department, srno and section get label and serial handling, and every other column is
        /// converted to an integer. DisplayColumns and PrintColumns must line up one to one,
        /// because headers are written in PrintColumns order and values in DisplayColumns order,
        /// both starting at column A.
        /// </summary>
        public void ExportMonthlyDeployedXLReport(DataTable dtReport, string sFromDate, string sToDate, 
            string sReportTitle, string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns,int iReportIndex)
        {

            using (ExcelPackage xls = new ExcelPackage())
            {
                ExcelWorksheet wsSheet1 = xls.Workbook.Worksheets.Add(sReportTitle);
                wsSheet1.DefaultColWidth = 3;
                wsSheet1.Cells.Style.Font.Size = 8;
                wsSheet1.Cells.Style.Font.Name = "Verdana";
                xls.Workbook.Properties.Company = "";
                xls.Workbook.Properties.Author = "";
                xls.Workbook.Properties.Subject = "Report : " + sReportTitle;
                xls.Workbook.Properties.Title = sReportTitle;
                wsSheet1.Cells["A1"].Value = "Monthly " + sReportTitle + " Report from : " + sFromDate + " : To : " +sToDate;
                wsSheet1.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                wsSheet1.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                int iRowCount = 3;
                int iColCount = 0;

                // Only the exact strings "1" to "9" are padded. A column named "7" is captioned
                // "07", while "10" or "Sr.No" pass through unchanged.
                string[] sSingleDigitDays ={ "1", "2", "3", "4", "5", "6", "7", "8", "9" };
                foreach (var sColumn in PrintColumns)
                {
                    if (Array.IndexOf(sSingleDigitDays, sColumn) < 0)
                        wsSheet1.Cells[iRowCount, iColCount + 1].Value = sColumn;
                    else
                        wsSheet1.Cells[iRowCount, iColCount + 1].Value = "0"+sColumn;
                    wsSheet1.Cells[iRowCount, iColCount + 1].Style.Font.Bold = true;
                    // When a Sr.No column is printed, header cell A3 is centred, whatever position
                    // that column holds.
                    if (sColumn.Equals("Sr.No"))
                    {
                        wsSheet1.Cells[iRowCount, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    }
                    iColCount += 1;
                   
                }

                DataTable dt1 = new DataTable();
                // dt1 holds one row per distinct location in default-view order. Each location's
                // rows are then read from dtReport itself.
                dt1 = dtReport.DefaultView.ToTable(true, new string[] { "Location" });
                 iRowCount = iRowCount + 1;

                 string sLocation = null;
                for (int i = 0; i <= dt1.Rows.Count - 1; i++)
                {
                    // The first location's label goes in row 4. Each later label is written only
                    // when its name differs from the one before; it goes two rows down, which
                    // leaves one empty row after the previous block.
                    if (i == 0)
                    {
                        sLocation = dt1.Rows[i]["Location"].ToString();
                        wsSheet1.Cells["A" + iRowCount].Value = "Location : " + sLocation;
                        wsSheet1.Cells["A" + iRowCount].Style.Font.Bold = true;
                        wsSheet1.Cells["A" + iRowCount].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                    }
                    else
                    {
                        var sLocationPrev = dt1.Rows[i-1]["Location"].ToString();
                        var sLocationCurrent = dt1.Rows[i]["Location"].ToString();
                        sLocation = sLocationCurrent;
                        if (!sLocationCurrent.Equals(sLocationPrev))
                        {
                            iRowCount = iRowCount + 2;
                            wsSheet1.Cells["A" + iRowCount].Value = "Location : " + sLocationCurrent;
                            wsSheet1.Cells["A" + iRowCount].Style.Font.Bold = true;
                            wsSheet1.Cells["A" + iRowCount].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        }
                        
                    }
                    // The row after a label stays empty, and the first data row lands one row
                    // further down. For the first location that means the label in row 4, a blank
                    // row 5 and data from row 6.
                    iRowCount = iRowCount + 1;
                    // A fresh DataView over dtReport carries none of the filter or sort set on
                    // dtReport.DefaultView, so rows come in table order. Single quotes in the
                    // location name are doubled for the filter literal.
                    DataView dv = new DataView(dtReport);
                    dv.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' ";
                    if (dv.Count > 0)
                    {

                        DataTable dtnew = new DataTable();

                        dtnew = dv.ToTable(false, DisplayColumns);
                        // Department tracking and serial numbers restart for each location.
                        string sPrevDepartment = "";
                        int iSrNo = 0;
                        foreach (DataRow dr in dtnew.Rows)
                        {
                            
                            iRowCount = iRowCount + 1;
                            // Columns are written from column A in DisplayColumns order, so
                            // iColCount always equals the position of the current column.
                            iColCount = 1;
                            foreach (DataColumn dc in dtnew.Columns)
                            {
                                // This check runs for every column of a total row, so the serial
                                // number restarts after each total line.
                                if (dr["Section"].ToString() == "XXXX")
                                {
                                    iSrNo = 0;
                                }
                                // The department name is written only when it differs from the
                                // previous row's and neither Department nor Section is "XXXX"; a
                                // newly printed department also resets the serial number.
                                if (dc.ColumnName == "department")
                                {
                                    if (!sPrevDepartment.Equals(dr["Department"].ToString()))
                                    {
                                        if (dr["Department"].ToString() != "XXXX" && dr["Section"].ToString() != "XXXX")
                                        {
                                            wsSheet1.Cells[iRowCount, iColCount].Value = dr["Department"].ToString();
                                            iSrNo = 0;
                                        }
                                    }
                                    iColCount = iColCount + 1;
                                }
                                else if (dc.ColumnName == "srno")
                                {
                                    // Total rows leave the serial cell empty. The "#" format shows
                                    // the number without decimals.
                                    if (dr["Section"].ToString() != "XXXX")
                                    {
                                        iSrNo = iSrNo +1;
                                        wsSheet1.Cells[iRowCount, iColCount].Value = iSrNo;
                                        wsSheet1.Cells[iRowCount, iColCount].Style.Numberformat.Format = "#";
                                        
                                    }
                                    iColCount = iColCount + 1;
                                }
                                else if (dc.ColumnName == "section")
                                {
                                    // Total rows get "GrandTotal" when Department is also "XXXX"
                                    // and "Total" otherwise, and the whole row is bolded.
                                    if (dr["Section"].ToString() == "XXXX")
                                    {
                                        if (dr["Department"].ToString() == "XXXX")
                                        {

                                            wsSheet1.Cells[iRowCount, iColCount].Value = "GrandTotal";
                                        }
                                        else
                                        {

                                            wsSheet1.Cells[iRowCount, iColCount].Value = "Total";
                                        }
                                        wsSheet1.Row(iRowCount).Style.Font.Bold = true;
                                        iColCount = iColCount + 1;
                                        iSrNo = 0;
                                    }
                                    else
                                    {
                                        wsSheet1.Cells[iRowCount, iColCount].Value = dr["Section"].ToString();
                                        iColCount = iColCount + 1;
                                    }
                                }
                                else
                                {
                                    // Every other column must hold integer text. An empty value, a
                                    // DBNull (which becomes an empty string) or a decimal makes
                                    // Convert.ToInt32 throw a FormatException, which ends the
                                    // export. Under the "#" format, a zero shows as an empty cell.
                                    wsSheet1.Cells[iRowCount, iColCount].Value = Convert.ToInt32(dr[dc].ToString());
                                    wsSheet1.Cells[iRowCount, iColCount].Style.Numberformat.Format = "#";
                                    iColCount = iColCount + 1;
                                }
                            }
                            // The department is recorded after the row, so the next row compares
                            // against this one.
                            sPrevDepartment = dr["Department"].ToString();
                        }
                    }

                }

                // Two rows past the last data row are added to the bordered area.
                iRowCount = iRowCount + 2;

              
                // iColCount is one past the last column written. With five display columns it ends
                // at 6, so the borders reach column F. If no location yields rows, it keeps the
                // header count left by the PrintColumns loop.
                int iLastCol = iColCount;
                int iFirstRow = 3;
                int iLastRow = iRowCount;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                wsSheet1.Cells[iFirstRow, 1, iLastRow, iLastCol].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                wsSheet1.Cells[wsSheet1.Dimension.Address].AutoFitColumns();
                // Column A is fixed at 30 after autofit; it holds the location labels and the
                // department names.
                wsSheet1.Column(1).Width = 30;
                // Rows 1–3, the heading and the header row, stay frozen.
                wsSheet1.View.FreezePanes(4, 1);

                
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
              
                HttpContext.Current.Response.BinaryWrite(xls.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }
    }
}
