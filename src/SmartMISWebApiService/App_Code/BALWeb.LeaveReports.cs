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
        public void ExportMonthlyLeaveInfoReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle,
           string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns, int iReportIndex)
        {
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                ExcelWorksheet excelWorksheet = excelPackage.Workbook.Worksheets.Add(sReportTitle);
                excelWorksheet.DefaultColWidth = 3;
                excelWorksheet.Cells.Style.Font.Size = 8;
                excelWorksheet.Cells.Style.Font.Name = "Verdana";
                excelPackage.Workbook.Properties.Company = "";
                excelPackage.Workbook.Properties.Author = "";
                excelPackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                excelPackage.Workbook.Properties.Title = sReportTitle;

                excelWorksheet.Cells["A1"].Value = "Monthly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                excelWorksheet.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                excelWorksheet.Cells[1, 1, 2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;

                int iRow = 3; int iCol = 0;
                foreach (string stxt in PrintColumns)
                {
                    excelWorksheet.Cells[iRow, iCol + 1].Value = stxt;
                    excelWorksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                    if (stxt.ToString().Equals("Sr.No"))
                    {
                        excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    }
                    iCol++;
                }

                DataTable dtLocations = null; int iRPType = 0;
                if (sGroupCol.Equals("Shift")) { sGroupCol = "ShiftCode"; }
                if (sSubGroupCol.Equals("Shift")) { sSubGroupCol = "ShiftCode"; }
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company" }); iRPType = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol }); iRPType = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol }); iRPType = 3;
                }
                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol }); iRPType = 4;
                }
                iRow++;
                string sSubRow = null; string sSubRow1 = null;
                int iRecords = 0;
                for (int j = 0; j <= dtLocations.Rows.Count - 1; j++)
                {
                    string sLocation, sCompany = "";
                    ////CALCULATE AND PERFORM GROUPING
                    if (j == 0)
                    {
                        sLocation = dtLocations.Rows[j]["Location"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        iRow++;
                        sCompany = dtLocations.Rows[j]["Company"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                        if (iRPType != 1)
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                iRow++;
                                sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtLocations.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        string sLocation1 = dtLocations.Rows[j - 1]["Location"].ToString();
                        sLocation = dtLocations.Rows[j]["Location"].ToString();
                        if (!sLocation.Equals(sLocation1))
                        {
                            iRow += 2;
                            excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        }
                        bool bCom = false;
                        string sCompany1 = dtLocations.Rows[j - 1]["Company"].ToString();
                        sCompany = dtLocations.Rows[j]["Company"].ToString();
                        if (!sCompany.Equals(sCompany1) || !sLocation.Equals(sLocation1))
                        {
                            iRow++;
                            excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                            bCom = true;
                        }
                        if (iRPType != 1)
                        {
                            if (bCom)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    iRow++;
                                    sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtLocations.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    sSubRow1 = dtLocations.Rows[j - 1][sGroupCol].ToString();
                                    sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    sSubRow1 = dtLocations.Rows[j - 1][sGroupCol].ToString();
                                    sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                    if (!sSubRow.Equals(sSubRow1))
                                    {
                                        iRow++;
                                        excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtLocations.Rows[j][sGroupCol].ToString();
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
                    switch (iRPType)
                    {
                        case 1: dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "'";
                            break;
                        case 2: dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") +
                                "' AND " + sGroupCol + "='" + sSubRow.Replace("'", "''") + "'"; break;
                        case 3:
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                string sSubRow2 = dtLocations.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtLocations.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                                dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " +
                                          sSubGroupCol + "='" + sSubRow2.Replace("'", "''") + "'";
                            } break;
                        case 4:
                            string sSubRow3 = dtLocations.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtLocations.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sGroupCol +
                                "='" + sSubRow.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sSubRow3.Replace("'", "''") + "'";
                            break;
                    }

                    if (dvFilterData.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dvFilterData.Sort = "EmpCode";
                        dt = dvFilterData.ToTable(false, DisplayColumns);

                        string scode = ""; int iRow1 = 3;
                        int iFromColIndex = 0;
                        iFromColIndex = dt.Columns["SanctionedName"].Ordinal;

                        int iIndex = 1;
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (!scode.Equals(dr["EmpCode"].ToString()))
                            {
                                iRow++; iCol = 1;
                                foreach (DataColumn colm in dt.Columns)
                                {
                                    if (colm.ColumnName == "SrNo")
                                    {
                                        excelWorksheet.Cells[iRow, iCol].Value = iIndex;
                                        excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                                        iIndex++;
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
                                iCol = 4; iRow++;
                                foreach (DataColumn colm in dt.Columns)
                                {
                                    int iOrdinal = colm.Ordinal;
                                    if (iOrdinal >= iRow1 && iOrdinal <= iFromColIndex)
                                    {
                                        excelWorksheet.Cells[iRow, iCol].Value = dr[colm].ToString();
                                        iCol++;
                                    }
                                }
                            }
                            scode = dr["EmpCode"].ToString();
                        }
                    }
                }

                iRow += 2;
                excelWorksheet.Cells["A" + iRow].Value = "Total Records : " + iRecords;
                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                excelWorksheet.Cells["A" + iRow].Style.Font.Size = 12;

                excelWorksheet.Cells[excelWorksheet.Dimension.Address].AutoFitColumns();
                excelWorksheet.Column(1).Width = 10;
                excelWorksheet.View.FreezePanes(4, 1);

                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=" + sReportTitle + ".xlsx");
                HttpContext.Current.Response.BinaryWrite(excelPackage.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }

        public void ExportYearly_OT_LATE_EARLY_XLReport(DataTable dtReport, string sFromDate, string sToDate, string sReportTitle,
         string sGroupCol, string sSubGroupCol, string[] DisplayColumns, string[] PrintColumns)
        {
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                dtReport.Columns.Add("TOTCNT", typeof(int));
                dtReport.Columns.Add("TOTHRS", typeof(Double));
                foreach (DataRow dr in dtReport.Rows)
                {
                    int iCnt = 0;
                    Double dHrs = 0;
                    foreach (DataColumn dc in dtReport.Columns)
                    {
                        if (dc.ColumnName.Contains("CNT_"))
                        {
                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                iCnt += Convert.ToInt32(dr[dc].ToString());
                            else
                                dr[dc] = 0;
                        }
                        if (dc.ColumnName.Contains("HRS_"))
                        {
                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                                dHrs += Convert.ToDouble(dr[dc].ToString());
                            else
                                dr[dc] = 0;
                        }
                    }
                    dr["TOTCNT"] = iCnt;
                    dr["TOTHRS"] = dHrs;
                }

                DataTable dtReport1 = dtReport.Copy();

                ExcelWorksheet excelWorksheet = excelPackage.Workbook.Worksheets.Add(sReportTitle);
                excelWorksheet.DefaultColWidth = 3;
                excelWorksheet.Cells.Style.Font.Size = 8;
                excelWorksheet.Cells.Style.Font.Name = "Verdana";
                excelPackage.Workbook.Properties.Company = "";
                excelPackage.Workbook.Properties.Author = "";
                excelPackage.Workbook.Properties.Subject = "Report : " + sReportTitle;
                excelPackage.Workbook.Properties.Title = sReportTitle;

                if (sReportTitle.Contains("Yearly"))
                    excelWorksheet.Cells["A1"].Value = sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;
                else
                    excelWorksheet.Cells["A1"].Value = "Yearly " + sReportTitle + " Report from : " + sFromDate + " : To : " + sToDate;

                excelWorksheet.Cells[1, 1, 2, 1].Style.Font.Bold = true;
                excelWorksheet.Cells[1, 1, 2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;

                int iRow = 3; int iCol = 0;
                foreach (string stxt in PrintColumns)
                {
                    if (iCol <= 2)
                    {
                        excelWorksheet.Cells[iRow, iCol + 1].Value = stxt;
                        excelWorksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                        iCol++;
                    }
                    else
                    {
                        excelWorksheet.Cells[iRow, iCol + 1].Value = stxt;
                        excelWorksheet.Cells[iRow, iCol + 1].Style.Font.Bold = true;
                        excelWorksheet.Cells[iRow, iCol + 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                        excelWorksheet.Cells[iRow + 1, iCol + 1].Value = "Nos.";
                        excelWorksheet.Cells[iRow + 1, iCol + 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                        excelWorksheet.Cells[iRow + 1, iCol + 2].Value = "Hrs.";
                        excelWorksheet.Cells[iRow + 1, iCol + 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                        excelWorksheet.Cells[iRow, iCol + 1, iRow, iCol + 2].Merge = true;

                        iCol += 2;
                    }
                    if (stxt.ToString().Equals("Sr.No"))
                    {
                        excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    }
                }

                iRow++;
                DataTable dtLocations = null; int iRPType = 0;
                if (sGroupCol.Equals("Shift")) { sGroupCol = "ShiftCode"; }
                if (sSubGroupCol.Equals("Shift")) { sSubGroupCol = "ShiftCode"; }
                if (sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company" }); iRPType = 1;
                }
                if (!sGroupCol.Equals("Employee") && sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol }); iRPType = 2;
                }
                if (sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company", sSubGroupCol }); iRPType = 3;
                }
                if (!sGroupCol.Equals("Employee") && !sSubGroupCol.Equals("Employee"))
                {
                    dtLocations = dtReport1.DefaultView.ToTable(true, new string[] { "Location", "Company", sGroupCol, sSubGroupCol }); iRPType = 4;
                }

                iRow++;
                string sSubRow = null; string sSubRow1 = null;
                int iRecords = 0;

                for (int j = 0; j <= dtLocations.Rows.Count - 1; j++)
                {
                    string sLocation, sCompany = "";
                    ////CALCULATE AND PERFORM GROUPING
                    if (j == 0)
                    {
                        sLocation = dtLocations.Rows[j]["Location"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        iRow++;
                        sCompany = dtLocations.Rows[j]["Company"].ToString();
                        excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                        excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                        if (iRPType != 1)
                        {
                            if (!sGroupCol.Equals("Employee"))
                            {
                                iRow++;
                                sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtLocations.Rows[j][sGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                            }
                        }
                    }
                    else
                    {
                        string sLocation1 = dtLocations.Rows[j - 1]["Location"].ToString();
                        sLocation = dtLocations.Rows[j]["Location"].ToString();
                        if (!sLocation.Equals(sLocation1))
                        {
                            iRow += 2;
                            excelWorksheet.Cells["A" + iRow].Value = "Location : " + sLocation;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Red);
                        }
                        bool bCom = false;
                        string sCompany1 = dtLocations.Rows[j - 1]["Company"].ToString();
                        sCompany = dtLocations.Rows[j]["Company"].ToString();
                        if (!sCompany.Equals(sCompany1) || !sLocation.Equals(sLocation1))
                        {
                            iRow++;
                            excelWorksheet.Cells["A" + iRow].Value = "Company : " + sCompany;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Green);
                            bCom = true;
                        }
                        if (iRPType != 1)
                        {
                            if (bCom)
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    iRow++;
                                    sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtLocations.Rows[j][sGroupCol].ToString();
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                    excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Blue);
                                    sSubRow1 = dtLocations.Rows[j - 1][sGroupCol].ToString();
                                    sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                }
                            }
                            else
                            {
                                if (!sGroupCol.Equals("Employee"))
                                {
                                    sSubRow1 = dtLocations.Rows[j - 1][sGroupCol].ToString();
                                    sSubRow = dtLocations.Rows[j][sGroupCol].ToString();
                                    if (!sSubRow.Equals(sSubRow1))
                                    {
                                        iRow++;
                                        excelWorksheet.Cells["A" + iRow].Value = sGroupCol + " : " + dtLocations.Rows[j][sGroupCol].ToString();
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
                    switch (iRPType)
                    {
                        case 1:
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "'";
                            break;
                        case 2:
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") +
                            "' AND " + sGroupCol + "='" + sSubRow.Replace("'", "''") + "'";
                            break;
                        case 3:
                            if (!sSubGroupCol.Equals("Employee"))
                            {
                                string sSubRow2 = dtLocations.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtLocations.Rows[j][sSubGroupCol].ToString();
                                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                                excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                                dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " +
                                          sSubGroupCol + "='" + sSubRow2.Replace("'", "''") + "'";
                            }
                            break;
                        case 4:
                            string sSubRow3 = dtLocations.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Value = sSubGroupCol + " : " + dtLocations.Rows[j][sSubGroupCol].ToString();
                            excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                            excelWorksheet.Cells["A" + iRow].Style.Font.Color.SetColor(System.Drawing.Color.Maroon);
                            dvFilterData.RowFilter = "Location='" + sLocation.Replace("'", "''") + "' AND Company='" + sCompany.Replace("'", "''") + "' AND " + sGroupCol +
                                "='" + sSubRow.Replace("'", "''") + "' AND " + sSubGroupCol + "='" + sSubRow3.Replace("'", "''") + "'";
                            break;
                    }

                    if (dvFilterData.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dvFilterData.Sort = "EmpCode";
                        dt = dvFilterData.ToTable(false, DisplayColumns);

                        int iIndex = 1;
                        foreach (DataRow dr in dt.Rows)
                        {
                            iRow++; iCol = 1;
                            foreach (DataColumn colm in dt.Columns)
                            {
                                if (colm.ColumnName.Equals("SRNO"))
                                {
                                    excelWorksheet.Cells[iRow, iCol].Value = iIndex;
                                    excelWorksheet.Cells[iRow, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                                    iIndex++;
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

                iRow += 2;
                excelWorksheet.Cells["A" + iRow].Value = "Total Records : " + iRecords;
                excelWorksheet.Cells["A" + iRow].Style.Font.Bold = true;
                excelWorksheet.Cells["A" + iRow].Style.Font.Size = 12;

                excelWorksheet.Cells[excelWorksheet.Dimension.Address].AutoFitColumns();
                excelWorksheet.Column(1).Width = 10;
                excelWorksheet.Column(3).Width = 30;

                HttpContext.Current.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;  filename=" + sReportTitle + ".xlsx");
                HttpContext.Current.Response.BinaryWrite(excelPackage.GetAsByteArray());
                HttpContext.Current.Response.End();
            }
        }
        #endregion
    }
}
