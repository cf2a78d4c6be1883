/*
 * Builds a monthly Excel report from a DataTable with EPPlus and sends it to the current HTTP
 * response as a file download. A bold header row is written from PrintColumns. Distinct
 * Location/Company combinations, plus the group and sub-group columns unless either is "Employee",
 * then drive coloured heading rows. Under each combination, a filtered view of dtReport sorted by
 * EmpCode is written. Report indexes 1, 2 and 4 use a punch layout in which an employee's later
 * rows repeat only the punch columns, while other indexes write every row in full. A running
 * record total is added at the end, and the sheet is autofitted, frozen below the header and
 * streamed out.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace SmartMISWebApiService.App_Code
{
    public partial class BALWeb
    {
        /// <summary>
        /// dtReport must hold Location, Company and EmpCode, plus any group or sub-group column
        /// named here. PrintColumns supplies only header labels, and DisplayColumns chooses which
        /// data columns are copied. The two are placed by position independently, so header column
        /// n sits above data column n only when both arrays are in the same order. "Shift" as a
        /// group name is mapped to the ShiftCode column.
        /// </summary>
        public void ExportMonthlyXLReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle, string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns, int iReportIndex)
        {
            // The package is disposed at the end of the using block, after its bytes have been
            // written to the response.
            using (ExcelPackage objexcelpackage = new ExcelPackage())
            {
                ExcelWorksheet objworksheet = objexcelpackage.Workbook.Worksheets.Add(sReportTitle);
                // A narrow default width keeps the many day columns compact; AutoFitColumns later
                // widens the columns that hold content.
                objworksheet.DefaultColWidth = 3;
                objworksheet.Cells.Style.Font.Size = 8;
                objworksheet.Cells.Style.Font.Name = "Verdana";
                objexcelpackage.Workbook.Properties.Company = "";
                objexcelpackage.Workbook.Properties.Author = "";
                objexcelpackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                objexcelpackage.Workbook.Properties.Title = sReportTitle;

                // Sheet row 1 holds the title with the date range as passed in; EPPlus cells are
                // 1-based, so A1 is row 1, column 1.
                objworksheet.Cells["A1"].Value = "Monthly " + sReportTitle + " Report" + "  : " + sFromDate + " : To : " + sToDate;
                objworksheet.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                objworksheet.Cells[1, 1, 2, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

                // The header row is sheet row 3, and heading and data rows start below it;
                // FreezePanes(4, 1) at the end depends on this.
                int iRow = 3;
                int iCol = 0;
                // For most reports, day-number labels are padded to two digits, so "7" is written
                // as "07" while "10" and "Sr.No" stay as they are; report indexes 11 and 12 skip
                // the padding.
                string[] sSingleDigitDays = { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
                foreach (var sColumn in PrintColumns)
                {
                    if (iReportIndex == 11 || iReportIndex == 12)
                    {
                        objworksheet.Cells[iRow, iCol + 1].Value = sColumn;
                    }
                    else
                    {
                        if (Array.IndexOf(sSingleDigitDays, sColumn) >= 0)
                            objworksheet.Cells[iRow, iCol + 1].Value = "0" + sColumn;
                        else
                            objworksheet.Cells[iRow, iCol + 1].Value = sColumn;
                    }

                    objworksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                    // The header label is "Sr.No", while the data column is matched below as
                    // "SrNo"; both place the serial number in sheet column 1 and centre it.
                    if (sColumn.Equals("Sr.No"))
                    {
                        objworksheet.Cells[iRow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    }
                    iCol += 1;
                }
                
                // iReportGroupType records which of the four Employee/non-Employee combinations of
                // group and sub-group applies. Exactly one of the following four conditions is
                // true, so dtGroupCol is always set.
                DataTable dtGroupCol = null;
                int iReportGroupType = 0;
                if (sGroupCol.Equals("Shift"))
                {
                    sGroupCol = "ShiftCode";
                }
                if (sSubGroupCol.Equals("Shift"))
                {
                    sSubGroupCol = "ShiftCode";
                }
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    // ToTable(true, ...) keeps one row per distinct value combination, in the
                    // order the rows first appear in dtReport's default view. Each of these rows
                    // becomes one block of headings and data below.
                    dtGroupCol = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company" });
                    iReportGroupType = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtGroupCol = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol });
                    iReportGroupType = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroupCol = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol });
                    iReportGroupType = 3;
                }
                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtGroupCol = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol });
                    iReportGroupType = 4;
                }
                
                // Row 4 is the first row after the header.
                iRow += 1;

                string sLocation;
                string sCompany;
                string sGroup = null;
                string sSubGroup = null;
                string sGroupPrev = null;
                int iRecord = 0;

                // Headings are written only when a value differs from the previous distinct row.
                // Input ordered by Location, then Company, then group therefore gives one heading
                // per value, while unordered input repeats headings.
                for (int i = 0; i <= dtGroupCol.Rows.Count - 1; i++)
                {
                    // The first combination always writes its Location (red) and Company (green)
                    // headings, and also a group heading (blue) when a real group column is in
                    // use.
                    if (i == 0)
                    {
                        sLocation = dtGroupCol.Rows[i]["Location"].ToString();
                        objworksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                        objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        iRow++;
                        sCompany = dtGroupCol.Rows[i]["Company"].ToString();
                        objworksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                        objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                        if (iReportGroupType == 1)
                        {

                        }
                        else
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                iRow++;
                                sGroup = dtGroupCol.Rows[i][sGroupCol].ToString();
                                objworksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroupCol.Rows[i][sGroupCol].ToString();
                                objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        // From the second combination on, each heading level is compared with the
                        // row before it.
                        string sLocationPrev = dtGroupCol.Rows[i - 1]["Location"].ToString();
                        sLocation = dtGroupCol.Rows[i]["Location"].ToString();
                        if (!sLocation.Equals(sLocationPrev))
                        {
                            // Skipping two rows leaves one blank line before a new location block.
                            iRow += 2;
                            objworksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                            objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        }
                        bool bFlag = false;
                        string sCompanyPrev = dtGroupCol.Rows[i - 1]["Company"].ToString();
                        sCompany = dtGroupCol.Rows[i]["Company"].ToString();
                        // A new location also forces a new company heading, even if the company
                        // name is unchanged. bFlag records that a company heading was written on
                        // this pass.
                        if (!sCompany.Equals(sCompanyPrev) || !sLocation.Equals(sLocationPrev))
                        {
                            iRow +=1;
                            objworksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                            objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                            bFlag = true;
                        }
                        if (iReportGroupType == 1)
                        {

                        }
                        else
                        {
                            // After a company heading, the group heading is always repeated, so
                            // every company block starts with its group. Otherwise the group
                            // heading is written only when the group value itself changes.
                            if (bFlag)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    iRow += 1;
                                    sGroup = dtGroupCol.Rows[i][sGroupCol].ToString();
                                    objworksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroupCol.Rows[i][sGroupCol].ToString();
                                    objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                    objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    sGroupPrev = dtGroupCol.Rows[i - 1][sGroupCol].ToString();
                                    sGroup = dtGroupCol.Rows[i][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    sGroupPrev = dtGroupCol.Rows[i - 1][sGroupCol].ToString();
                                    sGroup = dtGroupCol.Rows[i][sGroupCol].ToString();
                                    if (!sGroup.Equals(sGroupPrev))
                                    {
                                        iRow += 1;
                                        objworksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtGroupCol.Rows[i][sGroupCol].ToString();
                                        objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                        objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    }
                                }
                            }
                        }                        
                    }
                    // This row is either left blank (types 1 and 2) or used for the sub-group
                    // heading (types 3 and 4), because each data row below first advances iRow.
                    iRow += 1;

                    // Each pass uses a fresh view over the full report, filtered down to the
                    // current combination.
                    DataView dv = new DataView(dtReport);

                    switch (iReportGroupType)
                    {
                        case 1:
                            // Single quotes in values are doubled for the RowFilter expression, so
                            // O'Brien becomes 'O''Brien'. Column names are inserted as given,
                            // without brackets.
                            dv.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "'";
                            break;
                        case 2:                            
                            dv.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sGroupCol + "='" + sGroup.Replace("'", "''") + "'";                            
                            break;
                        case 3:
                            // Type 3 is only chosen when sSubGroupCol is not "Employee". The
                            // sub-group heading (maroon) takes the row reserved above.
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                sSubGroup = dtGroupCol.Rows[i][sSubGroupCol].ToString();
                                objworksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtGroupCol.Rows[i][sSubGroupCol].ToString();
                                objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                                dv.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sSubGroup.Replace("'", "''") + "'";
                            }
                            break;
                        case 4:
                            // Type 4 filters on all four levels; sGroup still holds the value set
                            // by the heading logic above for this combination.
                            sSubGroup = dtGroupCol.Rows[i][sSubGroupCol].ToString();
                            objworksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtGroupCol.Rows[i][sSubGroupCol].ToString();
                            objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            objworksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                            dv.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sGroupCol + "='" + sGroup.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sSubGroup.Replace("'", "''") + "'";
                            break;
                    }

                    // A combination with no matching rows writes headings but no data. Sorting by
                    // EmpCode keeps each employee's rows together, which the punch layout's
                    // previous-code test relies on.
                    if (dv.Count > 0)
                    {
                        DataTable dtDisplayReport = new DataTable();
                        dv.Sort = "EmpCode";
                        // dtDisplayReport has only DisplayColumns, in that order, so sheet column
                        // = column ordinal + 1. EmpCode must be among them for the employee tests
                        // below.
                        dtDisplayReport = dv.ToTable(false, DisplayColumns);
                        if (iReportIndex == 1 || iReportIndex == 2 || iReportIndex == 4)
                        {
                            string sPrevEmpCode = "";
                            // The punch columns run from ordinal 3 up to, but not including,
                            // PRESENT, so DisplayColumns must contain PRESENT for these report
                            // indexes. For example, with PRESENT at ordinal 34, ordinals 3 to 33
                            // are punch columns.
                            int iPunch = 3;
                            int iEndPunch = dtDisplayReport.Columns["PRESENT"].Ordinal;
                            // The serial number restarts at 1 in each filtered block, while
                            // iRecord keeps counting across the whole sheet.
                            int iSrNoCount = 1;
                            foreach (DataRow dr in dtDisplayReport.Rows)
                            {
                                // The first row of an employee is written in full, with a serial
                                // number.
                                if (!sPrevEmpCode.Equals(dr["EmpCode"].ToString()))
                                {
                                    iRow += 1;
                                    iCol = 1;
                                    foreach (DataColumn dc in dtDisplayReport.Columns)
                                    {
                                        if (dc.ColumnName == "SrNo")
                                        {
                                            // Only rows that carry the SrNo column are counted in
                                            // iRecord. An employee's continuation rows do not
                                            // count, so the total reflects employees here.
                                            objworksheet.Cells[iRow, iCol].Value = iSrNoCount;
                                            objworksheet.Cells[iRow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                            iSrNoCount += 1;
                                            iRecord += 1;
                                            iCol += 1;
                                        }
                                        else
                                        {

                                            // Every value is first written as text. A non-empty
                                            // DateTime value is then rewritten as the DateTime
                                            // itself with a dd/MMM/yyyy display format, so Excel
                                            // stores a real date.
                                            objworksheet.Cells[iRow, iCol].Value = dr[dc].ToString();
                                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                            {
                                                if (dc.DataType == typeof(System.DateTime))
                                                {
                                                    objworksheet.Cells[iRow, iCol].Value = dr[dc];
                                                    objworksheet.Cells[iRow, iCol].Style.Numberformat.Format = "dd/MMM/yyyy";
                                                }
                                            }
                                            iCol += 1;
                                        }
                                    }

                                }
                                else
                                {
                                    // A continuation row for the same employee writes only punch
                                    // columns. Starting at sheet column 4 for ordinal 3 keeps the
                                    // same column = ordinal + 1 alignment as the full row, so
                                    // ordinal 10 lands in column 11.
                                    iCol = 4;
                                    iRow += 1;
                                    foreach (DataColumn dc in dtDisplayReport.Columns)
                                    {

                                        if (dc.Ordinal >= iPunch && dc.Ordinal < iEndPunch)
                                        {
                                            objworksheet.Cells[iRow, iCol].Value = dr[dc].ToString();
                                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                            {
                                                if (dc.DataType == typeof(System.DateTime))
                                                {
                                                    objworksheet.Cells[iRow, iCol].Value = dr[dc];
                                                    objworksheet.Cells[iRow, iCol].Style.Numberformat.Format = "dd/MMM/yyyy";
                                                }
                                            }
                                            iCol += 1;
                                        }

                                    }
                                }
                                // The code is remembered after each row, so consecutive rows with
                                // the same EmpCode form one employee.
                                sPrevEmpCode = dr["EmpCode"].ToString();
                            }
                        }
                        else
                        {
                            // Other report indexes write each row in full, and each row gets its
                            // own serial number and counts toward the total.
                            int iSrNoCount = 1;
                            foreach (DataRow dr in dtDisplayReport.Rows)
                            {
                                iRow += 1;
                                iCol = 1;
                                foreach (DataColumn dc in dtDisplayReport.Columns)
                                {
                                    if (dc.ColumnName == "SrNo")
                                    {
                                        objworksheet.Cells[iRow, iCol].Value = iSrNoCount;
                                        objworksheet.Cells[iRow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        iSrNoCount += 1;
                                        iRecord += 1;
                                        iCol += 1;
                                    }
                                    else
                                    {
                                        // Here a DateTime becomes a dd/MMM/yyyy string, so the
                                        // cell holds text. An empty value leaves its cell
                                        // untouched, though the column still advances.
                                        if (dc.DataType == typeof(System.DateTime))
                                        {
                                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                            {
                                                objworksheet.Cells[iRow, iCol].Value = Convert.ToDateTime(dr[dc].ToString()).ToString("dd/MMM/yyyy");
                                                objworksheet.Cells[iRow, iCol].Style.Numberformat.Format = "dd/MMM/yyyy";
                                            }
                                        }
                                        else
                                        {
                                            // Non-date values, numbers included, are written as
                                            // strings.
                                            objworksheet.Cells[iRow, iCol].Value = dr[dc].ToString();
                                        }
                                        iCol += 1;
                                    }
                                }
                            }
                        }
                        
                    }
                }
                
                // The total is placed after one blank row below the last written row.
                iRow += 2;
                objworksheet.Cells["A" + iRow].Value = "Total Records : " + iRecord;
                objworksheet.Cells["A" + iRow].Style.Font.Bold = true;
                objworksheet.Cells["A" + iRow].Style.Font.Size = 12;
                // Dimension covers the used range. Column A is set after AutoFit so that its width
                // stays at 10 instead of following the long heading texts it holds.
                objworksheet.Cells[objworksheet.Dimension.Address].AutoFitColumns();
                objworksheet.Column(1).Width = 10;
                // Freezing at row 4, column 1 keeps rows 1 to 3 (title and header) visible while
                // scrolling, and freezes no columns.
                objworksheet.View.FreezePanes(4, 1);
                
                // The workbook is sent as an .xlsx attachment named after the report title, and
                // the response is then ended so that nothing more is written after the file bytes.
                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=\"" + sReportTitle + ".xlsx\"");
                HttpContext.Current.Response.BinaryWrite(objexcelpackage.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
              
        }
    }
}
