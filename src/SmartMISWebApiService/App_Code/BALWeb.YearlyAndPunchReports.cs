/*
 * Builds grouped Excel workbooks from a report DataTable with EPPlus and sends them to the current
 * HTTP response as an .xlsx download. Both methods follow the same flow. They write a title and a
 * bold header row, then reduce the data to distinct Location/Company rows plus the chosen group
 * and subgroup columns. They walk those rows, printing coloured section headers whenever a value
 * changes, and under each header the matching report rows sorted by EmpCode. A later row for the
 * same employee prints only a block of value columns, placed under the first row's values. A
 * total-records line, column sizing and frozen header rows finish the sheet before the response is
 * ended.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.Security;
using System.Web.Configuration;
using System.Data.OleDb;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        /// <summary>
        /// Yearly variant. iReportIndex decides whether the ROWID header is printed, whether an
        /// employee can span several rows, and which columns mark the end of the value block.
        /// dtReport must hold Location, Company, EmpCode and every column used for grouping.
        /// sGroupCol and sSubGroupCol are either a column name, "Shift", or "Employee" for no extra
        /// section.
        /// </summary>
        public void ExportYearlyXLReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle, string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns, int iReportIndex)
        {
            // The package is disposed when the block exits, after its bytes have been written to
            // the response.
            using (ExcelPackage ep = new ExcelPackage())
            {
                ExcelWorksheet ws = ep.Workbook.Worksheets.Add(sReportTitle);
                // Narrow default width; columns with content are widened later by AutoFitColumns.
                ws.DefaultColWidth = 3;
                ws.Cells.Style.Font.Size = 8;
                ws.Cells.Style.Font.Name = "Verdana";

                ep.Workbook.Properties.Company = "";
                ep.Workbook.Properties.Author = "";
                ep.Workbook.Properties.Subject = "Report : " + sReportTitle;
                ep.Workbook.Properties.Title = sReportTitle;
                // Row 1 holds the title, row 2 stays empty and row 3 gets the column headers,
                // which is why panes are frozen at row 4 below.
                ws.Cells["A1"].Value = "Yearly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                // icol is zero-based here and converted to a one-based sheet column with icol + 1.
                int irow = 3, icol = 0;
                foreach (string sColumn in PrintColumns)
                {
                    if (iReportIndex == 1)
                    {
                        // Report 1 prints every header, including ROWID.
                        ws.Cells[irow, icol + 1].Value = sColumn;
                        ws.Cells[irow, icol + 1].Style.Font.Bold = true;
                    }
                    else
                    {
                        // Other reports leave the ROWID header cell blank, but icol still advances
                        // below, so later headers keep the column that their data uses.
                        if (!sColumn.Equals("ROWID"))
                        {
                            ws.Cells[irow, icol + 1].Value = sColumn;
                            ws.Cells[irow, icol + 1].Style.Font.Bold = true;
                        }
                    }
                    if (sColumn.Equals("Sr.No"))
                    {
                        // Centres column A of the header row, the column the running serial number
                        // is written to.
                        ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    }
                    icol++;
                }

                // dtGroup holds one row per section, and iGroupFilter records which columns it
                // carries: 1 is Location and Company, 2 adds the group column, 3 adds the subgroup
                // column, and 4 adds both.
                DataTable dtGroup = null;
                int iGroupFilter = 0;
                // A choice of Shift refers to the ShiftCode column, so both choices are mapped
                // before they are used as column names and in filters.
                if (sGroupCol.Equals("Shift"))
                {
                    sGroupCol = "ShiftCode";
                }

                if (sSubGroupCol.Equals("Shift"))
                {
                    sSubGroupCol = "ShiftCode";
                }

                // Employee adds no section column, because rows are sorted and split by EmpCode
                // further down. The four conditions exclude each other and cover every
                // combination, so exactly one of them assigns dtGroup.
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee")) //Sort By EmpCode Only
                {
                    // With distinct set, ToTable keeps the first occurrence of each combination,
                    // in the order of the default view.
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company" });
                    iGroupFilter = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol });
                    iGroupFilter = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol });
                    iGroupFilter = 3;
                }

                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol });
                    iGroupFilter = 4;
                }

                // Section output starts on row 4, right under the headers.
                irow++;
                // These hold the current section's values and are reused to build the row filter
                // after the headers are printed.
                string sCheckComp, sCheckLoc, sCheckGroup, sCheckSubGroup;
                sCheckGroup = null;
                sCheckSubGroup = null;
                // Counts the serial numbers written, which is the figure printed as Total Records.
                int iRecordCount = 0;
                for (int irowcount = 0; irowcount <= dtGroup.Rows.Count - 1; irowcount++)
                {
                    // The first section always prints Location, Company and, when there is a group
                    // column, its value, with nothing to compare against.
                    if (irowcount == 0)
                    {
                        sCheckLoc = dtGroup.Rows[irowcount]["Location"].ToString();
                        ws.Cells["A" + irow].Value = "Location : " + sCheckLoc;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Red);
                        irow++;

                        sCheckComp = dtGroup.Rows[irowcount]["Company"].ToString();
                        ws.Cells["A" + irow].Value = "Company : " + sCheckComp;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Green);

                        if (iGroupFilter != 1)
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                irow++;
                                sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[irowcount][sGroupCol].ToString();
                                ws.Cells["A" + irow].Style.Font.Bold = true;
                                ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        // Later sections compare with the previous dtGroup row, so a header
                        // appears only when its value changes. Rows sharing a location or company
                        // must be adjacent in dtGroup for each header to appear once.
                        string sCompPrev, sLocPrev;
                        sLocPrev = dtGroup.Rows[irowcount - 1]["Location"].ToString();
                        sCheckLoc = dtGroup.Rows[irowcount]["Location"].ToString();
                        if (!sCheckLoc.Equals(sLocPrev))
                        {
                            // Advancing by two leaves a blank row before each new location.
                            irow += 2;
                            ws.Cells["A" + irow].Value = "Location : " + sCheckLoc;
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Red);
                        }

                        bool bNewCompany = false;
                        sCompPrev = dtGroup.Rows[irowcount - 1]["Company"].ToString();
                        sCheckComp = dtGroup.Rows[irowcount]["Company"].ToString();
                        // A new location forces a fresh Company header even when the company name
                        // is the same, so every location block starts with its company.
                        if (!sCheckComp.Equals(sCompPrev) || !sCheckLoc.Equals(sLocPrev))
                        {
                            irow++;
                            ws.Cells["A" + irow].Value = "Company : " + sCheckComp;
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Green);
                            bNewCompany = true;
                        }

                        if (iGroupFilter != 1)
                        {
                            // Under a new company the group header is always repeated; otherwise
                            // it prints only when the group value differs from the previous row.
                            if (bNewCompany)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    irow++;
                                    sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                    ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[irowcount][sGroupCol].ToString();
                                    ws.Cells["A" + irow].Style.Font.Bold = true;
                                    ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);

                                    sCompPrev = dtGroup.Rows[irowcount - 1][sGroupCol].ToString();
                                    sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    sCompPrev = dtGroup.Rows[irowcount - 1][sGroupCol].ToString();
                                    // sCheckGroup is refreshed on every row even when no header
                                    // prints, because the row filter below needs the current
                                    // value.
                                    sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                    if (!sCheckGroup.Equals(sCompPrev))
                                    {
                                        irow++;
                                        ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[irowcount][sGroupCol].ToString();
                                        ws.Cells["A" + irow].Style.Font.Bold = true;
                                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);
                                    }
                                }
                            }
                        }
                    }

                    // Moves to the row below the last header. Cases 3 and 4 write the subgroup
                    // header on this row, while in cases 1 and 2 it stays blank. Data starts one
                    // row lower, because each data row increments irow before writing.
                    irow++;

                    // A new view over the whole report for each section; RowFilter then narrows it
                    // to this section's rows.
                    DataView myfilter = new DataView(dtReport);

                    switch (iGroupFilter)
                    {
                        case 1:
                            // Single quotes inside values are doubled, as DataView filter syntax
                            // requires, so a value such as A'B is compared as one literal.
                            myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "'";
                            break;
                        case 2:
                            myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "' AND " + sGroupCol + "='" + sCheckGroup.Replace("'", "''") + "'";
                            break;
                        case 3:
                            // Always true here, since case 3 is chosen only when the subgroup is
                            // not Employee.
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                sCheckSubGroup = dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                                ws.Cells["A" + irow].Value = sSubGroupCol + " : " + dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                                ws.Cells["A" + irow].Style.Font.Bold = true;
                                ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Maroon);
                                myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sCheckSubGroup.Replace("'", "''") + "'";
                            }
                            break;
                        case 4:
                            sCheckSubGroup = dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                            ws.Cells["A" + irow].Value = sSubGroupCol + " : " + dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Maroon);
                            // Case 4 matches on all four columns, so each data block holds exactly
                            // one Location/Company/group/subgroup combination.
                            myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "' AND " + sGroupCol + "='" + sCheckGroup.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sCheckSubGroup.Replace("'", "''") + "'";
                            break;
                    }

                    // A section with no matching rows prints its headers only.
                    if (myfilter.Count > 0)
                    {
                        DataTable myfilteredtable = new DataTable();
                        // Sorting by EmpCode puts all rows of one employee next to each other,
                        // which the sPrevEmpCode comparison below depends on.
                        myfilter.Sort = "EmpCode";
                        // Columns follow the order of DisplayColumns, so the ordinals used for
                        // iFirstCol and iMaxCol depend on that order.
                        myfilteredtable = myfilter.ToTable(false, DisplayColumns);

                        // Reports 1, 5, 6 and 7 can have several rows per employee: the first
                        // prints the full row, and later ones print only the value block.
                        if (iReportIndex == 1 || iReportIndex == 5 || iReportIndex == 7 || iReportIndex == 6)
                        {
                            string sPrevEmpCode = "";
                            // The value block starts at ordinal 3, the fourth display column.
                            // Continuation rows write it from sheet column 4, so ordinal n lands
                            // in column n+1, the same column it has on the first row.
                            int iFirstCol = 3;
                            int iMaxCol;
                            // iMaxCol is the last ordinal of the value block: WORKHRS for report
                            // 1, Status for report 6, and the column before ROWID for reports 5
                            // and 7. Example: if ROWID is ordinal 10, ordinals 3 to 9 are written.
                            if (iReportIndex == 1)
                            {
                                iMaxCol = myfilteredtable.Columns["WORKHRS"].Ordinal;
                            }
                            else if (iReportIndex == 6)
                            {
                                iMaxCol = myfilteredtable.Columns["Status"].Ordinal;
                            }
                            else
                            {
                                iMaxCol = myfilteredtable.Columns["ROWID"].Ordinal;
                                iMaxCol--;
                            }

                            int iSrNoCount = 1;
                            foreach (DataRow myrow in myfilteredtable.Rows)
                            {
                                // A new EmpCode starts a full row. sPrevEmpCode starts out empty,
                                // so the first row takes this path unless its EmpCode is empty
                                // too.
                                if (!sPrevEmpCode.Equals(myrow["EmpCode"].ToString()))
                                {
                                    irow++;
                                    icol = 1;
                                    foreach (DataColumn dc in myfilteredtable.Columns)
                                    {
                                        // The SrNo cell gets a running number instead of its data
                                        // value. The number and iRecordCount advance once per
                                        // employee, not once per data row.
                                        if (dc.ColumnName == "SrNo")
                                        {
                                            ws.Cells[irow, icol].Value = iSrNoCount;
                                            ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                            iSrNoCount++;

                                            iRecordCount++;
                                            icol++;
                                        }
                                        else
                                        {
                                            // Report 1 writes every column on the first row. The
                                            // others skip ordinals past iMaxCol but still advance
                                            // icol, which leaves those cells empty.
                                            if (iReportIndex == 1)
                                                ws.Cells[irow, icol].Value = myrow[dc].ToString();
                                            else
                                            {
                                                if (dc.Ordinal <= iMaxCol)
                                                    ws.Cells[irow, icol].Value = myrow[dc].ToString();
                                            }
                                            icol++;
                                        }
                                    }
                                }
                                else
                                {
                                    // Continuation row: only ordinals iFirstCol to iMaxCol are
                                    // written, starting at column 4 so they line up under the
                                    // first row's values.
                                    icol = 4;
                                    irow++;
                                    foreach (DataColumn dc in myfilteredtable.Columns)
                                    {
                                        if (dc.Ordinal >= iFirstCol && dc.Ordinal <= iMaxCol)
                                        {

                                            // The raw value is written rather than its text, so
                                            // the number format applies to numeric cells.
                                            ws.Cells[irow, icol].Value = myrow[dc];
                                            ws.Cells[irow, icol].Style.Numberformat.Format = "#,##0.00";
                                            icol++;

                                        }
                                    }
                                }
                                // Remembered so the next row can tell whether it belongs to the
                                // same employee.
                                sPrevEmpCode = myrow["EmpCode"].ToString();
                            }
                        }
                        else
                        {
                            // All other reports print one full row per data row, each with its own
                            // serial number.
                            int iSrNo = 1;
                            foreach (DataRow myrow in myfilteredtable.Rows)
                            {
                                irow++;
                                icol = 1;
                                foreach (DataColumn dc in myfilteredtable.Columns)
                                {
                                    if (dc.ColumnName == "SrNo")
                                    {
                                        ws.Cells[irow, icol].Value = iSrNo;
                                        ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        iSrNo++;

                                        iRecordCount++;
                                        icol++;
                                    }
                                    else
                                    {
                                        ws.Cells[irow, icol].Value = myrow[dc].ToString();
                                        icol++;
                                    }
                                }
                            }
                        }
                    }
                }

                // Leaves a blank row before the total.
                irow += 2;
                ws.Cells["A" + irow].Value = "Total Records : " + iRecordCount;
                ws.Cells["A" + irow].Style.Font.Bold = true;
                ws.Cells["A" + irow].Style.Font.Size = 12;

                // Dimension spans every used cell; A1 is always set, so it is not null here.
                // Column A is then fixed at 10 so that the long title and section labels it holds
                // do not set its width.
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                ws.Column(1).Width = 10;
                // Freezes rows 1 to 3 (title, blank row, headers) so they stay visible while
                // scrolling; the column argument 1 freezes no columns.
                ws.View.FreezePanes(4, 1);

                // Sends the workbook as an .xlsx attachment named after the report title.
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(ep.GetAsByteArray());
                // Response.End stops processing of the request once the bytes are written, so code
                // after this call does not run normally.
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Monthly punch variant. Sectioning is the same as in ExportYearlyXLReport, with three
        /// differences. Every PrintColumns header is written, and a SrNo column is always added.
        /// Each employee's continuation rows carry the value block up to the column named "16",
        /// written as text.
        /// </summary>
        public void ExportMonthlyPunchReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle, string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns, int iReportIndex)
        {
            using (ExcelPackage ep = new ExcelPackage())
            {
                ExcelWorksheet ws = ep.Workbook.Worksheets.Add(sReportTitle);
                ws.DefaultColWidth = 3;
                ws.Cells.Style.Font.Size = 8;
                ws.Cells.Style.Font.Name = "Verdana";

                ep.Workbook.Properties.Company = "";
                ep.Workbook.Properties.Author = "";
                ep.Workbook.Properties.Subject = "Report : " + sReportTitle;
                ep.Workbook.Properties.Title = sReportTitle;
                // Same layout as the yearly sheet: title in A1, blank row 2, headers in row 3.
                ws.Cells["A1"].Value = "Monthly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                int irow = 3, icol = 0;
                foreach (string sColumn in PrintColumns)
                {
                    // Unlike the yearly export, no header is skipped, so PrintColumns must line up
                    // one-to-one with the written columns.
                    ws.Cells[irow, icol + 1].Value = sColumn;
                    ws.Cells[irow, icol + 1].Style.Font.Bold = true;
                    if (sColumn.Equals("Sr.No"))
                    {
                        ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    }
                    icol++;
                }

                DataTable dtGroup = null;
                int iGroupFilter = 0;
                if (sGroupCol.Equals("Shift"))
                {
                    sGroupCol = "ShiftCode";
                }

                if (sSubGroupCol.Equals("Shift"))
                {
                    sSubGroupCol = "ShiftCode";
                }

                // Same four-way choice of section columns as the yearly export, with the same
                // iGroupFilter values.
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee")) //Sort By EmpCode Only
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company" });
                    iGroupFilter = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol });
                    iGroupFilter = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol });
                    iGroupFilter = 3;
                }

                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol });
                    iGroupFilter = 4;
                }

                irow++;
                string sCheckComp, sCheckLoc, sCheckGroup, sCheckSubGroup;
                sCheckGroup = null;
                sCheckSubGroup = null;
                int iRecordCount = 0;
                // Headers print on changes from the previous dtGroup row, as in the yearly export,
                // so adjacent rows must share their location and company.
                for (int irowcount = 0; irowcount <= dtGroup.Rows.Count - 1; irowcount++)
                {
                    if (irowcount == 0)
                    {
                        sCheckLoc = dtGroup.Rows[irowcount]["Location"].ToString();
                        ws.Cells["A" + irow].Value = "Location : " + sCheckLoc;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Red);
                        irow++;

                        sCheckComp = dtGroup.Rows[irowcount]["Company"].ToString();
                        ws.Cells["A" + irow].Value = "Company : " + sCheckComp;
                        ws.Cells["A" + irow].Style.Font.Bold = true;
                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Green);

                        if (iGroupFilter != 1)
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                irow++;
                                sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[irowcount][sGroupCol].ToString();
                                ws.Cells["A" + irow].Style.Font.Bold = true;
                                ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        string sCompPrev, sLocPrev;
                        sLocPrev = dtGroup.Rows[irowcount - 1]["Location"].ToString();
                        sCheckLoc = dtGroup.Rows[irowcount]["Location"].ToString();
                        if (!sCheckLoc.Equals(sLocPrev))
                        {
                            irow += 2;
                            ws.Cells["A" + irow].Value = "Location : " + sCheckLoc;
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Red);
                        }

                        bool bNewCompany = false;
                        sCompPrev = dtGroup.Rows[irowcount - 1]["Company"].ToString();
                        sCheckComp = dtGroup.Rows[irowcount]["Company"].ToString();
                        if (!sCheckComp.Equals(sCompPrev) || !sCheckLoc.Equals(sLocPrev))
                        {
                            irow++;
                            ws.Cells["A" + irow].Value = "Company : " + sCheckComp;
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Green);
                            bNewCompany = true;
                        }

                        if (iGroupFilter != 1)
                        {
                            if (bNewCompany)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    irow++;
                                    sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                    ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[irowcount][sGroupCol].ToString();
                                    ws.Cells["A" + irow].Style.Font.Bold = true;
                                    ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);

                                    sCompPrev = dtGroup.Rows[irowcount - 1][sGroupCol].ToString();
                                    sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    sCompPrev = dtGroup.Rows[irowcount - 1][sGroupCol].ToString();
                                    sCheckGroup = dtGroup.Rows[irowcount][sGroupCol].ToString();
                                    if (!sCheckGroup.Equals(sCompPrev))
                                    {
                                        irow++;
                                        ws.Cells["A" + irow].Value = sGroupCol + " : " + dtGroup.Rows[irowcount][sGroupCol].ToString();
                                        ws.Cells["A" + irow].Style.Font.Bold = true;
                                        ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Blue);
                                    }
                                }
                            }
                        }
                    }

                    // The subgroup header, if any, uses this row, and data begins on the row below
                    // it.
                    irow++;

                    // The filter is rebuilt per section from the same escaped values as in the
                    // yearly export.
                    DataView myfilter = new DataView(dtReport);

                    switch (iGroupFilter)
                    {
                        case 1:
                            myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "'";
                            break;
                        case 2:
                            myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "' AND " + sGroupCol + "='" + sCheckGroup.Replace("'", "''") + "'";
                            break;
                        case 3:
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                sCheckSubGroup = dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                                ws.Cells["A" + irow].Value = sSubGroupCol + " : " + dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                                ws.Cells["A" + irow].Style.Font.Bold = true;
                                ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Maroon);
                                myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sCheckSubGroup.Replace("'", "''") + "'";
                            }
                            break;
                        case 4:
                            sCheckSubGroup = dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                            ws.Cells["A" + irow].Value = sSubGroupCol + " : " + dtGroup.Rows[irowcount][sSubGroupCol].ToString();
                            ws.Cells["A" + irow].Style.Font.Bold = true;
                            ws.Cells["A" + irow].Style.Font.Color.SetColor(Color.Maroon);
                            myfilter.RowFilter = "Location='" + sCheckLoc.Replace("'", "''") + "' AND Company='" + sCheckComp.Replace("'", "''") + "' AND " + sGroupCol + "='" + sCheckGroup.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sCheckSubGroup.Replace("'", "''") + "'";
                            break;
                    }

                    // Empty sections print headers only.
                    if (myfilter.Count > 0)
                    {
                        DataTable myfilteredtable = new DataTable();
                        // Sorting by EmpCode keeps each employee's rows together for the
                        // continuation logic below.
                        myfilter.Sort = "EmpCode";
                        myfilteredtable = myfilter.ToTable(false, DisplayColumns);
                        // Adds an empty integer SrNo column at ordinal 0, which shifts every
                        // display column one place to the right. Its cells are never read; the
                        // running number is written in their place.
                        myfilteredtable.Columns.Add("SrNo", typeof(int)).SetOrdinal(0);

                        string sPrevEmpCode = "";
                        int iMaxCol;
                        // With SrNo at ordinal 0, ordinal 3 is the third display column.
                        // Continuation rows still start at sheet column 4, the column ordinal 3
                        // occupies on the first row.
                        int iFirstCol = 3;
                        // The block ends at the column named "16". DisplayColumns must include it,
                        // or the lookup returns null and reading Ordinal throws.
                        iMaxCol = myfilteredtable.Columns["16"].Ordinal;
                        int iSrNoCount = 1;
                        foreach (DataRow myrow in myfilteredtable.Rows)
                        {
                            // Same split between first and continuation rows as the yearly export,
                            // keyed on EmpCode.
                            if (!sPrevEmpCode.Equals(myrow["EmpCode"].ToString()))
                            {
                                irow++;
                                icol = 1;
                                foreach (DataColumn dc in myfilteredtable.Columns)
                                {
                                    if (dc.ColumnName == "SrNo")
                                    {
                                        ws.Cells[irow, icol].Value = iSrNoCount;
                                        ws.Cells[irow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        iSrNoCount++;

                                        // Total Records counts employees, since this runs only on
                                        // each employee's first row.
                                        iRecordCount++;
                                        icol++;
                                    }
                                    else
                                    {
                                        // The first row writes every column as text, with no
                                        // iMaxCol cut-off.
                                        ws.Cells[irow, icol].Value = myrow[dc].ToString();
                                        icol++;
                                    }
                                }
                            }
                            else
                            {
                                icol = 4;
                                irow++;
                                foreach (DataColumn dc in myfilteredtable.Columns)
                                {
                                    if (dc.Ordinal >= iFirstCol && dc.Ordinal <= iMaxCol)
                                    {
                                        // Values are written as text with no number format, unlike
                                        // the yearly continuation rows.
                                        ws.Cells[irow, icol].Value = myrow[dc].ToString();
                                        icol++;
                                    }
                                }
                            }
                            sPrevEmpCode = myrow["EmpCode"].ToString();

                        }

                    }
                }

                // Leaves a blank row before the total.
                irow += 2;
                ws.Cells["A" + irow].Value = "Total Records : " + iRecordCount;
                ws.Cells["A" + irow].Style.Font.Bold = true;
                ws.Cells["A" + irow].Style.Font.Size = 12;

                // A1 is always set, so Dimension is not null; column A is then fixed at 10
                // whatever autofit chose.
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                ws.Column(1).Width = 10;
                // Keeps the title and header rows in view while scrolling.
                ws.View.FreezePanes(4, 1);

                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(ep.GetAsByteArray());
                // Ends the request after the workbook bytes are written.
                HttpContext.Current.Response.End();
            }
        }
    }
}
