/*
 * Turns a report DataTable into an Excel download using EPPlus. Both methods write a title block,
 * take the distinct Location/Company/group combinations with DefaultView.ToTable(true, ...), and
 * walk them in order. They write a header line only where a value differs from the previous
 * combination, then filter the source rows with a DataView to fill a table under those headers.
 * ExportXLReport lists detail rows per group and subgroup, while ExportXLSMRYReport writes one
 * bordered summary table per group with a computed Total column. A running row counter carries the
 * write position through every section, and both methods finish with a grand record count before
 * sending the workbook as an attachment and ending the response.
 */
using System;
using System.Web;
using System.Data;
using System.Web.Http;
using System.IO;

using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using SmartMISDAL;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        #region "Excel Export Methods"

        /// <summary>
        /// Writes a detailed report in which the group and subgroup names decide which header
        /// levels appear and which rows each table holds. DisplayColumns names the source columns
        /// to copy, in order, and PrintColumns gives the header captions; both are written position
        /// by position from column A, so they are expected to line up. The source table must hold
        /// Location, Company and EmpCode columns plus every display column.
        /// </summary>
        public void ExportXLReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle,
                                            string sGroupCol, string sSubGroupCol, Boolean bPrintTotal,
                                            string[] DisplayColumns, string[] PrintColumns)
        {
            // The package lives only in memory; it is turned into bytes at the end and disposed
            // when the using block exits.
            using (ExcelPackage xlPackage = new ExcelPackage()) //Create a New Excel Package
            {
                //Create WorkSheet by supplying name of sheet
                ExcelWorksheet ws = xlPackage.Workbook.Worksheets.Add(sReportTitle);

                //Write Header
                xlPackage.Workbook.Properties.Company = "";
                xlPackage.Workbook.Properties.Author = "";
                xlPackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                xlPackage.Workbook.Properties.Title = sReportTitle;


                // A null or empty end date gives a single-date "as of" title; otherwise the title
                // shows the range.
                if (string.IsNullOrEmpty(sToDate))
                {
                    ws.Cells["A1"].Value = "Report : " + sReportTitle + " Report as of " + sFromDate;
                }
                else
                {
                    ws.Cells["A1"].Value = "Report : " + sReportTitle + " Report From : " + sFromDate + " : To : " + sToDate;
                }

                // The print date comes from the server clock, formatted as day, abbreviated month
                // name and four-digit year.
                ws.Cells["A2"].Value = "Printed on : " + DateTime.Now.ToString("dd-MMM-yyyy");

                // Styles only A1:A2, the two title lines.
                using (ExcelRange r = ws.Cells[1, 1, 2, 1]) //Set Style 
                {
                    r.Style.Font.Bold = true;
                    r.Style.Font.Size = 11;
                    r.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                }


                DataTable dtGroup = null;

                // "Shift" is mapped to the ShiftCode column, because the column lookups, distinct
                // tables and filters below use the stored column name.
                if (sGroupCol.Equals("Shift"))
                {
                    sGroupCol = "ShiftCode";
                }
                if (sSubGroupCol.Equals("Shift"))
                {
                    sSubGroupCol = "ShiftCode";
                }

                // The report type records which combination of Employee levels applies: 1 when
                // both levels are Employee, 2 when only the subgroup is, 3 when only the group is,
                // and 4 when neither is. "Employee" means that level adds no grouping column.
                // Example: group Department with subgroup Employee gives type 2, with distinct
                // rows of Location, Company and Department.
                int iReportType = 0;

                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    // ToTable(true, ...) keeps each distinct combination once, in the order it
                    // first appears in the view, so the header changes below follow the source row
                    // order.
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[]{"Location", "Company"});
                    iReportType = 1;
                }

                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol });
                    iReportType = 2;
                }

                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol });
                    iReportType = 3;
                }

                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol });
                    iReportType = 4;
                }

                // Row 3 stays blank between the title block and the first section.
                Int32 irow = 4;

                Int32 i;
                int total_cols = 0;

                // These values carry across loop iterations: the current values feed the row
                // filter after the header logic, and a value keeps the previous combination's
                // content when it is not reassigned.
                string currentLocation;
                string currentCompany;
                string previousLocation;
                string previousCompany;
                string currentGroupValue = null;
                string currentSubGroupValue = null;
                string previousGroupValue;

                // Each distinct combination writes its headers, but only where they change from
                // the combination just before it, and then one filtered table. Because comparison
                // is only with the previous row, combinations sharing a Location and Company must
                // be adjacent in the source for their headers to appear once.
                for (i = 0; i <= dtGroup.Rows.Count - 1; i++)
                {
                    // The first combination has nothing to compare with, so it always writes the
                    // Location and Company lines, plus the group line unless the group is
                    // Employee.
                    if (i == 0)
                    {
                        //Location
                        currentLocation = dtGroup.Rows[i]["Location"].ToString();
                        ws.Cells["A" + irow].Value = "Location : " + currentLocation;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Red);

                        irow++;

                        //Company
                        currentCompany = dtGroup.Rows[i]["Company"].ToString();
                        ws.Cells["A" + irow].Value = "Company : " + currentCompany;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Green);

                        // Type 1 has no group line.
                        if (iReportType == 1)
                        {
                        }
                        else
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                irow++;
                                currentGroupValue = dtGroup.Rows[i][sGroupCol].ToString();
                                ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[i][sGroupCol].ToString();
                                ws.Cells["A" + irow].Style.Font.Bold = true;
                                ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        // Later combinations compare with the row before. A new Location goes two
                        // rows down, which leaves a blank row after the previous table.
                        previousLocation = dtGroup.Rows[i - 1]["Location"].ToString();
                        currentLocation = dtGroup.Rows[i]["Location"].ToString();

                        if (!currentLocation.Equals(previousLocation))
                        {
                            irow = irow + 2;
                            ws.Cells["A" + irow].Value = "Location : " + currentLocation;
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Red);
                        }

                        Boolean bNewCompany = false;

                        previousCompany = dtGroup.Rows[i - 1]["Company"].ToString();
                        currentCompany = dtGroup.Rows[i]["Company"].ToString();

                        // The Company line is repeated whenever the Location changes, even when
                        // the company name is the same, so every location block names its company.
                        if (!currentCompany.Equals(previousCompany) || !currentLocation.Equals(previousLocation))
                        {
                            irow++;
                            ws.Cells["A" + irow].Value = "Company : " + currentCompany;
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Green);

                            bNewCompany = true;
                        }

                        if (iReportType == 1) //Single Employee wise
                        {
                        }
                        else
                        {
                            // After a new Company line the group line is always written; otherwise
                            // it is written only when the group value differs from the previous
                            // combination. Example: in type 4, combinations (L1, C1, Sales, A) and
                            // (L1, C1, Sales, B) produce one Sales line and two subgroup sections.
                            if (bNewCompany)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    irow++;
                                    ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[i][sGroupCol].ToString();
                                    ws.Cells["A" + irow].Style.Font.Bold = true;
                                    ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);

                                    previousGroupValue = dtGroup.Rows[i - 1][sGroupCol].ToString();
                                    currentGroupValue = dtGroup.Rows[i][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    previousGroupValue = dtGroup.Rows[i - 1][sGroupCol].ToString();
                                    currentGroupValue = dtGroup.Rows[i][sGroupCol].ToString();

                                    if (!currentGroupValue.Equals(previousGroupValue))
                                    {
                                        irow++;
                                        ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[i][sGroupCol].ToString();
                                        ws.Cells["A" + irow].Style.Font.Bold = true;
                                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);
                                    }
                                }
                            }
                        }
                    }

                    // irow now points at the row below the last header, where types 3 and 4 write
                    // the subgroup line.
                    irow++;

                    // Each combination gets a fresh view over the full source, whose filter
                    // selects only the rows under the current headers.
                    DataView dv = new DataView(dtReport);

                    // Literal values have their single quotes doubled, which is how a DataView
                    // filter escapes a quote inside a quoted string; column names are inserted as
                    // is, so they must be valid filter identifiers. Example: company O'Neil
                    // becomes Company='O''Neil'.
                    switch (iReportType)
                    {
                        // Type 1 filters by Location and Company only, so every employee of that
                        // company lands in one table.
                        case 1:
                            dv.RowFilter = "Location='" + currentLocation.Replace("'", "''") + "' AND " +
                                        "Company='" + currentCompany.Replace("'", "''") + "'";
                            break;
                        case 2:
                            dv.RowFilter = "Location='" + currentLocation.Replace("'", "''") + "' AND " +
                                        "Company='" + currentCompany.Replace("'", "''") + "' AND " +
                                        sGroupCol + "='" + currentGroupValue.Replace("'", "''") + "'";
                            break;
                        case 3:
                            // In type 3 the subgroup is the only grouping column, so its line is
                            // written for every combination and the filter uses it in place of the
                            // group.
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                currentSubGroupValue = dtGroup.Rows[i][sSubGroupCol].ToString();
                                ws.Cells["A" + irow].Value = sSubGroupCol + " : " + dtGroup.Rows[i][sSubGroupCol].ToString();
                                ws.Cells["A" + irow].Style.Font.Bold = true;
                                ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Maroon);

                                dv.RowFilter = "Location='" + currentLocation.Replace("'", "''") + "' AND " +
                                           "Company='" + currentCompany.Replace("'", "''") + "' AND " +
                                           sSubGroupCol + "='" + currentSubGroupValue.Replace("'", "''") + "'";
                            }
                            break;
                        // Type 4 writes the subgroup line for every combination and filters on all
                        // four values.
                        case 4:
                            currentSubGroupValue = dtGroup.Rows[i][sSubGroupCol].ToString();
                            ws.Cells["A" + irow].Value = sSubGroupCol + " : " + dtGroup.Rows[i][sSubGroupCol].ToString();
                            ws.Cells["A" + irow].Style.Font.Bold = true;

                            dv.RowFilter = "Location='" + currentLocation.Replace("'", "''") + "' AND " +
                                       "Company='" + currentCompany.Replace("'", "''") + "' AND " +
                                       sGroupCol + "='" + currentGroupValue.Replace("'", "''") + "' AND " +
                                       sSubGroupCol + "='" + currentSubGroupValue.Replace("'", "''") + "'";
                            break;
                    }

                    if (dv.Count > 0)
                    {
                        DataTable dtFiltered = new DataTable();
                        // Rows in each table are sorted by EmpCode, and the copy keeps only the
                        // DisplayColumns, in their given order.
                        dv.Sort = "EmpCode";

                        dtFiltered = dv.ToTable(false, DisplayColumns);

                        //Write Rows - Header
                        irow++;
                        total_cols = 0;
                        // Captions go left to right from column A. A "Sr.No" caption centres
                        // column A, wherever the caption sits in the list.
                        foreach (string sHeader in PrintColumns)
                        {
                            ws.Cells[irow, total_cols + 1].Value = sHeader;
                            ws.Cells[irow, total_cols + 1].Style.Font.Bold = true;

                            if (sHeader.ToString().Equals("Sr.No"))
                            {
                                ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }

                            total_cols = total_cols + 1;
                        }

                        //Write Rows - Data
                        Int32 iTotalPrintCount = 0;

                        irow++;
                        int iSrNo = 1;
                        // Values are written from column A in DisplayColumns order as text via
                        // ToString, so numbers and dates land as strings. A column named SrNo is
                        // replaced by a counter that restarts at 1 for each table.
                        foreach (System.Data.DataRow dr in dtFiltered.Rows)
                        {
                            total_cols = 1;
                            foreach (DataColumn dc in dtFiltered.Columns)
                            {
                                if (dc.ColumnName.Equals("SrNo"))
                                {
                                    ws.Cells[irow, total_cols].Value = iSrNo;
                                    ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                }
                                else
                                {
                                    ws.Cells[irow, total_cols].Value = dr[dc].ToString();
                                }

                                total_cols = total_cols + 1;
                            }

                            //increment counter
                            irow++;
                            iSrNo = iSrNo + 1;
                            iTotalPrintCount = iTotalPrintCount + 1;

                        }

                        // The per-table count sits on the row right after the last data row. irow
                        // then moves one past it, and that row stays blank when totals are off.
                        if (bPrintTotal == true)
                        {
                            ws.Cells["A" + irow].Value = "Total Records : " + iTotalPrintCount;
                        }

                        irow++;
                    }
                }

                // The grand total counts every source row and is written two rows below the last
                // content, whatever bPrintTotal says.
                irow = irow + 2;
                ws.Cells["A" + irow].Value = "Total Records : " + dtReport.Rows.Count;

                //Autofit the columns for better look
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                // Column A is fixed at width 10 after the autofit, so the long header lines in
                // column A do not widen it.
                ws.Column(1).Width = 10;

                //Stream the file to response
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // The download name is the report title with an .xlsx extension.
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                // GetAsByteArray serializes the whole workbook at once.
                HttpContext.Current.Response.BinaryWrite(xlPackage.GetAsByteArray());
                // Response.End ends the request here, after the bytes are sent.
                HttpContext.Current.Response.End();
            }
        } //end export report


        /// <summary>
        /// Writes a summary report: one bordered table per group value under Location and Company
        /// headers. Each row is a distinct subgroup with its Present, Absent, WO, HL, Leave, OT and
        /// OTStrength values plus a computed Total. The source must carry GroupName and OrderName
        /// columns and these count columns. The table always has SrNo, the subgroup, the seven
        /// counts and Total, so ten PrintColumns captions match it column for column.
        /// </summary>
        public void ExportXLSMRYReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle,
                                            string sGroupCol, string sSubGroupCol, Boolean bPrintTotal,
                                            string[] DisplayColumns, string[] PrintColumns)
        {
            using (ExcelPackage xlPackage = new ExcelPackage()) //Create a New Excel Package
            {
                //Create WorkSheet by supplying name of sheet
                ExcelWorksheet ws = xlPackage.Workbook.Worksheets.Add(sReportTitle);

                //Write Header
                xlPackage.Workbook.Properties.Company = "";
                xlPackage.Workbook.Properties.Author = "";
                xlPackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                xlPackage.Workbook.Properties.Title = sReportTitle;

                string strGroupValue = "";
                string strSubGroupValue = "";

                if (string.IsNullOrEmpty(sToDate))
                {
                    ws.Cells["A1"].Value = "Report : " + sReportTitle + " Report as of " + sFromDate;
                }
                else
                {
                    ws.Cells["A1"].Value = "Report : " + sReportTitle + " Report From : " + sFromDate + " : To : " + sToDate;
                }

                ws.Cells["A2"].Value = "Printed on : " + DateTime.Now.ToString("dd-MMM-yyyy");

                using (ExcelRange r = ws.Cells[1, 1, 2, 1]) //Set Style 
                {
                    r.Style.Font.Bold = true;
                    r.Style.Font.Size = 11;
                    r.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                }

                Int32 irow = 4;

                DataTable dtGroup = null;

                if (sGroupCol.Equals("Shift"))
                {
                    sGroupCol = "ShiftCode";
                }
                if (sSubGroupCol.Equals("Shift"))
                {
                    sSubGroupCol = "ShiftCode";
                }

                // The caller's own columns are renamed, so the DataTable keeps the new names after
                // the call and GroupName is no longer found there. Because column names in a
                // DataTable are unique, the group and subgroup names must differ from each other
                // and from existing columns.
                dtReport.Columns["GroupName"].ColumnName = sGroupCol;
                dtReport.Columns["OrderName"].ColumnName = sSubGroupCol;

                //Only use primary fields
                dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol });

                Int32 i;

                string currentLocation;
                string currentCompany;
                string previousLocation;
                string previousCompany;
                strGroupValue = "";
                // Holds the group already written under the current company; an empty value means
                // none has been written yet.
                string strPreviousGroupValue = "";

                // Every distinct Location, Company, group and subgroup combination is visited. A
                // table is written only for the first combination of each group run, and that
                // table covers all subgroups of the group at once.
                for (i = 0; i <= dtGroup.Rows.Count - 1; i++)
                {
                    if (i == 0)
                    {
                        //Location
                        currentLocation = dtGroup.Rows[i]["Location"].ToString();

                        ws.Cells["A" + irow].Value = "Location : " + currentLocation;
                        ws.Cells["A" + irow].Style.Font.Bold = true;

                        irow++;

                        //Company
                        currentCompany = dtGroup.Rows[i]["Company"].ToString();
                        ws.Cells["A" + irow].Value = "Company : " + currentCompany;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                    }
                    else
                    {
                        previousLocation = dtGroup.Rows[i - 1]["Location"].ToString();
                        currentLocation = dtGroup.Rows[i]["Location"].ToString();

                        // A new location writes both the Location and Company lines and clears the
                        // previous group, so the group header and table repeat under it.
                        if (!currentLocation.Equals(previousLocation))
                        {
                            irow = irow + 2;
                            ws.Cells["A" + irow].Value = "Location : " + currentLocation;
                            ws.Cells["A" + irow].Style.Font.Bold = true;

                            irow++;

                            //Company
                            currentCompany = dtGroup.Rows[i]["Company"].ToString();
                            ws.Cells["A" + irow].Value = "Company : " + currentCompany;
                            ws.Cells["A" + irow].Style.Font.Bold = true;

                            strPreviousGroupValue = "";
                        }
                        else
                        {
                            previousCompany = dtGroup.Rows[i - 1]["Company"].ToString();
                            currentCompany = dtGroup.Rows[i]["Company"].ToString();

                            // A company change within the same location clears the previous group
                            // in the same way.
                            if (!currentCompany.Equals(previousCompany))
                            {
                                irow++;
                                ws.Cells["A" + irow].Value = "Company : " + currentCompany;
                                ws.Cells["A" + irow].Style.Font.Bold = true;

                                strPreviousGroupValue = "";
                            }
                        }

                    }


                    strGroupValue = dtGroup.Rows[i][sGroupCol].ToString();
                    strSubGroupValue = dtGroup.Rows[i][sSubGroupCol].ToString();

                    string strFilter = "";


                    // The filter covers Location, Company and group only. Subgroups are split into
                    // rows by the distinct ToTable below, not by the filter.
                    strFilter = "Location='" + currentLocation.Replace("'", "''") + "' AND " +
                                "Company='" + currentCompany.Replace("'", "''") + "' AND " +
                                sGroupCol + "='" + strGroupValue.Replace("'", "''") + "'";


                    System.Data.DataView dv = new System.Data.DataView();
                    // Later combinations with the same group value are skipped, since their rows
                    // are already in the group's table. Example: (L1, C1, Sales, A) and (L1, C1,
                    // Sales, B) write one Sales table with rows A and B.
                    if (!strGroupValue.Equals(strPreviousGroupValue))
                    {
                        dv = new DataView(dtReport);
                        dv.RowFilter = strFilter;

                        // After a Company line irow still points at that line, so the group line
                        // moves one row down. After a previous table irow already points past it.
                        if (strPreviousGroupValue == "")
                        {
                            irow = irow + 1;
                        }
                        ws.Cells["A" + irow].Value = sGroupCol + " : " + strGroupValue;
                        ws.Cells["A" + irow].Style.Font.Bold = true;

                        if (dv.Count > 0)
                        {
                            // Takes distinct rows over the subgroup and the count columns, so two
                            // source rows with the same subgroup but different counts both appear.
                            // SrNo is inserted as the first column and Total is appended last.
                            System.Data.DataTable dtFiltered = dv.ToTable(true, new string[] { sSubGroupCol, "Present", "Absent", "WO", "HL", "Leave", "OT", "OTStrength" });
                            dtFiltered.Columns.Add("SrNo", typeof(int)).SetOrdinal(0);
                            dtFiltered.Columns.Add("Total", typeof(float));

                            int total_cols = 0;

                            irow++;

                            //Write Rows - Header
                            total_cols = 0;
                            // Remembers the header row as the top of the bordered range.
                            Int32 irowheader = irow;
                            foreach (string sHeader in PrintColumns)
                            {
                                ws.Cells[irow, total_cols + 1].Value = sHeader;
                                ws.Cells[irow, total_cols + 1].Style.Font.Bold = true;

                                if (sHeader.ToString().Equals("Sr.No"))
                                {
                                    ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                }

                                total_cols = total_cols + 1;
                            }

                            // The caption count sets the width of the border.
                            int iOffSet = total_cols;

                            //Set Sr.No
                            double dTotWorking;
                            double dPresent;
                            double dAbsent;
                            double dLeave;
                            int iSrNo = 1;
                            foreach (System.Data.DataRow dr in dtFiltered.Rows)
                            {
                                dr["SrNo"] = iSrNo;

                                dPresent = Convert.ToDouble(dr["Present"]);
                                dAbsent = Convert.ToDouble(dr["Absent"]);
                                dLeave = Convert.ToDouble(dr["Leave"]);
                                dTotWorking = dPresent + dAbsent + dLeave;

                                dr["Total"] = dTotWorking;
                                iSrNo++;
                            }

                            //Write Rows - Data
                            Int32 iTotalPrintCount = 0;

                            irow++;

                            // SrNo is written from its own counter and centred.
                            iSrNo = 1;
                            foreach (System.Data.DataRow dr in dtFiltered.Rows)
                            {
                                total_cols = 1;
                                foreach (DataColumn dc in dtFiltered.Columns)
                                {
                                    if (dc.ColumnName.Equals("SrNo"))
                                    {
                                        ws.Cells[irow, total_cols].Value = iSrNo;
                                        ws.Cells[irow, total_cols].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    }
                                    else
                                    {

                                        // Cells keep a numeric value only for double, int and
                                        // float, which are right aligned. Strings are written as
                                        // text, and DateTime values as centred text. A value of
                                        // any other type, such as decimal or DBNull, leaves the
                                        // cell empty.
                                        if (dr[dc].GetType() == typeof(System.Double) || dr[dc].GetType() == typeof(Int32) || dr[dc].GetType() == typeof(float)) //Check the variable is double or not
                                        {
                                            ws.Cells[irow, total_cols].Value = dr[dc];
                                            ws.Cells[irow, total_cols].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                        }

                                        if(dr[dc].GetType() == typeof(string))
                                        {
                                            ws.Cells[irow, total_cols].Value = dr[dc].ToString();
                                        }

                                        if (dr[dc].GetType() == typeof(DateTime))
                                        {
                                            ws.Cells[irow, total_cols].Value = dr[dc].ToString();
                                            ws.Cells[irow, total_cols].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        }
                                        

                                    }

                                    total_cols = total_cols + 1;
                                }

                                //increment counter
                                irow++;
                                iSrNo = iSrNo + 1;
                                iTotalPrintCount = iTotalPrintCount + 1;

                            }

                            // With totals on, one row is skipped before the count line.
                            if (bPrintTotal == true)
                            {
                                irow++;
                                ws.Cells["A" + irow].Value = "Total Records : " + iTotalPrintCount;
                            }

                            // The border runs from the header row to the row just above irow,
                            // across columns A to the caption count. That row is the last data
                            // row, or the skipped row above the total line when totals are on.
                            Int32 iTotalRow = irow - 1;

                            using (ExcelRange r = ws.Cells[irowheader, 1, iTotalRow, iOffSet])
                            {
                                r.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                                r.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                                r.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                                r.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                            }
                                   // irow now points at the row where the next group line goes.
                                   irow++;
                        }

                        // Records the group just written so its remaining subgroup combinations
                        // are skipped.
                        strPreviousGroupValue = dtGroup.Rows[i][sGroupCol].ToString(); ;
                    }
                }

                // The grand total counts all source rows, regardless of grouping.
                irow = irow + 2;
                ws.Cells["A" + irow].Value = "Total Records : " + dtReport.Rows.Count;

                // Unlike the detail export, there is no autofit here; only column A's width is
                // set.
                ws.Column(1).Width = 10;

                //Stream the file to response
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // The download name is the report title with an .xlsx extension.
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(xlPackage.GetAsByteArray());
                // Response.End ends the request after the workbook bytes are written.
                HttpContext.Current.Response.End();
            }
        } //end export report

        #endregion

    }
}
