/*
 * Turns the caret-separated lines of an FVU text file into one eReturnBatchHeader with its
 * challans and salary details, for the correction page. ReadFVUFile walks the lines in order and
 * picks a case from the record code in the second field. FH sets the file creation date. BH builds
 * the batch header. Each CD line builds a challan and hands the next lines to GetDeductees, and
 * each SD line builds a salary detail and hands the next lines to GetSection16SectionVIA. The line
 * index is passed to those helpers by reference, so the main loop resumes from wherever they leave
 * it. Deductor types, tax sections and banks are loaded once up front to turn codes into IDs, and
 * the method also writes fileCreationDate and several hidden fields on the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Jalsano.Framework;
using Jalsano.Security;
using Jalsano;
using Jalsano.TDS.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessLayer.Facade;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Ionic.Zip;
using Jalsano.TDS.BusinessObjects.EReturn;
using EReturn = Jalsano.TDS.BusinessObjects.EReturn;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    #region Read and Write File
    /// <summary>
    /// To Read File
    /// </summary>
    /// <param name="objectList"></param>
    private EReturn.eReturnBatchHeader ReadFVUFile(string[] objectList)
    {
        EReturn.eReturnFileHeader _fileHeader = new EReturn.eReturnFileHeader();
        // Stays null until a BH line is read and is the return value, so input with no BH line
        // returns null, and a CD or SD line that comes before any BH line throws a
        // NullReferenceException when it touches the header.
        EReturn.eReturnBatchHeader _bathHeader = null;

        #region Variable Declaration
        string[] _splitString = null;
        // _index is the field cursor within the current line. Each case steps it forward one field
        // at a time, so the order of the assignments below must match the record's field order
        // exactly.
        int _index = 0,_indexPos;
        // i is the line cursor. It is shared by reference with GetDeductees and
        // GetSection16SectionVIA, which can move it forward.
        int i = 0;
        // Reference lists are fetched once per call, so the per-line lookups below search these
        // in-memory lists instead of calling the facades again.
        List<Jalsano.TDS.BusinessObjects.DeductorType> deductorTypes = new DeductorFacade().GetDeductorType();
        // Tax sections are filtered by the session's selected branch and the page's form type and
        // quarter, so a challan's section name must exist for that combination.
        List<Jalsano.TDS.BusinessObjects.TaxSections> taxSections = new DeductionFacade().GetTaxSections(SessionHelper.Current.SelectedBranchID, (int)this._formType, (int)this._quarter);
        List<Jalsano.TDS.BusinessObjects.Bank> BankList = new BankFacade().GetBanksDetail();
        #endregion
        for (i = 0; i < objectList.Length; i++)
        {
            // Blank or whitespace-only lines are skipped. Any other line must contain at least one
            // '^', otherwise reading field 1 throws an IndexOutOfRangeException.
            if (objectList[i].Trim().Length > 0)
            {
                // String.Split keeps empty entries, so a blank value still occupies its position
                // and the fixed field offsets below stay valid.
                _splitString = objectList[i].Split('^');
                // Field 1 holds the record type. Codes other than FH, BH, CD and SD fall to
                // default and the line is ignored.
                switch (_splitString[1])
                {
                    case "FH":
                        _fileHeader = new EReturn.eReturnFileHeader();
                        // Field 4 is read as ddMMyyyy. For example, "15072010" gives year
                        // Substring(4,4)=2010, month Substring(2,2)=07 and day Substring(0,2)=15,
                        // which is 15 July 2010. A shorter value throws
                        // ArgumentOutOfRangeException.
                        this.fileCreationDate = new DateTime(Convert.ToInt32(_splitString[4].Substring(4, 4)), Convert.ToInt32(_splitString[4].Substring(2, 2)), Convert.ToInt32(_splitString[4].Substring(0, 2)));
                        // The BH case does not reset _index itself, so this reset (or the initial
                        // 0) is what lets BH start counting from field 0.
                        _index = 0;
                        //Skip the Iteration to Fetch Batch Header Information.
                        break;
                    case "BH":
                        // Each BH line creates a fresh header. If the input holds more than one BH
                        // line, only the last header, with the CD and SD lines that follow it, is
                        // returned.
                        _bathHeader = new EReturn.eReturnBatchHeader();
                        _bathHeader.LinkedChallans = new List<eReturnChallan>();


                        // Whether the salary list exists depends on the page's form type and
                        // quarter, not on the form number read from the file. SD lines add to this
                        // list.
                        if (this._formType == FormType.Form24 && this._quarter == Quarter.Quarter4)
                        {
                            _bathHeader.SalaryDetails = new List<eReturnSalaryDetail>();
                        }

                        // Field 0 must parse as an integer or Convert throws. BatchNumber is then
                        // reassigned from field 2 after the two increments, so field 2's value is
                        // the one kept.
                        _bathHeader.BatchNumber = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _index++;
                        _bathHeader.BatchNumber = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _bathHeader.ChallanCount = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        // "24Q" maps to Form24 and "26Q" to Form26. Any other value, including an
                        // empty field, becomes Form27.
                        _bathHeader.FormNumber = _splitString[_index] == "24Q" ? FormType.Form24 : _splitString[_index] == "26Q" ? FormType.Form26 : FormType.Form27;
                        _index++;
                        _bathHeader.TransactionType = _splitString[_index];
                        _index++;
                        _bathHeader.BatchUpdationIndicator = _splitString[_index];
                        _index++;
                        _bathHeader.OriginalRRRNo = _splitString[_index];
                        // Copying into the page's hidden field makes the original number available
                        // on the rendered page; the previous number and TAN below are handled the
                        // same way.
                        hdnOrgPRN.Value = _bathHeader.OriginalRRRNo;
                        _index++;

                        _bathHeader.PreviousRRRNo = _splitString[_index];
                        hdnPrePRN.Value = _bathHeader.PreviousRRRNo;
                        _index++;

                        _bathHeader.RRRNo = _splitString[_index];
                        _index++;
                        _bathHeader.RRRDate = _splitString[_index];
                        _index++;
                        _bathHeader.LastTAN = _splitString[_index];
                        _index++;
                        _bathHeader.TAN = _splitString[_index];
                        hdntdsTAN.Value = _bathHeader.TAN;
                        _index++;
                        _bathHeader.Filler1 = _splitString[_index];
                        _index++;
                        _bathHeader.PAN = _splitString[_index];
                        _index++;
                        // Only the first four characters are used, so "201011" gives 2010. A value
                        // shorter than four characters throws.
                        _bathHeader.AssesmentYear = Convert.ToInt32(_splitString[_index].Substring(0, 4));
                        _index++;
                        _bathHeader.FinancialYear = Convert.ToInt32(_splitString[_index].Substring(0, 4));
                        _index++;
                        // "Q1" to "Q3" map directly, and any other text, including empty, is
                        // treated as Quarter4.
                        _bathHeader.Period = _splitString[_index] == "Q1" ? Quarter.Quarter1 : _splitString[_index] == "Q2" ? Quarter.Quarter2 : _splitString[_index] == "Q3" ? Quarter.Quarter3 : Quarter.Quarter4;
                        _index++;
                        _bathHeader.DeductorName = _splitString[_index];
                        _index++;
                        _bathHeader.DeductorBranch = _splitString[_index];
                        // The branch comes from the session, not the file. Each challan later
                        // copies it from this header.
                        _bathHeader.BranchID = SessionHelper.Current.SelectedBranchID;
                        _index++;
                        _bathHeader.Address1 = _splitString[_index];
                        _index++;
                        _bathHeader.Address2 = _splitString[_index];
                        _index++;
                        _bathHeader.Address3 = _splitString[_index];
                        _index++;
                        _bathHeader.Address4 = _splitString[_index];
                        _index++;
                        _bathHeader.Address5 = _splitString[_index];
                        _index++;
                        _bathHeader.StateID = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _bathHeader.PinCode = _splitString[_index];
                        _index++;
                        _bathHeader.EmailAddress = _splitString[_index];
                        _index++;
                        _bathHeader.STDCode = _splitString[_index];
                        _index++;
                        _bathHeader.PhoneNumber = _splitString[_index];
                        _index++;
                        // Only "Y" or "y" counts as true. Empty or any other value is false; the
                        // same rule applies to the other Y/N flags below.
                        _bathHeader.AddressChange = _splitString[_index].ToUpper() == "Y" ? true : false;
                        _index++;
                        _bathHeader.DeductorType = _splitString[_index];

                        // FindIndex returns -1 when no deductor type has this category code. The
                        // indexer on the next line then throws ArgumentOutOfRangeException, so an
                        // unknown code aborts the whole read.
                        _indexPos = deductorTypes.FindIndex(item => item.CategoryCode == _bathHeader.DeductorType);

                        _bathHeader.DeductorTypeID = deductorTypes[_indexPos].DeductorTypeID;

                        // StatusID is 1 for a government deductor type and 2 for every other type.
                        if(deductorTypes[_indexPos].IsGovernment == true)
                            _bathHeader.StatusID = 1;
                        else
                            _bathHeader.StatusID = 2;

                       // Field 32 starts the responsible person block, which runs through field
                       // 45.
                       _index++;
                        _bathHeader.ResponsiblePersons = new ResponsiblePerson();
                        _bathHeader.ResponsiblePersons.PersonName = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.Designation = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.Address1 = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.Address2 = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.Address3 = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.Address4 = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.Address5 = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.StateID = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _bathHeader.ResponsiblePersons.PinCode = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.EmailAddress = _splitString[_index];
                        _index++;


                        // Field 42 means different things by year. When the page's financial year
                        // is 2009 it is stored as remarks and the mobile number is blanked;
                        // otherwise it is the mobile number. Either way exactly one field is
                        // consumed, so later offsets do not shift.
                        if (Common.ConvertToInt(hdnFinYear.Value) == 2009)
                        {
                            _bathHeader.remarks = _splitString[_index];
                            _bathHeader.ResponsiblePersons.MobileNumber = string.Empty;
                        }
                        else
                        {
                            _bathHeader.ResponsiblePersons.MobileNumber = _splitString[_index];
                        }
                        _index++;
                        _bathHeader.ResponsiblePersons.STDCode = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.PhoneNumber = _splitString[_index];
                        _index++;
                        _bathHeader.ResponsiblePersons.AddressChange = _splitString[_index].ToUpper() == "Y" ? true : false;
                        _index++;
                        // The text is parsed as a double and then Convert.ToInt64 rounds to the
                        // nearest integer, with ties going to even. "1234.5" becomes 1234 and
                        // "1235.5" becomes 1236, and an empty field gives 0.
                        _bathHeader.TotalChallanAmount = Convert.ToInt64(_splitString[_index] != string.Empty ? Convert.ToDouble(_splitString[_index]) : 0);
                        _index++;
                        _bathHeader.TDSCircle = _splitString[_index];
                        _index++;
                        // An empty count becomes "0". A non-empty value must be plain integer
                        // text; "12.00" would throw a FormatException.
                        _bathHeader.SalaryCount = Convert.ToInt32(_splitString[_index]!=string.Empty?_splitString[_index]:"0");
                        _index++;
                        _bathHeader.TotalSalaryAmount =  Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _bathHeader.IsAOApproved = _splitString[_index].ToUpper() == "Y" ? true : false;
                        _index++;
                        _bathHeader.AOApprovalNumber = _splitString[_index];
                        _index++;
                        _bathHeader.LastDeductorType = _splitString[_index];
                        _index++;
                        _bathHeader.GovtAddStateID = Convert.ToInt32(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _bathHeader.GovtAddPAOCode = _splitString[_index];
                        _index++;
                        _bathHeader.GovtAddDDOCode = _splitString[_index];
                        _index++;
                        _bathHeader.GovtAddMinistry = Convert.ToInt32(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _bathHeader.GovtAddOtherName = _splitString[_index];
                        _index++;
                        _bathHeader.Filler2 = _splitString[_index];
                        _index++;
                        _bathHeader.GovtAddPAORegnNo = _splitString[_index];
                        _index++;
                        _bathHeader.GovtAddDDORegnNo = _splitString[_index];
                        _index++;
                        // RecordHash is field 61, so a BH line needs at least 62 fields or an
                        // IndexOutOfRangeException is thrown.
                        _bathHeader.RecordHash = _splitString[_index];
                        _index++;

                        break;
                    case "CD":
                        eReturnChallan _challan = new eReturnChallan();
                        // CD keeps its own cursor from 0 and skips fields 0 and 1, so BatchNumber
                        // is read from field 2.
                        _index = 0;
                       
                        _index++;
                        _index++;
                        _challan.BatchNumber = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _challan.EReturnID = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _challan.DeducteeCount = Convert.ToInt32(_splitString[_index] != "" ? _splitString[_index] : "0");
                        _index++;

                        
                        _challan.IsNillChallan = _splitString[_index];
                        _index++;
                        // An empty field or "0" gives 0, and any other text, such as "2", gives 1.
                        // The inner choice yields only "0" or "1", so Convert.ToInt16 cannot fail
                        // here.
                        _challan.IsUpdateChallan = Convert.ToInt16(_splitString[_index] == "" ? "0" : _splitString[_index] == "0" ? "0" : "1");
                        _index++;
                        _challan.Filler3 = _splitString[_index];
                        _index++;
                        _challan.Filler4 = _splitString[_index];
                        _index++;
                        _challan.Filler5 = _splitString[_index];
                        _index++;
                        _challan.LastBankChallanNumber = _splitString[_index];
                        _index++;
                        _challan.BankChallanNumber = _splitString[_index];
                        _index++;
                        _challan.LastTransferVoucherNumber = _splitString[_index];
                        _index++;
                        _challan.TransferVoucherNumber = _splitString[_index];
                        _index++;

                        // The meaning of fields 14 and 15 depends on whether there is a bank
                        // challan number. With one, field 14 is the last BSR code and field 15 the
                        // current one. Without one, field 14 is skipped and field 15 is the
                        // receipt number. Both paths leave _index at 15, so the next read is field
                        // 16.
                        if (_challan.BankChallanNumber != "")
                        {
                            _challan.LastBankBSRCode = _splitString[_index];
                            if (_challan.LastBankBSRCode != "")
                                _challan.LastBankID = BankList[BankList.FindIndex(item => item.BankCode == _challan.LastBankBSRCode)].BankId;
                            else
                                _challan.LastBankID = -1;
                            _index++;
                            _challan.BankBSRCode = _splitString[_index];
                            if (_challan.BankBSRCode != "")
                                _challan.BankID = BankList[BankList.FindIndex(item => item.BankCode == _challan.BankBSRCode)].BankId;
                            else
                                _challan.BankID = -1;
                            // A bank challan has no receipt number, so the receipt is set to empty
                            // here.
                            _challan.TVReceiptNo = "";
                        }
                        else 
                        {
                            _index++;
                            _challan.TVReceiptNo = _splitString[_index];
                            _challan.LastBankID = -1;
                            _challan.BankID = -1;
                        }
                        _index++;
                        // Dates use the same ddMMyyyy slicing as the file header. An empty field
                        // gives Common.DefaultDate.
                        _challan.LastChallanPaidDate = _splitString[_index] != string.Empty ? new DateTime(Convert.ToInt32(_splitString[_index].Substring(4, 4)), Convert.ToInt32(_splitString[_index].Substring(2, 2)), Convert.ToInt32(_splitString[_index].Substring(0, 2))) : Jalsano.Framework.Common.DefaultDate;
                        _index++;
                        _challan.ChallanPaidDate = _splitString[_index] != string.Empty ? new DateTime(Convert.ToInt32(_splitString[_index].Substring(4, 4)), Convert.ToInt32(_splitString[_index].Substring(2, 2)), Convert.ToInt32(_splitString[_index].Substring(0, 2))) : Jalsano.Framework.Common.DefaultDate;
                        _index++;
                        _challan.Filler6 = _splitString[_index];
                        _index++;
                        _challan.Filler7 = _splitString[_index];
                        _index++;
                        _challan.SectionName = _splitString[_index];
                        // The section name must match a TaxName in the list loaded for this
                        // branch, form and quarter; otherwise FindIndex returns -1 and the indexer
                        // throws.
                        _challan.SectionID = taxSections[taxSections.FindIndex(item => item.TaxName == _challan.SectionName)].SectionId;
                        _index++;
                        _challan.IncomeTax = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.Surcharge = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.EducationCess = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.Interest = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.Others = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.TotalChallanAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.LastTotalChallanAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChallanDeducteeTaxDeductedAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChallanDeducteeIncomeTaxAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChallanDeducteeSurchargeAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChallanDeducteeCessAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        // Field 32 is assigned to the same property as field 28, so the value that
                        // remains is field 32's. Field 28 must still parse.
                        _challan.ChallanDeducteeTaxDeductedAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChallanDeducteeInterestAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChallanDeducteeOtherAmount = Convert.ToDouble(_splitString[_index] != string.Empty ? _splitString[_index] : "0");
                        _index++;
                        _challan.ChequeNumber = _splitString[_index];
                        _index++;
                        _challan.EntryType = _splitString[_index];
                        _index++;
                        // Here whitespace-only text also counts as zero, because the value is
                        // trimmed before the emptiness check.
                        _challan.PendingAmount = (_splitString[_index].Trim() == "" ? 0 : Convert.ToDouble(_splitString[_index]));
                        _index++;
                        _challan.RecordHash = _splitString[_index];
                        _index++;

                        // The branch, form type and quarter are stamped onto the challan from the
                        // header and page. This needs a BH line earlier in the input.
                        _challan.BranchID = _bathHeader.BranchID;
                        _challan.FormType = this._formType;
                        _challan.Quarter = this._quarter;
                        // Payment mode is chosen as follows. A bank challan with cheque "0" is
                        // Cash and its cheque number is cleared. A bank challan with any other
                        // cheque number is Cheque. With no bank challan, nil challan "Y" is Cash,
                        // and anything else is TDS.
                        if (_challan.BankChallanNumber != "")
                        {
                            if (_challan.ChequeNumber == "0")
                            {
                                _challan.ModeOfPayment = ModeOfPayment.Cash;
                                _challan.ChequeNumber = "";
                            }
                            else
                            { _challan.ModeOfPayment = ModeOfPayment.Cheque; }
                        }
                        else if (_challan.IsNillChallan == "Y")
                            _challan.ModeOfPayment = ModeOfPayment.Cash;
                        else
                            _challan.ModeOfPayment = ModeOfPayment.TDS;


                        // i is moved past the CD line before the hand-off. Because GetDeductees
                        // takes i by reference, the loop's own i++ then applies to whatever value
                        // comes back, so the two must agree on where the next record begins.
                        i++;
                        _challan.LinkedDeductees = GetDeductees(ref i, objectList);

                        // The challan is added only after its deductees are attached, so the
                        // header never holds a challan without its deductee list.
                        _bathHeader.LinkedChallans.Add(_challan);
                        break;
                    case "SD":
                        Jalsano.TDS.BusinessObjects.EReturn.eReturnSalaryDetail _SalaryDetails = new EReturn.eReturnSalaryDetail();
                        // The SD cursor restarts at 0. Field 1, the record code itself, is stored
                        // as RecordType.
                        _index = 0;
                        _index++;
                        _SalaryDetails.RecordType = _splitString[_index];
                        _index++;
                        _SalaryDetails.BatchNumber = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        // The same field is stored as both the serial number and the correction
                        // serial number.
                        _SalaryDetails.EmployeeSerialNo = Convert.ToInt32(_splitString[_index]);
                        _SalaryDetails.CorrEmployeeSerialNo = Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _SalaryDetails.Mode = _splitString[_index];
                        _index++;
                        _SalaryDetails.Filler7 = _splitString[_index];
                        _index++;
                        _SalaryDetails.EmployeePAN = _splitString[_index];
                        _index++;
                        _SalaryDetails.EmployeePANReference = _splitString[_index];
                        _index++;
                        _SalaryDetails.EmployeeName = _splitString[_index];
                        _index++;
                        _SalaryDetails.EmployeeGender = _splitString[_index];
                        _index++;
                        _SalaryDetails.EmploymentFrom = _splitString[_index] != string.Empty ? new DateTime(Convert.ToInt32(_splitString[_index].Substring(4, 4)), Convert.ToInt32(_splitString[_index].Substring(2, 2)), Convert.ToInt32(_splitString[_index].Substring(0, 2))) : Common.DefaultDate;
                        _index++;
                        _SalaryDetails.EmploymentTo = _splitString[_index] != string.Empty ? new DateTime(Convert.ToInt32(_splitString[_index].Substring(4, 4)), Convert.ToInt32(_splitString[_index].Substring(2, 2)), Convert.ToInt32(_splitString[_index].Substring(0, 2))) : Common.DefaultDate;
                        _index++;
                        // Unlike the challan amounts, most SD numeric fields have no fallback for
                        // empty text, so an empty value throws a FormatException. The exceptions
                        // are LastGrossTotalIncome, PanFlag and PanCounter.
                        _SalaryDetails.GrossSalary = Convert.ToDouble((_splitString[_index]));
                        _index++;
                        _SalaryDetails.Filler8 = _splitString[_index];
                        _index++;
                        _SalaryDetails.SalaryCountSection16 = Convert.ToInt32(_splitString[_index]);
                        // The Section 16 list is created only when the count is positive; with a
                        // count of zero it is not assigned here. The Chapter VIA list below
                        // follows the same rule.
                        if (_SalaryDetails.SalaryCountSection16 > 0)
                            _SalaryDetails.SalarySection16 = new List<eReturnSection16>();
                        _index++;
                        _SalaryDetails.TotalDeductionSection16 = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.IncomeFromSalary = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.OtherIncome = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.GrossTotalIncome = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.LastGrossTotalIncome = Convert.ToDouble(_splitString[_index] != "" ? _splitString[_index] : "0");
                        _index++;
                        _SalaryDetails.SalaryCountVIA = Convert.ToInt32(_splitString[_index]);
                        if (_SalaryDetails.SalaryCountVIA > 0)
                            _SalaryDetails.SalarySectionVIA = new List<eReturnChapterVIA>();
                        _index++;
                        _SalaryDetails.TotalDeductionVIA = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.TotalTaxableIncome = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.IncomeTaxOnTotalAmount = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.Surcharge = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.EducationCess = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.TotalUS89Relief = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.NetIncomeTaxPayable = Convert.ToDouble(_splitString[_index]);
                        _index++;

                        _SalaryDetails.TotalTDS = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        _SalaryDetails.ShortFall = Convert.ToDouble(_splitString[_index]);
                        _index++;
                        // An empty field becomes a space. Otherwise Convert.ToChar needs exactly
                        // one character, and longer text throws a FormatException.
                        _SalaryDetails.PanFlag = _splitString[_index] == "" ? ' ' : Convert.ToChar(_splitString[_index]);
                        _index++;
                        _SalaryDetails.PanCounter = _splitString[_index] == "" ? 0 : Convert.ToInt32(_splitString[_index]);
                        _index++;
                        _SalaryDetails.Remarks3 = _splitString[_index];
                        _index++;
                        // This is the same hand-off as for CD lines. The salary detail is also
                        // passed by reference, so the Add below stores whatever object
                        // _SalaryDetails refers to after the call.
                        i++;
                        GetSection16SectionVIA(ref i, ref _SalaryDetails, objectList);

                        // This needs the header's SalaryDetails list, which this method creates
                        // only when the page is on Form24 and Quarter4.
                        _bathHeader.SalaryDetails.Add(_SalaryDetails);
                        break;
                    default:
                        break;
                }
            }
        }
        // Returns the header built from the last BH line, or null if no BH line was read.
        return _bathHeader;
    }

    #endregion
}
