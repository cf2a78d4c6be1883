/*
 * Builds Excel workbooks with EPPlus from DataTables and either streams them to the browser as a
 * download or, for the mailed monthly report, saves them to a folder on the server. It also signs
 * the user out. The two monthly core-hours methods write one row per distinct employee and three
 * columns per calendar day from the from date through the to date. Each day's three cells are
 * filled from the rows that a DataView filter matches on employee id and formatted date. The
 * time-card and tabular methods copy selected columns under a row of captions starting at row 4.
 * Every download path ends the response once the bytes are written.
 */
using OfficeOpenXml.Style;
using System;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Data;
using OfficeOpenXml;
using SmartMISWebApiService.Models;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        /// <summary>
        /// Streams a grid with fixed captions in columns 2–5 and then a three-column block per day.
        /// For 1 to 3 of a month, the blocks sit at columns 6–8, 9–11 and 12–14, and iLastCol ends
        /// at 14. Rows 3–5 hold the captions, and the first employee lands on row 6. Column 1 is
        /// left empty in every row. sFromDate and sToDate are only used in the title text, while
        /// dtFrom and dtTo drive the day loops.
        /// </summary>
        public void ExportMonthlyCoreHRSXLReport(
            DataTable dtReport,
            String sFromDate,
            String sToDate,
            DateTime dtFrom,
            DateTime dtTo,
            String sReportTitle,
            String sGroupCol,
            String sSubGroupCol,
            String[] DisplayColumns,
            String[] PrintColumns,
            int iReportIndex)
        {
            using (ExcelPackage pck = new ExcelPackage())
            {
                //Create the worksheet
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(sReportTitle);
                // The narrow default width applies only until AutoFitColumns runs near the end.
                ws.DefaultColWidth = 3;
                ws.Cells.Style.Font.Size = 8;
                ws.Cells.Style.Font.Name = "Verdana";

                //Add properties to the workbook.
                pck.Workbook.Properties.Company = "";
                pck.Workbook.Properties.Author = "";
                pck.Workbook.Properties.Subject = "Report : " + sReportTitle;
                pck.Workbook.Properties.Title = sReportTitle;

                //Print Header details
                ws.Cells["A1"].Value = "Monthly "+ sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                // Styles A1:A2, but only A1 gets a value in this method.
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                int iRow = 3;
                int iCol = 0;
                DateTime dtFromDate = dtFrom;
                DateTime dtToDate = dtTo;

                //Heading
                iCol++;
                // Employee rows reset to this column, so their cells line up with the captions at
                // columns iStartCol+1 to iStartCol+4.
                int iStartCol = iCol;
                // These captions go on row iRow+2 (row 5), the same row as each day's "Wrk
                // HRS"/"Core Hrs"/"LoginHrs" labels.
                ws.Cells[iRow + 2, iCol + 1].Value = "SrNo";
                ws.Cells[iRow + 2, iCol + 2].Value = "Emp code";
                ws.Cells[iRow + 2, iCol + 3].Value = "Department";
                ws.Cells[iRow + 2, iCol + 4].Value = "Name";
                ws.Cells[iRow + 2, iCol + 1].Style.Font.Bold = true;
                ws.Cells[iRow + 2, iCol + 2].Style.Font.Bold = true;
                ws.Cells[iRow + 2, iCol + 3].Style.Font.Bold = true;
                ws.Cells[iRow + 2, iCol + 4].Style.Font.Bold = true;

                iCol = iCol + 4;
                // iRow is now 4, so each day writes its date on row 3 (iRow-1), fixed text on row
                // 4 and labels on row 5 (iRow+1).
                iRow++;
                // The loop includes dtTo. If dtFrom is after dtTo, no day columns are written and
                // iLastCol stays at 5.
                for (; dtFromDate <= dtToDate; dtFromDate = dtFromDate.AddDays(1))
                {
                    // The same dd-MMM-yyyy pattern is used in the row filter below, so a heading
                    // and the data under it refer to the same date.
                    string sDate = String.Format("{0:dd-MMM-yyyy}", dtFromDate);
                    ws.Cells[iRow - 1, iCol + 1].Value = sDate;
                    ws.Cells[iRow - 1, iCol + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ws.Cells[iRow - 1, iCol + 1].Style.Font.Bold = true;
                    // Merges the three cells of row 3 so one date caption spans the whole day
                    // block.
                    ws.Cells[iRow - 1, iCol + 1, iRow - 1, iCol + 3].Merge = true;
                    ws.Cells[iRow - 1, iCol + 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    // Sets a style on the whole of row 4. Repeating it on each day has no further
                    // effect.
                    ws.Row(iRow).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ws.Cells[iRow, iCol + 1].Value = "09:00";
                    ws.Cells[iRow, iCol + 2].Value = "07:30";
                    ws.Cells[iRow, iCol + 3].Value = "In/Out";
                    ws.Cells[iRow + 1, iCol + 1].Value = "Wrk HRS";
                    ws.Cells[iRow + 1, iCol + 2].Value = "Core Hrs";
                    ws.Cells[iRow + 1, iCol + 3].Value = "LoginHrs";
                    ws.Cells[iRow + 1, iCol + 1].Style.Font.Bold = true;
                    ws.Cells[iRow + 1, iCol + 2].Style.Font.Bold = true;
                    ws.Cells[iRow + 1, iCol + 3].Style.Font.Bold = true;
                    // Moves to the next day's three-column block.
                    iCol = iCol + 3;
                }

                // iRow becomes 5, the last caption row. Each employee increments it before
                // writing, so the first data row is 6.
                iRow++;
                // The column of the last day block sets the right edge of the border range.
                int iLastCol = iCol;
                //Data
                DataTable dt = new DataTable();
                // Copies the rows visible through the caller's DefaultView into a separate table,
                // so filtering dv below leaves dtReport's view untouched.
                dt = dtReport.DefaultView.ToTable();
                // Distinct on all four columns gives one output row per distinct combination. An
                // employee id seen with two departments or names therefore gets two rows. The
                // mixed-case names used later still resolve, because DataRow column lookup falls
                // back to a case-insensitive match.
                DataTable dtEmpID = dtReport.DefaultView.ToTable(true, new String[] { "EMPID", "EMPCODE", "EMPNAME", "DEPARTMENT" });
                DataView dv = new DataView(dt);
                String sEmpID = "";

                dtFromDate = dtFrom; dtToDate = dtTo;
                int iCnt = 0;
                foreach (DataRow drEmp in dtEmpID.Rows)
                {
                    // iCnt is the serial number in the SrNo column and counts output rows, not
                    // source rows.
                    iCnt++; iRow++;
                    sEmpID = drEmp["Empid"].ToString();
                    iCol = iStartCol;
                    ws.Cells[iRow, iCol + 1].Value = iCnt;
                    ws.Cells[iRow, iCol + 2].Value = drEmp["Empcode"].ToString();
                    ws.Cells[iRow, iCol + 3].Value = drEmp["Department"].ToString();
                    ws.Cells[iRow, iCol + 4].Value = drEmp["EmpName"].ToString();

                    iCol = iCol + 4;
                    // Restarts the date cursor for each employee, so the cells fill the same day
                    // blocks as the headings.
                    dtFromDate = dtFrom; dtToDate = dtTo;
                    for (; dtFromDate <= dtToDate; dtFromDate = dtFromDate.AddDays(1))
                    {
                        // Matches the Date column as text against the formatted day. A day with no
                        // match leaves its three cells empty, but the column still advances below.
                        dv.RowFilter = "Empid='" + sEmpID + "' AND Date='" + String.Format("{0:dd-MMM-yyyy}", dtFromDate) + "'";
                        if (dv.Count > 0)
                        {
                            DataTable dtSheet = new DataTable();
                            dv.Sort = "EmpCode";
                            // DisplayColumns must name WorkHrs, CoreHrs and InoutHrs. A name
                            // missing from dt makes ToTable throw, and a name left out of
                            // DisplayColumns makes the lookups below throw.
                            dtSheet = dv.ToTable(false, DisplayColumns);
                            // When several rows match the same employee and day, each one
                            // overwrites the same three cells. The last row in EmpCode order is
                            // the one that stays.
                            foreach (DataRow dr in dtSheet.Rows)
                            {
                                ws.Cells[iRow, iCol + 1].Value = dr["WorkHrs"].ToString();
                                ws.Cells[iRow, iCol + 2].Value = dr["CoreHrs"].ToString();
                                ws.Cells[iRow, iCol + 3].Value = dr["InoutHrs"].ToString();
                            }
                        }
                        // Advances even when nothing matched, keeping later days aligned with
                        // their headings.
                        iCol = iCol + 3;
                    }
                }
                // Steps one row past the last employee. Column A of that row is styled, but no
                // value is written to it here.
                iRow++;
                ws.Cells["A" + iRow.ToString()].Style.Font.Bold = true; ws.Cells["A" + iRow.ToString()].Style.Font.Size = 12;

                // Borders run from the caption rows to iRow. For example, with 3 days and 2
                // employees on rows 6–7, iRow is 8 and the range is rows 3–8, columns 1–14.
                int colCnt = iLastCol; int rowNo = 3; int rows2Print = iRow;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                // Column 1's fixed width is set after auto-fit, so it overrides the fitted width.
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                ws.Column(1).Width = 10;
                // Freezes rows 1–4 above row 5. No columns are frozen because the column argument
                // is 1.
                ws.View.FreezePanes(5, 1);

                //Write it back to the client
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // The report title is used as the download file name, inside quotes.
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(pck.GetAsByteArray());
                // Ending the response stops further processing of the request once the workbook
                // bytes have been written.
                HttpContext.Current.Response.End();
            }
        }


        /// <summary>
        /// Builds the same grid as ExportMonthlyCoreHRSXLReport. Here the date range is read from
        /// the data itself, and the workbook is saved as a file on the server instead of being sent
        /// to the browser.
        /// </summary>
        public void ExportDBMailMonthlyCoreHRSXLReport(
            string sReptto,
            DataTable dtReport,
            String sReportTitle,
            String sGroupCol,
            String sSubGroupCol,
            String[] DisplayColumns,
            String[] PrintColumns)
        {
            string sFromDate, sToDate;
            // The FromDate and ToDate of the first row set the range for the whole report, parsed
            // with the current culture. An empty dtReport throws here, before any workbook is
            // created.
            DateTime dtFrom = Convert.ToDateTime(dtReport.Rows[0]["FromDate"].ToString());
            DateTime dtTo = Convert.ToDateTime(dtReport.Rows[0]["ToDate"].ToString());
            // These strings are only used in the A1 title.
            sFromDate = dtFrom.ToString("dd-MMM-yyyy");
            sToDate = dtTo.ToString("dd-MMM-yyyy");


            using (ExcelPackage pck = new ExcelPackage())
            {
                //Create the worksheet
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(sReportTitle);
                ws.DefaultColWidth = 3;
                ws.Cells.Style.Font.Size = 8;
                ws.Cells.Style.Font.Name = "Verdana";

                //Add properties to the workbook.
                pck.Workbook.Properties.Company = "";
                pck.Workbook.Properties.Author = "";
                pck.Workbook.Properties.Subject = "Report : " + sReportTitle;
                pck.Workbook.Properties.Title = sReportTitle;

                //Print Header details
                ws.Cells["A1"].Value = "Monthly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                int iRow = 3;
                int iCol = 0;
                DateTime dtFromDate = dtFrom;
                DateTime dtToDate = dtTo;

                //Heading
                iCol++;
                // As in the streamed version, captions sit in columns 2–5 and day blocks start at
                // column 6.
                int iStartCol = iCol;
                ws.Cells[iRow + 2, iCol + 1].Value = "SrNo";
                ws.Cells[iRow + 2, iCol + 2].Value = "Emp code";
                ws.Cells[iRow + 2, iCol + 3].Value = "Department";
                ws.Cells[iRow + 2, iCol + 4].Value = "Name";
                ws.Cells[iRow + 2, iCol + 1].Style.Font.Bold = true;
                ws.Cells[iRow + 2, iCol + 2].Style.Font.Bold = true;
                ws.Cells[iRow + 2, iCol + 3].Style.Font.Bold = true;
                ws.Cells[iRow + 2, iCol + 4].Style.Font.Bold = true;

                iCol = iCol + 4;
                iRow++;
                // Writes the date caption, fixed text and labels for each day from dtFrom through
                // dtTo inclusive.
                for (; dtFromDate <= dtToDate; dtFromDate = dtFromDate.AddDays(1))
                {
                    string sDate = String.Format("{0:dd-MMM-yyyy}", dtFromDate);
                    ws.Cells[iRow - 1, iCol + 1].Value = sDate;
                    ws.Cells[iRow - 1, iCol + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ws.Cells[iRow - 1, iCol + 1].Style.Font.Bold = true;
                    ws.Cells[iRow - 1, iCol + 1, iRow - 1, iCol + 3].Merge = true;
                    ws.Cells[iRow - 1, iCol + 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    ws.Row(iRow).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ws.Cells[iRow, iCol + 1].Value = "09:00";
                    ws.Cells[iRow, iCol + 2].Value = "07:30";
                    ws.Cells[iRow, iCol + 3].Value = "In/Out";
                    ws.Cells[iRow + 1, iCol + 1].Value = "Wrk HRS";
                    ws.Cells[iRow + 1, iCol + 2].Value = "Core Hrs";
                    ws.Cells[iRow + 1, iCol + 3].Value = "LoginHrs";
                    ws.Cells[iRow + 1, iCol + 1].Style.Font.Bold = true;
                    ws.Cells[iRow + 1, iCol + 2].Style.Font.Bold = true;
                    ws.Cells[iRow + 1, iCol + 3].Style.Font.Bold = true;
                    iCol = iCol + 3;
                }

                iRow++;
                int iLastCol = iCol;
                //Data
                DataTable dt = new DataTable();
                dt = dtReport.DefaultView.ToTable();
                // One row per distinct employee id, code, name and department combination.
                DataTable dtEmpID = dtReport.DefaultView.ToTable(true, new String[] { "EMPID", "EMPCODE", "EMPNAME", "DEPARTMENT" });
                DataView dv = new DataView(dt);
                String sEmpID = "";

                dtFromDate = dtFrom; dtToDate = dtTo;
                int iCnt = 0;
                foreach (DataRow drEmp in dtEmpID.Rows)
                {
                    iCnt++; iRow++;
                    sEmpID = drEmp["Empid"].ToString();
                    iCol = iStartCol;
                    ws.Cells[iRow, iCol + 1].Value = iCnt;
                    ws.Cells[iRow, iCol + 2].Value = drEmp["Empcode"].ToString();
                    ws.Cells[iRow, iCol + 3].Value = drEmp["Department"].ToString();
                    ws.Cells[iRow, iCol + 4].Value = drEmp["EmpName"].ToString();

                    iCol = iCol + 4;
                    // Resets the date cursor for each employee so the day cells align with the
                    // captions.
                    dtFromDate = dtFrom; dtToDate = dtTo;
                    for (; dtFromDate <= dtToDate; dtFromDate = dtFromDate.AddDays(1))
                    {
                        // The filter date uses the same dd-MMM-yyyy pattern as the headings.
                        dv.RowFilter = "Empid='" + sEmpID + "' AND Date='" + String.Format("{0:dd-MMM-yyyy}", dtFromDate) + "'";
                        if (dv.Count > 0)
                        {
                            DataTable dtSheet = new DataTable();
                            dv.Sort = "EmpCode";
                            dtSheet = dv.ToTable(false, DisplayColumns);
                            // The last matching row for the day decides the three cell values.
                            foreach (DataRow dr in dtSheet.Rows)
                            {
                                ws.Cells[iRow, iCol + 1].Value = dr["WorkHrs"].ToString();
                                ws.Cells[iRow, iCol + 2].Value = dr["CoreHrs"].ToString();
                                ws.Cells[iRow, iCol + 3].Value = dr["InoutHrs"].ToString();
                            }
                        }
                        iCol = iCol + 3;
                    }
                }
                iRow++;
                ws.Cells["A" + iRow.ToString()].Style.Font.Bold = true; ws.Cells["A" + iRow.ToString()].Style.Font.Size = 12;

                // The border range covers rows 3 to one past the last employee and columns 1 to
                // the last day block.
                int colCnt = iLastCol; int rowNo = 3; int rows2Print = iRow;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                ws.Column(1).Width = 10;
                // Rows 1–4 stay visible while scrolling.
                ws.View.FreezePanes(5, 1);

                /*******************************************************/
                //Save Excel in FileServer
                String fileStorePath = System.Web.HttpContext.Current.Server.MapPath("MailReports");
                System.IO.FileInfo objFI;
                // The file is named after sReptto, so a later run for the same recipient replaces
                // the earlier file.
                objFI = new FileInfo(Path.Combine(fileStorePath, sReptto + ".xlsx"));
                if (objFI.Exists)
                { //If file found, delete it    
                    objFI.Delete();
                }

                // FileInfo.ToString returns the path the object was built with, so this writes to
                // the same path that was checked above.
                pck.SaveAs(new FileInfo(objFI.ToString()));
            }
        } //Monthly Excel FileGen

        /// <summary>
        /// Sends a "TimeCard" sheet with the title in A1 and the print date in A2. PrintColumns
        /// captions go on row 4, and the data rows follow, sorted by SrNo. The SrNo column is not
        /// written, so PrintColumns should hold one caption per remaining display column.
        /// </summary>
        public void ExportTimeCardReport(
            DataTable dtReport,
            String sReportTitle,
            String[] DisplayColumns,
            String[] PrintColumns)
        {
            using (ExcelPackage pck = new ExcelPackage())
            {
                //Create the worksheet
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add("TimeCard");

                //Add properties to the workbook.
                pck.Workbook.Properties.Company = "";
                pck.Workbook.Properties.Author = "";
                pck.Workbook.Properties.Subject = "Time Card Report";
                pck.Workbook.Properties.Title = "Time Card Report";
                
                //Print Header details
                ws.Cells["A1"].Value = sReportTitle;
                ws.Cells["A2"].Value = "Printed on : " + DateTime.Now.ToString("dd-MMM-yyyy");
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.Font.Size = 11;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                int iRow = 4;
                int iCol = 0;
                foreach (String sTitle in PrintColumns)
                {
                    ws.Cells[iRow, iCol + 1].Value = sTitle;
                    ws.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                    iCol++;
                }

                //Filter only data to be printed              
                DataTable dtTmp = new DataTable();
                // Setting the sort on the caller's DefaultView leaves it sorted after this
                // returns. dtReport must contain an SrNo column.
                dtReport.DefaultView.Sort = "SrNo";
                dtTmp = dtReport.DefaultView.ToTable(false, DisplayColumns);
                iRow++;
                foreach (DataRow dr in dtTmp.Rows)
                {
                    iCol = 1;
                    foreach (DataColumn dc in dtTmp.Columns)
                    {
                        // Skipping SrNo moves later values one column left, because iCol only
                        // advances when a cell is written.
                        if (dc.ColumnName != "SrNo")
                        {
                            ws.Cells[iRow, iCol].Value = dr[dc].ToString();
                            iCol++;
                        }
                    }
                    iRow++;
                }

                // Widths are fixed for columns 1–16 whatever the number of columns actually
                // written.
                ws.Column(1).Width = 11;
                ws.Column(2).Width = 5;
                ws.Column(3).Width = 9;
                ws.Column(4).Width = 9;
                ws.Column(5).Width = 11;
                ws.Column(6).Width = 11;
                ws.Column(7).Width = 9;
                ws.Column(8).Width = 14;
                ws.Column(9).Width = 9;
                ws.Column(10).Width = 14;
                ws.Column(11).Width = 9;
                ws.Column(12).Width = 9;
                ws.Column(13).Width = 6;
                ws.Column(14).Width = 30;
                ws.Column(15).Width = 14;
                ws.Column(16).Width = 19;

                // One column fewer than dtTmp accounts for the skipped SrNo. For example, 17
                // display columns including SrNo give borders over columns 1–16.
                int colCnt = dtTmp.Columns.Count - 1;
                // Covers the caption row 4 plus one row per source row. Ten rows give borders over
                // rows 4–14.
                int rowNo = 4; int rows2Print = dtReport.Rows.Count + 4;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                //Write it back to the client
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // The download name is fixed and does not depend on the title.
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=" +  "TimeCardDetails.xlsx");
                HttpContext.Current.Response.BinaryWrite(pck.GetAsByteArray());
                HttpContext.Current.Response.End();                
            }
        }

        /// <summary>
        /// Sends a sheet named after the title. Every DisplayColumns value is written in view order
        /// with no sort and no skipped column, under the PrintColumns captions on row 4.
        /// </summary>
        public void ExportXLTablularReport(
            DataTable dtReport,
            String sReportTitle,
            String[] DisplayColumns,
            String[] PrintColumns)
        {
            using (ExcelPackage pck = new ExcelPackage())
            {
                //Create the worksheet
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(sReportTitle);

                //Add properties to the workbook.
                pck.Workbook.Properties.Company = "";
                pck.Workbook.Properties.Author = "";
                pck.Workbook.Properties.Subject = sReportTitle;
                pck.Workbook.Properties.Title = sReportTitle;

                //Print Header details
                ws.Cells["A1"].Value = sReportTitle;
                ws.Cells["A2"].Value = "Printed on : " + DateTime.Now.ToString("dd-MMM-yyyy");
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.Font.Size = 11;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                int iRow = 4;
                int iCol = 0;
                foreach (String sTitle in PrintColumns)
                {
                    ws.Cells[iRow, iCol + 1].Value = sTitle;
                    ws.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                    iCol++;
                }

                //Filter only data to be printed              
                DataTable dtTmp = new DataTable();
                // Takes the rows in the caller's DefaultView order and filter, keeping only
                // DisplayColumns in the given order.
                dtTmp = dtReport.DefaultView.ToTable(false, DisplayColumns);
                iRow++;
                foreach (DataRow dr in dtTmp.Rows)
                {
                    iCol = 1;
                    foreach (DataColumn dc in dtTmp.Columns)
                    {
                        ws.Cells[iRow, iCol].Value = dr[dc].ToString();
                        iCol++;
                    }
                    iRow++;
                }

                // All dtTmp columns are written here, so the border spans their full count.
                int colCnt = dtTmp.Columns.Count;
                // Border rows are counted from dtReport.Rows: row 4 for captions plus one per row.
                int rowNo = 4; int rows2Print = dtReport.Rows.Count + 4;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                //Write it back to the client
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" +  sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(pck.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }
        /// <summary>
        /// sFileName names the sheet, the workbook properties and the download, while sReportTitle
        /// goes only into A1. The body follows the time-card layout: rows sorted by SrNo, with SrNo
        /// left out of the output.
        /// </summary>
        public void ExportXLTablularReport(
            DataTable dtReport,
           String sReportTitle,
           String sFileName,
           String[] DisplayColumns,
           String[] PrintColumns)
        {
            using (ExcelPackage pck = new ExcelPackage())
            {
                //Create the worksheet
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(sFileName);

                //Add properties to the workbook.
                pck.Workbook.Properties.Company = "";
                pck.Workbook.Properties.Author = "";
                pck.Workbook.Properties.Subject = sFileName;
                pck.Workbook.Properties.Title = sFileName;

                //Print Header details
                ws.Cells["A1"].Value = sReportTitle;
                ws.Cells["A2"].Value = "Printed on : " + DateTime.Now.ToString("dd-MMM-yyyy");
                ws.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                ws.Cells[1, 1, 2, 1].Style.Font.Size = 11;
                ws.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                int iRow = 4;
                int iCol = 0;
                foreach (String sTitle in PrintColumns)
                {
                    ws.Cells[iRow, iCol + 1].Value = sTitle;
                    ws.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                    iCol++;
                }

                //Filter only data to be printed              
                DataTable dtTmp = new DataTable();
                // The sort stays on the caller's DefaultView, and SrNo must exist in dtReport.
                dtReport.DefaultView.Sort = "SrNo";
                dtTmp = dtReport.DefaultView.ToTable(false, DisplayColumns);
                iRow++;
                foreach (DataRow dr in dtTmp.Rows)
                {
                    iCol = 1;
                    foreach (DataColumn dc in dtTmp.Columns)
                    {
                        // Later columns shift left by one, because SrNo is skipped without
                        // advancing iCol.
                        if (dc.ColumnName != "SrNo")
                        {
                            ws.Cells[iRow, iCol].Value = dr[dc].ToString();
                            iCol++;
                        }
                    }
                    iRow++;
                }
                // Minus one matches the SrNo column that is not written.
                int colCnt = dtTmp.Columns.Count - 1;
                int rowNo = 4; int rows2Print = dtReport.Rows.Count + 4;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                ws.Cells[rowNo, 1, rows2Print, colCnt].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                //Write it back to the client
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sFileName + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(pck.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Ends the forms-authentication login and the session, deletes both cookies in the
        /// browser, then sends the user to the login page.
        /// </summary>
        public void LoginSignout()
        {
            System.Web.Security.FormsAuthentication.SignOut();
            // Abandoning the session takes effect at the end of the request.
            HttpContext.Current.Session.Abandon();

            //Expire the authentication and session cookies
            HttpCookie formsCookie = new HttpCookie(System.Web.Security.FormsAuthentication.FormsCookieName, "");
            formsCookie.Expires = DateTime.Now.AddYears(-1);
            HttpContext.Current.Response.Cookies.Add(formsCookie);

            // Expires the session cookie under its default name in the same way.
            HttpCookie sessionCookie = new HttpCookie("ASP.NET_SessionId", "");
            sessionCookie.Expires = DateTime.Now.AddYears(-1);
            HttpContext.Current.Response.Cookies.Add(sessionCookie);
            // The relative login page URL is resolved against the current request, and the
            // redirect ends the response.
            HttpContext.Current.Response.Redirect("login.aspx");
        }
    }
}
