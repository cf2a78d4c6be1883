/*
 * Builds an Excel workbook from a DataTable and sends it to the current HTTP response as an .xlsx
 * download. Both methods do this in the same order: write a title in A1 and headers from
 * PrintColumns on row 3, take the distinct Location/Company combinations (plus an optional group
 * and subgroup column) as sections, and print coloured headings wherever a level changes from the
 * previous section. For each section they filter the source rows, sort them by EmpCode and write
 * the DisplayColumns values below the headings. A single iRow counter is the only cursor into the
 * sheet, so every heading and data row must advance it. The yearly method first adds per-row
 * totals to the table it is given, and both finish with a record count, column sizing and the end
 * of the response.
 */
using System;
using System.Data;
using System.Web;
using System.Linq;
using OfficeOpenXml;
namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        #region Leave Reports
        /// <summary>
        /// Writes a monthly report in which one employee may span several source rows: the first
        /// row per EmpCode is written in full and later rows fill only a middle band of columns.
        /// dtReport must hold Location, Company and EmpCode plus any group columns, and
        /// DisplayColumns must include EmpCode and SanctionedName. A group or subgroup value of
        /// "Employee" means no grouping at that level. iReportIndex is not read here.
        /// </summary>
        public void ExportMonthlyLeaveInfoReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle,
           string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns, int iReportIndex)
        {
            // The package is disposed when the using block ends, after its bytes have been written
            // to the response.
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                ExcelWorksheet excelWorksheet = excelPackage.Workbook.Worksheets.Add(sReportTitle);
                // Width 3 and 8pt Verdana are the defaults for the whole sheet; columns that hold
                // data are auto-fitted at the end.
                excelWorksheet.DefaultColWidth = 3;
                excelWorksheet.Cells.Style.Font.Size = 8;
                excelWorksheet.Cells.Style.Font.Name = "Verdana";
                excelPackage.Workbook.Properties.Company = "";
                excelPackage.Workbook.Properties.Author = "";
                excelPackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                excelPackage.Workbook.Properties.Title = sReportTitle;

                // The title goes in A1; the bold, left-aligned style covers A1 and A2.
                excelWorksheet.Cells["A1"].Value = "Monthly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                excelWorksheet.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                excelWorksheet.Cells[1, 1, 2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;

                // iCol is zero-based here, so header N lands in Excel column N+1 on row 3.
                int iRow = 3; int iCol = 0;
                foreach (string sColumn in PrintColumns)
                {
                    excelWorksheet.Cells[iRow, iCol + 1].Value = sColumn;
                    excelWorksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                    // The header text "Sr.No" centres column 1 no matter where it appears in
                    // PrintColumns.
                    if (sColumn.Equals("Sr.No"))
                    {
                        excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    }
                    iCol++;
                }

                DataTable dtGroup = null; int iReportType = 0;
                // "Shift" is mapped to the ShiftCode column, which is then used for the distinct
                // table, the row filter and the heading label, so headings read "ShiftCode : ...".
                if (sGroupCol.Equals("Shift")) { sGroupCol = "ShiftCode"; }
                if (sSubGroupCol.Equals("Shift")) { sSubGroupCol = "ShiftCode"; }
                // Exactly one of the four conditions holds, so dtGroup is always set: type 1
                // groups by Location and Company only, 2 adds the group column, 3 adds the
                // subgroup column, and 4 adds both. ToTable(true, ...) keeps one row per distinct
                // combination, in the order each first appears in the unsorted view.
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company" }); iReportType = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol }); iReportType = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol }); iReportType = 3;
                }
                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol }); iReportType = 4;
                }
                // Headings start on row 4, directly under the header row.
                iRow++;
                string sGroup = null; string sGroupPrev = null;
                int iRecords = 0;
                // Each dtGroup row is one section of the sheet, with its own headings and filtered
                // data.
                for (int j = 0; j <= dtGroup.Rows.Count - 1; j++)
                {
                    // sLocation is assigned on both branches below before the filter reads it.
                    string sLocation, sCompany = "";
                    ////CALCULATE AND PERFORM GROUPING
                    if (j == 0)
                    {
                        // The first section prints every heading level it uses. Example for type
                        // 4: Location on row 4, Company on row 5, the group on row 6 and, after
                        // the iRow++ below, the subgroup on row 7. Type 3 skips the group heading
                        // because its group column is "Employee".
                        sLocation = dtGroup.Rows[j]["Location"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        iRow++;
                        sCompany = dtGroup.Rows[j]["Company"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                        if (iReportType != 1)
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                iRow++;
                                sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroup.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        // Each level is compared only with the previous dtGroup row. Headings
                        // therefore appear once per value only when dtReport is already ordered by
                        // Location, Company and group; otherwise the same heading is printed
                        // again.
                        string sLocationPrev = dtGroup.Rows[j - 1]["Location"].ToString();
                        sLocation = dtGroup.Rows[j]["Location"].ToString();
                        if (!sLocation.Equals(sLocationPrev))
                        {
                            // Skipping two rows leaves a blank line before each new location.
                            iRow += 2;
                            excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        }
                        bool bNewCompany = false;
                        string sCompanyPrev = dtGroup.Rows[j - 1]["Company"].ToString();
                        sCompany = dtGroup.Rows[j]["Company"].ToString();
                        // A location change forces a company heading even if the company name is
                        // the same as in the previous section.
                        if (!sCompany.Equals(sCompanyPrev) || !sLocation.Equals(sLocationPrev))
                        {
                            iRow++;
                            excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                            bNewCompany = true;
                        }
                        if (iReportType != 1)
                        {
                            // Under a new company the group heading is always printed, even when
                            // the group value is unchanged, so every company block begins with its
                            // group label.
                            if (bNewCompany)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    iRow++;
                                    // sGroup must be current because the case 2 and case 4 filters
                                    // below read it.
                                    sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroup.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    sGroupPrev = dtGroup.Rows[j - 1][sGroupCol].ToString();
                                    sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    // Within the same company the group heading appears only when
                                    // the value differs. sGroup is still refreshed for every
                                    // section because the filter depends on it.
                                    sGroupPrev = dtGroup.Rows[j - 1][sGroupCol].ToString();
                                    sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                    if (!sGroup.Equals(sGroupPrev))
                                    {
                                        iRow++;
                                        excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroup.Rows[j][sGroupCol].ToString();
                                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    }
                                }
                            }
                        }
                    }

                    // Types 3 and 4 write their subgroup heading on this row. Types 1 and 2 leave
                    // it blank, because each data row advances iRow again before it is written.
                    iRow++;
                    //GET DATA FOR SELECTED GROUP OR LOCATION
                    DataView dvFilterData = new DataView(dtReport);
                    switch (iReportType)
                    {
                        // Single quotes are doubled so that values containing apostrophes still
                        // parse inside the DataView filter expression.
                        case 1: dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "'";
                            break;
                        case 2: dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") +
                                "' AND " + sGroupCol + "='" + sGroup.Replace("'", "''") + "'"; break;
                        // Type 3 has no group column, so the filter matches only Location, Company
                        // and the subgroup value.
                        case 3:
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                string sSubGroup = dtGroup.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtGroup.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                                dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " +
                                          sSubGroupCol + "='" + sSubGroup.Replace("'", "''") + "'";
                            } break;
                        case 4:
                            // In type 4 every section differs from the one before in at least one
                            // of the four columns, so a maroon subgroup heading is printed for
                            // every section.
                            string sSubGroupValue = dtGroup.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtGroup.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sGroupCol +
                                "='" + sGroup.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sSubGroupValue.Replace("'", "''") + "'";
                            break;
                    }

                    // A section with no matching rows keeps its headings but writes no data.
                    if (dvFilterData.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        // Sorting by EmpCode keeps each employee's rows together, which the
                        // continuation-row logic below depends on. ToTable(false, DisplayColumns)
                        // keeps every row but only those columns, in DisplayColumns order, so
                        // column ordinals follow that array.
                        dvFilterData.Sort = "EmpCode";
                        dt = dvFilterData.ToTable(false, DisplayColumns);

                        // The continuation band covers column ordinals 3 through SanctionedName.
                        // If DisplayColumns lacks SanctionedName, the indexer returns null and
                        // reading Ordinal throws.
                        string sPrevEmpCode = ""; int iFirstCol = 3;
                        int iLastCol = dt.Columns["SanctionedName"].Ordinal;

                        // The serial number restarts at 1 in every section, while iRecords keeps
                        // counting across all sections.
                        int iSrNo = 1;
                        foreach (DataRow dr in dt.Rows)
                        {
                            // A new EmpCode starts a full row from Excel column 1. Example: with
                            // DisplayColumns [SrNo, EmpCode, Name, LeaveType, FromDate,
                            // SanctionedName, Remarks], the first row for an employee fills
                            // columns A to G.
                            if (!sPrevEmpCode.Equals(dr["EmpCode"].ToString()))
                            {
                                iRow++; iCol = 1;
                                foreach (DataColumn colm in dt.Columns)
                                {
                                    // The SrNo column is matched by exact, case-sensitive name and
                                    // gets the running number instead of the data value. iRecords
                                    // is counted only here, so "Total Records" counts first rows
                                    // per employee, and stays 0 if DisplayColumns has no SrNo
                                    // column.
                                    if (colm.ColumnName == "SrNo")
                                    {
                                        excelWorksheet.Cells[iRow, iCol].Value = iSrNo;
                                        excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                                        iSrNo++;
                                        iRecords++; iCol++;
                                    }
                                    else
                                    {
                                        excelWorksheet.Cells[iRow, iCol].Value = dr[colm].ToString();
                                        iCol++;
                                    }
                                }
                            }
                            else
                            {
                                // A repeated EmpCode writes only ordinals 3 to iLastCol, starting
                                // at Excel column 4. In the example above, ordinals 3, 4 and 5 go
                                // to columns D, E and F, the same columns they use on a full row,
                                // so SrNo, EmpCode, Name and Remarks are not repeated.
                                iCol = 4; iRow++;
                                foreach (DataColumn colm in dt.Columns)
                                {
                                    int iOrdinal = colm.Ordinal;
                                    if (iOrdinal >= iFirstCol && iOrdinal <= iLastCol)
                                    {
                                        excelWorksheet.Cells[iRow, iCol].Value = dr[colm].ToString();
                                        iCol++;
                                    }
                                }
                            }
                            // The comparison uses the previous row's EmpCode, and sPrevEmpCode
                            // starts at "" for each section, so the first row of every section is
                            // written in full.
                            sPrevEmpCode = dr["EmpCode"].ToString();
                        }
                    }
                }

                // One blank row separates the data from the 12pt total line.
                iRow += 2;
                excelWorksheet.Cells["A" + iRow].Value = "Total Records : " + iRecords;
                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                excelWorksheet.Cells["A" + iRow].Style.Font.Size = 12;

                // A1 always has a value, so Dimension is never null. Column 1 is set to width 10
                // after the auto-fit, which overrides the fitted width.
                excelWorksheet.Cells[excelWorksheet.Dimension.Address].AutoFitColumns();
                excelWorksheet.Column(1).Width = 10;
                // FreezePanes(4, 1) keeps rows 1 to 3 (title and header) visible while scrolling
                // and freezes no columns.
                excelWorksheet.View.FreezePanes(4, 1);

                // The report title is used as both the sheet name and the download file name.
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(excelPackage.GetAsByteArray());
                // Response.End stops the request once the bytes are sent; the using block then
                // disposes the package.
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Writes a yearly report with one sheet row per source row and two-level headers, where
        /// each column after the third pairs a count with hours. The passed dtReport is changed:
        /// TOTCNT and TOTHRS columns are added and blank CNT_ or HRS_ cells are set to 0. Calling
        /// it twice with the same table throws, because those columns would already exist.
        /// </summary>
        public void ExportYearly_OT_LATE_EARLY_XLReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle,
         string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns)
        {
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                // Adding TOTCNT or TOTHRS to a table that already has them throws
                // DuplicateNameException.
                dtReport.Columns.Add("TOTCNT", typeof(int));
                dtReport.Columns.Add("TOTHRS", typeof(Double));
                foreach (DataRow dr in dtReport.Rows)
                {
                    int iCnt = 0;
                    Double dHrs = 0;
                    foreach (DataColumn dc in dtReport.Columns)
                    {
                        // The match is Contains, not StartsWith. Example: CNT_Jan=2, CNT_Feb blank
                        // and CNT_Mar=3 give TOTCNT=5, and CNT_Feb becomes 0. Null cells convert
                        // to "" and are treated as blank. A value that is not an integer string
                        // makes Convert.ToInt32 throw.
                        if (dc.ColumnName.Contains("CNT_"))
                        {
                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                iCnt += Convert.ToInt32(dr[dc].ToString());
                            else
                                dr[dc] = 0;
                        }
                        // HRS_ values are summed as doubles in the same way; for example 1.5 and
                        // 2.25 give TOTHRS=3.75.
                        if (dc.ColumnName.Contains("HRS_"))
                        {
                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                dHrs += Convert.ToDouble(dr[dc].ToString());
                            else
                                dr[dc] = 0;
                        }
                    }
                    // The totals are stored on the row itself, so they can be selected through
                    // DisplayColumns like any other column.
                    dr["TOTCNT"] = iCnt;
                    dr["TOTHRS"] = dHrs;
                }

                // The copy taken after the totals are filled is used only to build the distinct
                // section table; the rows themselves are filtered from dtReport.
                DataTable dtReport1 = dtReport.Copy();

                ExcelWorksheet excelWorksheet = excelPackage.Workbook.Worksheets.Add(sReportTitle);
                excelWorksheet.DefaultColWidth = 3;
                excelWorksheet.Cells.Style.Font.Size = 8;
                excelWorksheet.Cells.Style.Font.Name = "Verdana";
                excelPackage.Workbook.Properties.Company = "";
                excelPackage.Workbook.Properties.Author = "";
                excelPackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                excelPackage.Workbook.Properties.Title = sReportTitle;

                // This check avoids a title such as "Yearly Yearly ...".
                if (sReportTitle.Contains("Yearly"))
                    excelWorksheet.Cells["A1"].Value = sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                else
                    excelWorksheet.Cells["A1"].Value = "Yearly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;

                excelWorksheet.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                excelWorksheet.Cells[1, 1, 2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;

                int iRow = 3; int iCol = 0;
                foreach (string sColumn in PrintColumns)
                {
                    // The first three PrintColumns take one column each; every later one spans two
                    // merged columns with "Nos." and "Hrs." below it on row 4. Example: [Sr.No,
                    // EmpCode, Name, Jan, Feb] puts headers in A3, B3 and C3, Jan across D3:E3 (D4
                    // Nos., E4 Hrs.) and Feb across F3:G3.
                    if (iCol <= 2)
                    {
                        excelWorksheet.Cells[iRow, iCol + 1].Value = sColumn;
                        excelWorksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                        iCol++;
                    }
                    else
                    {
                        excelWorksheet.Cells[iRow, iCol + 1].Value = sColumn;
                        excelWorksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                        excelWorksheet.Cells[iRow, iCol + 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                        excelWorksheet.Cells[iRow + 1, iCol + 1].Value = "Nos.";
                        excelWorksheet.Cells[iRow + 1, iCol + 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                        excelWorksheet.Cells[iRow + 1, iCol + 2].Value = "Hrs.";
                        excelWorksheet.Cells[iRow + 1, iCol + 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                        excelWorksheet.Cells[iRow, iCol + 1, iRow, iCol + 2].Merge = true;

                        iCol += 2;
                    }
                    if (sColumn.Equals("Sr.No"))
                    {
                        excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    }
                }

                // Together with the later increment this puts the first heading on row 5, because
                // row 4 holds the Nos./Hrs. sub-headers.
                iRow++;
                DataTable dtGroup = null; int iReportType = 0;
                if (sGroupCol.Equals("Shift")) { sGroupCol = "ShiftCode"; }
                if (sSubGroupCol.Equals("Shift")) { sSubGroupCol = "ShiftCode"; }
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company" }); iReportType = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol }); iReportType = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol }); iReportType = 3;
                }
                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroup = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol }); iReportType = 4;
                }

                iRow++;
                string sGroup = null; string sGroupPrev = null;
                int iRecords = 0;

                // Section headings follow the same change-detection rules as the monthly export,
                // so dtReport should be ordered by Location, Company and group.
                for (int j = 0; j <= dtGroup.Rows.Count - 1; j++)
                {
                    string sLocation, sCompany = "";
                    ////CALCULATE AND PERFORM GROUPING
                    if (j == 0)
                    {
                        sLocation = dtGroup.Rows[j]["Location"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        iRow++;
                        sCompany = dtGroup.Rows[j]["Company"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                        if (iReportType != 1)
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                iRow++;
                                sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroup.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        string sLocationPrev = dtGroup.Rows[j - 1]["Location"].ToString();
                        sLocation = dtGroup.Rows[j]["Location"].ToString();
                        if (!sLocation.Equals(sLocationPrev))
                        {
                            iRow += 2;
                            excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        }
                        bool bNewCompany = false;
                        string sCompanyPrev = dtGroup.Rows[j - 1]["Company"].ToString();
                        sCompany = dtGroup.Rows[j]["Company"].ToString();
                        if (!sCompany.Equals(sCompanyPrev) || !sLocation.Equals(sLocationPrev))
                        {
                            iRow++;
                            excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                            bNewCompany = true;
                        }
                        if (iReportType != 1)
                        {
                            if (bNewCompany)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    iRow++;
                                    sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroup.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    sGroupPrev = dtGroup.Rows[j - 1][sGroupCol].ToString();
                                    sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    sGroupPrev = dtGroup.Rows[j - 1][sGroupCol].ToString();
                                    sGroup = dtGroup.Rows[j][sGroupCol].ToString();
                                    if (!sGroup.Equals(sGroupPrev))
                                    {
                                        iRow++;
                                        excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroup.Rows[j][sGroupCol].ToString();
                                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    }
                                }
                            }
                        }
                    }

                    iRow++;
                    //GET DATA FOR SELECTED GROUP OR LOCATION
                    DataView dvFilterData = new DataView(dtReport);
                    // The filters match the monthly export's filters but run against dtReport,
                    // which already holds the added total columns.
                    switch (iReportType)
                    {
                        case 1:
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "'";
                            break;
                        case 2:
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") +
                            "' AND " + sGroupCol + "='" + sGroup.Replace("'", "''") + "'";
                            break;
                        case 3:
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                string sSubGroup = dtGroup.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtGroup.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                                dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " +
                                          sSubGroupCol + "='" + sSubGroup.Replace("'", "''") + "'";
                            }
                            break;
                        case 4:
                            string sSubGroupValue = dtGroup.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtGroup.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sGroupCol +
                                "='" + sGroup.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sSubGroupValue.Replace("'", "''") + "'";
                            break;
                    }

                    if (dvFilterData.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dvFilterData.Sort = "EmpCode";
                        dt = dvFilterData.ToTable(false, DisplayColumns);

                        // Each filtered row becomes one sheet row, with no merging by EmpCode.
                        // Data values go one per Excel column, so the Nos./Hrs. header pairs line
                        // up only when DisplayColumns lists each count column directly before its
                        // hours column.
                        int iSrNo = 1;
                        foreach (DataRow dr in dt.Rows)
                        {
                            iRow++; iCol = 1;
                            foreach (DataColumn colm in dt.Columns)
                            {
                                // This export matches the serial column as "SRNO"
                                // (case-sensitive), not "SrNo". iRecords grows only here, so it
                                // counts rows only when that column is present.
                                if (colm.ColumnName.Equals("SRNO"))
                                {
                                    excelWorksheet.Cells[iRow, iCol].Value = iSrNo;
                                    excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                                    iSrNo++;
                                    iRecords++; iCol++;
                                }
                                else
                                {
                                    excelWorksheet.Cells[iRow, iCol].Value = dr[colm].ToString();
                                    iCol++;
                                }
                            }
                        }
                    }
                }

                // The total line sits one blank row below the last data row.
                iRow += 2;
                excelWorksheet.Cells["A" + iRow].Value = "Total Records : " + iRecords;
                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                excelWorksheet.Cells["A" + iRow].Style.Font.Size = 12;

                // After the auto-fit, column 1 is set to width 10 and column 3 to width 30. No
                // panes are frozen in this report.
                excelWorksheet.Cells[excelWorksheet.Dimension.Address].AutoFitColumns();
                excelWorksheet.Column(1).Width = 10;
                excelWorksheet.Column(3).Width = 30;

                // The title becomes the download file name, and the request ends once the bytes
                // are written.
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(excelPackage.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }
        #endregion
    }
}
