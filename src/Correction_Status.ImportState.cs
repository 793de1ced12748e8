using System;
using System.Collections.Generic;
using Jalsano.TDS.BusinessObjects;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// State of one import run read by the deduction and challan helpers: the nil challan
    /// numbers of the file, the file layout flag, the sections of the form, the date that stands
    /// in for empty dates, the next deductee serial number and the state of new deductees.
    /// </summary>
    private List<string> NilChallanNos = new List<string>();
    private bool _newFVU;
    private List<TaxSections> sections;
    private DateTime currentDate;
    private int deducteeSNo;
    private int stateID;

    /// <summary>
    /// A new deductee of the statement, as a row of CORRDEDUCTEEDETAIL.
    /// </summary>
    private sealed class NewDeducteeEntry
    {
        public int BRANCHID { get; set; }
        public int FORMTYPE { get; set; }
        public int QUARTER { get; set; }
        public int SERIALNO { get; set; }
        public int? DEDUCTEEID { get; set; }
        public int EMPLOYEEID { get; set; }
        public string NAME { get; set; }
        public string FATHERNAME { get; set; }
        public string ADDRESS1 { get; set; }
        public string ADDRESS2 { get; set; }
        public string ADDRESS3 { get; set; }
        public string CITY { get; set; }
        public int STATEID { get; set; }
        public string PINCODE { get; set; }
        public int RESIDENTIALSTATUSID { get; set; }
        public int DEDUCTEETYPEID { get; set; }
        public string EMAIL { get; set; }
        public string PHONE { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }
        public string ERRORPAN { get; set; }
        public string ERRORPANREFERENCE { get; set; }
        public int DEDUCTEECODE { get; set; }
        public int ISSENIORCITIZEN { get; set; }
        public int ISACTIVE { get; set; }
        public int STATUS { get; set; }
        public char PANFLAG { get; set; }
        public int PANCOUNTER { get; set; }
    }

    private sealed partial class SalarySectionScope
    {
        /// <summary>
        /// The sections under which salary deductions are claimed.
        /// </summary>
        public List<SalarySections> salarySections;
    }
}
