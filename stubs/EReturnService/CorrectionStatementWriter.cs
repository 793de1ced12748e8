// Part of the stand-in for the e-return correction service (see EReturnClient.cs), shared with the
// correction queue service stand-in: writes the correction statement of a branch, form, quarter
// and revision from the correction tables, in the record layout the import reads (FH, BH, CD, DD,
// SD), with each record's correction (DD mode O original, U updated, A added; CD update
// indicator), then runs the FVU stand-in on it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Jalsano.Framework;
using Mono.Data.Sqlite;

public static class CorrectionStatementWriter
{
    /// <summary>
    /// Writes C&lt;NN&gt;Q&lt;n&gt;&lt;revision, two digits&gt;.txt into the folder, validates it, and
    /// returns its base name.
    /// </summary>
    public static string Generate(string connectionString, int branchID, FormType form, Quarter quarter, int reviseNumber, int financialYear, string folder)
    {
        string name = "C" + form.ToString().Replace("Form", "") + "Q" + (int)quarter + reviseNumber.ToString().PadLeft(2, '0');
        string path = Path.Combine(folder, name + ".txt");
        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            object[] key = { branchID, (int)form, (int)quarter };
            DataTable deductor = Read(connection, "SELECT * FROM CORRDEDUCTOR WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 ORDER BY CORRECTIONSTATUS DESC LIMIT 1", key);
            DataTable challans = Read(connection, "SELECT c.*, b.BSRCODE, s.TAXNAME FROM CORRCHALLANDETAIL c LEFT JOIN BANK b ON b.BANKID = c.BANKID "
                + "LEFT JOIN (SELECT SECTIONID, FORMID, TAXNAME, MIN(LENGTH(TAXNAME)) FROM TAXSECTIONS GROUP BY SECTIONID, FORMID) s ON s.SECTIONID = c.SECTIONID AND s.FORMID = c.FORMTYPE "
                + "WHERE c.BRANCHID = @p0 AND c.FORMTYPE = @p1 AND c.QUARTER = @p2 ORDER BY c.CHALLANERETURNID", key);
            DataTable deductions = Read(connection, "SELECT d.*, e.NAME, e.PAN, e.PANREFERENCE, e.DEDUCTEECODE, e.PANFLAG, e.PANCOUNTER, s.TAXNAME "
                + "FROM CORRDEDUCTIONDETAIL d LEFT JOIN CORRDEDUCTEEDETAIL e ON e.BRANCHID = d.branchID AND e.FORMTYPE = d.formType AND e.QUARTER = d.quarter "
                + "AND e.SERIALNO = d.deducteeSerialNo LEFT JOIN (SELECT SECTIONID, FORMID, TAXNAME, MIN(LENGTH(TAXNAME)) FROM TAXSECTIONS GROUP BY SECTIONID, FORMID) s "
                + "ON s.SECTIONID = d.sectionID AND s.FORMID = d.formType WHERE d.branchID = @p0 AND d.formType = @p1 AND d.quarter = @p2 ORDER BY d.challanNo, d.ereturnID", key);
            DataTable salaries = Read(connection, "SELECT * FROM CORRSALARYDETAIL WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2 ORDER BY SERIALNO", key);
            if (deductor.Rows.Count == 0)
            {
                return null;
            }
            File.WriteAllText(path, Statement(deductor.Rows[0], challans, deductions, salaries, form, quarter, financialYear), Encoding.ASCII);
        }
        NsdlFvu.FileValidationUtility.Validate(path, financialYear);
        return name;
    }

    private static string Statement(DataRow deductor, DataTable challans, DataTable deductions, DataTable salaries, FormType form, Quarter quarter, int financialYear)
    {
        var lines = new List<string[]>();
        string formCode = form.ToString().Replace("Form", "") + "Q";
        string[] fh = Fields(18, "FH");
        fh[2] = "NS1";
        fh[3] = "C";
        fh[4] = DateTime.Now.ToString("ddMMyyyy");
        fh[5] = "1";
        fh[6] = "D";
        fh[7] = Text(deductor["TAN"]);
        fh[8] = "1";
        lines.Add(fh);

        string[] bh = Fields(62, "BH");
        bh[2] = "1";
        bh[3] = challans.Rows.Count.ToString();
        bh[4] = formCode;
        bh[5] = Text(deductor["TRANSACTIONTYPE"]);
        bh[6] = Text(deductor["BATCHUPDATIONINDICATOR"]);
        string[] columns =
        {
            "ORIGINALRRRNO", "PREVIOUSRRRNO", "RRRNO", "RRRDATE", "LASTTAN", "TAN", null, "PAN", null, null, null,
            "DEDUCTORNAME", "DEDUCTORBRANCH", "ADDRESS1", "ADDRESS2", "ADDRESS3", "ADDRESS4", "ADDRESS5", "STATEID", "PINCODE", "EMAILADDRESS",
            "STDCODE", "PHONENUMBER", "ADDRESSCHANGE", "DEDUCTORTYPE", "RPNAME", "RPDESIGNATION", "RPADDRESS1", "RPADDRESS2", "RPADDRESS3",
            "RPADDRESS4", "RPADDRESS5", "RPSTATEID", "RPPINCODE", "RPEMAILADDRESS", "RPMOBILENUMBER", "RPSTDCODE", "RPPHONENUMBER", "RPADDRESSCHANGE"
        };
        for (int i = 0; i < columns.Length; i++)
        {
            if (columns[i] != null)
            {
                bh[7 + i] = Text(deductor[columns[i]]);
            }
        }
        bh[15] = (financialYear + 1) + ((financialYear + 2) % 100).ToString("00");
        bh[16] = financialYear + ((financialYear + 1) % 100).ToString("00");
        bh[17] = "Q" + (int)quarter;
        bh[30] = Flag(deductor["ADDRESSCHANGE"]);
        bh[45] = Flag(deductor["RPADDRESSCHANGE"]);
        bh[46] = Amount(challans.Rows.Cast<DataRow>().Sum(c => Number(c["CHALLANTOTAL"])));
        bh[47] = Text(deductor["TDSCIRCLE"]);
        bh[48] = salaries.Rows.Count.ToString();
        bh[49] = Amount(salaries.Rows.Cast<DataRow>().Sum(s => Number(s["TOTALTAXABLEINCOME"])));
        bh[50] = Flag(deductor["ISAOAPPROVED"]);
        bh[51] = Text(deductor["AOAPPROVALNUMBER"]);
        bh[52] = Text(deductor["LASTDEDUCTORTYPE"]);
        bh[53] = Text(deductor["GOVTADDSTATEID"]);
        bh[54] = Text(deductor["GOVTADDPAOCODE"]);
        bh[55] = Text(deductor["GOVTADDDDOCODE"]);
        bh[56] = Text(deductor["GOVTADDMINISTRY"]);
        bh[57] = Text(deductor["GOVTADDOTHERNAME"]);
        bh[58] = Text(deductor["RPPAN"]);
        bh[59] = Text(deductor["GOVTADDPAOREGNNO"]);
        bh[60] = Text(deductor["GOVTADDDDOREGNNO"]);
        lines.Add(bh);

        foreach (DataRow challan in challans.Rows)
        {
            string challanNo = Text(challan["CHALLANERETURNID"]);
            List<DataRow> linked = deductions.Rows.Cast<DataRow>().Where(d => Text(d["challanNo"]) == challanNo).ToList();
            string[] cd = Fields(41, "CD");
            cd[2] = "1";
            cd[3] = challanNo;
            cd[4] = linked.Count.ToString();
            cd[5] = Text(challan["ISNILCHALLAN"]);
            cd[6] = Status(challan["CORRECTIONSTATUS"]) == CorrectionStatus.Regular ? Text(challan["ISUPDATEDCHALLAN"]) : "1";
            cd[8] = Text(challan["TRNVOUCHERNO"]);
            cd[11] = Text(challan["BANKCHALLANO"]);
            cd[15] = Text(challan["BSRCODE"]).Length > 0 ? Text(challan["BSRCODE"]) : Text(challan["LINKEDCOUNT"]);
            cd[17] = Date(challan["CHALLANPAIDDATE"]);
            cd[20] = Text(challan["TAXNAME"]);
            cd[21] = Amount(Number(challan["INCOMETAX"]));
            cd[22] = Amount(Number(challan["SURCHARGE"]));
            cd[23] = Amount(Number(challan["EDUCATIONCESS"]));
            cd[24] = Amount(Number(challan["INTEREST"]));
            cd[25] = Amount(Number(challan["OTHERS"]));
            cd[26] = Amount(Number(challan["CHALLANTOTAL"]));
            cd[28] = Amount(linked.Sum(d => Number(d["infoTotalTax"])));
            cd[29] = Amount(linked.Sum(d => Number(d["taxDeducted"])));
            cd[30] = Amount(linked.Sum(d => Number(d["infoIncomeTax"])));
            cd[31] = Amount(linked.Sum(d => Number(d["infoSurcharge"])));
            cd[32] = cd[28];
            cd[35] = Text(challan["MODEOFPAYMENT"]) == ((int)ModeOfPayment.Cheque).ToString() ? "1" : "0";
            cd[36] = Number(challan["ISBOOKENTRY"]) == 1 ? "Y" : "N";
            cd[39] = Amount(Number(challan["FEE"]));
            cd[40] = Text(challan["MINORHEAD"]);
            lines.Add(cd);

            foreach (DataRow deduction in linked)
            {
                string[] dd = Fields(43, "DD");
                dd[2] = "1";
                dd[3] = challanNo;
                dd[4] = Text(deduction["ereturnID"]);
                dd[5] = Mode(Status(deduction["CORRECTIONSTATUS"]));
                dd[6] = Text(deduction["deducteeSerialNo"]);
                dd[7] = form == FormType.Form24 ? "" : Text(deduction["DEDUCTEECODE"]);
                dd[9] = Text(deduction["PAN"]);
                dd[11] = Text(deduction["PANREFERENCE"]);
                dd[12] = Text(deduction["NAME"]);
                dd[13] = Amount(Number(deduction["taxDeducted"]));
                dd[14] = Amount(Number(deduction["infoIncomeTax"]));
                dd[15] = Amount(Number(deduction["infoSurcharge"]));
                dd[16] = Amount(Number(deduction["infoTotalTax"]));
                dd[18] = dd[16];
                dd[21] = Amount(Number(deduction["paymentAmount"]));
                dd[22] = Date(deduction["paymentDate"]);
                dd[23] = Date(deduction["dateOfTDSDeposited"]);
                dd[30] = Text(deduction["PANFLAG"]);
                dd[31] = Text(deduction["PANCOUNTER"]);
                dd[33] = Text(deduction["TAXNAME"]);
                lines.Add(dd);
            }
        }

        foreach (DataRow salary in salaries.Rows)
        {
            string[] sd = Fields(79, "SD");
            sd[2] = "1";
            sd[3] = Text(salary["DEDUCTEESERIALNO"]);
            sd[4] = Mode(Status(salary["CORRECTIONSTATUS"]));
            sd[6] = Text(salary["PAN"]);
            sd[7] = Text(salary["PANREFERENCE"]);
            sd[8] = Text(salary["NAME"]);
            sd[10] = Date(salary["EMPLOYMENTFROM"]);
            sd[11] = Date(salary["EMPLOYMENTTO"]);
            string[] amounts =
            {
                "GROSSSALARY", null, null, "DEDUCTIONUS16", "INCOMEFROMSALARIES", "OTHERINCOME", "GROSSTOTALINCOME", null, null,
                "TOTALDEDUNDERCHAPTERVIA", "TOTALTAXABLEINCOME", "TAXONTOTALINCOME", "SURCHARGE", "EDUCATIONCESS", "RELIEFUS89",
                "NETTAXPAYABLE", "TOTALTDS", "TAXPAYABLE"
            };
            for (int i = 0; i < amounts.Length; i++)
            {
                if (amounts[i] != null)
                {
                    sd[12 + i] = Amount(Number(salary[amounts[i]]));
                }
            }
            sd[30] = Text(salary["PANFLAG"]);
            sd[31] = Text(salary["PANCOUNTER"]);
            lines.Add(sd);
        }

        var statement = new StringBuilder();
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i][0] = (i + 1).ToString();
            statement.Append(string.Join("^", lines[i])).Append("\r\n");
        }
        return statement.ToString();
    }

    private static DataTable Read(SqliteConnection connection, string sql, object[] values)
    {
        using (var command = new SqliteCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }
    }

    private static string[] Fields(int count, string recordType)
    {
        string[] fields = Enumerable.Repeat(string.Empty, count).ToArray();
        fields[1] = recordType;
        return fields;
    }

    private static CorrectionStatus Status(object value)
    {
        return (CorrectionStatus)(int)Number(value);
    }

    /// <summary>
    /// The mode of a record in the correction statement: O as filed, U updated, A added.
    /// </summary>
    private static string Mode(CorrectionStatus status)
    {
        return status == CorrectionStatus.Complete ? "U" : status == CorrectionStatus.CompleteRevised ? "A" : "O";
    }

    private static string Text(object value)
    {
        return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static string Flag(object value)
    {
        return Number(value) == 1 ? "Y" : "N";
    }

    private static double Number(object value)
    {
        double number;
        return double.TryParse(Text(value), NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
    }

    private static string Amount(double value)
    {
        return value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    private static string Date(object value)
    {
        DateTime date;
        if (value is DateTime)
        {
            date = (DateTime)value;
        }
        else if (!DateTime.TryParse(Text(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            return string.Empty;
        }
        return date.Year <= 1900 ? string.Empty : date.ToString("ddMMyyyy");
    }
}
