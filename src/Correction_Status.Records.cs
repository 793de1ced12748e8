/*
 * Defines two value types, challan and deduction, which carry amounts, identifiers and dates, each
 * with a field-by-field Equals overload and an XOR-combined GetHashCode built over the same
 * fields, so two values that this Equals judges equal also hash alike. Both are plain settable
 * data with no validation, and totals are stored as given rather than computed from their parts.
 * The Correction_Status page class gains a nested BankCodeMatch helper that holds one dynamically
 * typed item and tests Bank objects against that item's BSRCODE.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.Facade;
using System.Web.SessionState;
using System.Web.UI.WebControls.Expressions;

#region " Internal Structures "

/// <summary>
/// ChallanSerialNo and CHALLANID take no part in Equals or GetHashCode, so two challans that differ
/// only in those two fields count as equal.
/// </summary>
public struct challan
{
    public int eReturnID { get; set; }
    public int SECTIONID { get; set; }
    public double INCOMETAX { get; set; }
    public double SURCHARGE { get; set; }
    public double EDUCATIONCESS { get; set; }
    public double INTEREST { get; set; }
    public double OTHERS { get; set; }
    public double PENALTY { get; set; }
    /// <summary>
    /// Stored independently of the component amounts; setting INCOMETAX or the others does not
    /// update it.
    /// </summary>
    public double CHALLANTOTAL { get; set; }
    public string BANKCHALLANNO { get; set; }
    public string TRNVOUCHERNO { get; set; }
    public DateTime CHALLANPAIDDATE { get; set; }
    public string TVReceiptNo { get; set; }
    public int ChallanSerialNo { get; set; }
    public int CHALLANID { get; set; }

    /// <summary>
    /// An overload taking challan, not an override of object.Equals. Doubles use double.Equals, so
    /// amounts must match exactly, and NaN matches NaN. Strings use case-sensitive ordinal
    /// comparison, and two null strings count as equal.
    /// </summary>
    public bool Equals(challan challan)
    {
        // If parameter is null, return false.
        if (ReferenceEquals(challan, null))
        {
            return false;
        }

        if (ReferenceEquals(this, challan))
        {
            return false;
        }

        // Return true if the fields match.
        return (eReturnID.Equals(challan.eReturnID)) && (SECTIONID.Equals(challan.SECTIONID))
            && (INCOMETAX.Equals(challan.INCOMETAX)) && (SURCHARGE.Equals(challan.SURCHARGE))
            && (EDUCATIONCESS.Equals(challan.EDUCATIONCESS)) && (INTEREST.Equals(challan.INTEREST))
            && (OTHERS.Equals(challan.OTHERS)) && (PENALTY.Equals(challan.PENALTY))
            && (CHALLANTOTAL.Equals(challan.CHALLANTOTAL)) && (string.Equals(BANKCHALLANNO, challan.BANKCHALLANNO))
            && (string.Equals(TRNVOUCHERNO, challan.TRNVOUCHERNO)) && (CHALLANPAIDDATE.Equals(challan.CHALLANPAIDDATE))
            && (string.Equals(TVReceiptNo, challan.TVReceiptNo));
    }

    /// <summary>
    /// Ints hash to their own value, so XOR lets equal int fields cancel: eReturnID 7 and SECTIONID
    /// 7 give 7 ^ 7 = 0, and swapping values between fields leaves the hash unchanged.
    /// </summary>
    public override int GetHashCode()
    {
        int hashIDReturn = eReturnID.GetHashCode();
        int hashSECTIONID = SECTIONID.GetHashCode();
        int hashINCOMETAX = INCOMETAX.GetHashCode();
        int hashSURCHARGE = SURCHARGE.GetHashCode();
        int hashEDUCATIONCESS = EDUCATIONCESS.GetHashCode();
        int hashINTEREST = INTEREST.GetHashCode();
        int hashOTHERS = OTHERS.GetHashCode();
        int hashPENALTY = PENALTY.GetHashCode();
        int hashCHALLANTOTAL = CHALLANTOTAL.GetHashCode();
        int hashBANKCHALLANNO = BANKCHALLANNO == null ? 0 : BANKCHALLANNO.GetHashCode();
        int hashTRNVOUCHERNO = TRNVOUCHERNO == null ? 0 : TRNVOUCHERNO.GetHashCode();
        int hashCHALLANPAIDDATE = CHALLANPAIDDATE.GetHashCode();
        int hashTVReceiptNo = TVReceiptNo == null ? 0 : TVReceiptNo.GetHashCode();

        //Calculate the hash code. 
        return hashIDReturn ^ hashSECTIONID ^ hashINCOMETAX ^ hashSURCHARGE ^ hashEDUCATIONCESS ^ hashINTEREST ^ hashOTHERS ^ hashPENALTY ^ hashCHALLANTOTAL ^ hashBANKCHALLANNO ^ hashTRNVOUCHERNO ^ hashCHALLANPAIDDATE ^ hashTVReceiptNo;
    }

}

/// <summary>
/// PANREFERENCE is left out of both Equals and GetHashCode, so deductions that differ only there
/// compare equal.
/// </summary>
public struct deduction
{
    public string NAME { get; set; }
    public string PAN { get; set; }
    public int DEDUCTEECODE { get; set; }
    public string PANREFERENCE { get; set; }
    public int CHALLANERETURNID { get; set; }
    public int ERETURNID { get; set; }
    public int SECTIONID { get; set; }
    public double INCOMETAX { get; set; }
    public double SURCHARGE { get; set; }
    public double EDUCATIONCESS { get; set; }
    public double PAYMENTMADE { get; set; }
    public double TOTALDEDUCTED { get; set; }
    public DateTime PAYMENTDATE { get; set; }

    /// <summary>
    /// Uses the non-short-circuit &amp; operator, so every field comparison runs even after a
    /// mismatch. Because the comparisons have no side effects, the result is the same as with
    /// &amp;&amp;.
    /// </summary>
    public bool Equals(deduction deduction)
    {
        // If parameter is null, return false.
        if (ReferenceEquals(deduction, null))
        {
            return false;
        }

        if (ReferenceEquals(this, deduction))
        {
            return false;
        }

        // Return true if the fields match.
        return ((string.Equals(NAME, deduction.NAME)) & (string.Equals(PAN, deduction.PAN))
            & (DEDUCTEECODE.Equals(deduction.DEDUCTEECODE)) & (SECTIONID.Equals(deduction.SECTIONID))
            & (INCOMETAX.Equals(deduction.INCOMETAX)) & (SURCHARGE.Equals(deduction.SURCHARGE))
            & (EDUCATIONCESS.Equals(deduction.EDUCATIONCESS)) & (PAYMENTMADE.Equals(deduction.PAYMENTMADE))
            & (TOTALDEDUCTED.Equals(deduction.TOTALDEDUCTED)) & (PAYMENTDATE.Equals(deduction.PAYMENTDATE))
            & (ERETURNID.Equals(deduction.ERETURNID)) & (CHALLANERETURNID.Equals(deduction.CHALLANERETURNID)));
    }

    /// <summary>
    /// The fields are XORed in a different order than Equals lists them. XOR is commutative, so
    /// only the set of fields matters, and it matches the twelve fields Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        // A null NAME or PAN contributes 0, as the null strings do in challan.
        int hashNAME = NAME == null ? 0 : NAME.GetHashCode();
        int hashPAN = PAN == null ? 0 : PAN.GetHashCode();
        int hashDEDUCTEECODE = DEDUCTEECODE.GetHashCode();
        int hashCHALLANRETURNID = CHALLANERETURNID.GetHashCode();
        int hashERETURNID = ERETURNID.GetHashCode();
        int hashSECTIONID = SECTIONID.GetHashCode();
        int hashINCOMETAX = INCOMETAX.GetHashCode();
        int hashSURCHARGE = SURCHARGE.GetHashCode();
        int hashEDUCATIONCESS = EDUCATIONCESS.GetHashCode();
        int hashPAYMENTMADE = PAYMENTMADE.GetHashCode();
        int hashPAYMENTDATE = PAYMENTDATE.GetHashCode();
        int hashTOTALDEDUCTED = TOTALDEDUCTED.GetHashCode();

        //Calculate the hash code. 
        return hashSECTIONID ^ hashINCOMETAX ^ hashSURCHARGE ^ hashEDUCATIONCESS ^ hashPAYMENTMADE ^ hashPAYMENTDATE ^ hashTOTALDEDUCTED ^ hashERETURNID ^ hashCHALLANRETURNID ^ hashNAME ^ hashPAN ^ hashDEDUCTEECODE;
    }
}

#endregion

public partial class Correction_Status : BasePage, IRequiresSessionState, ICallbackEventHandler
{
    /// <summary>
    /// Wraps one item so that MatchesBankCode has the shape of a Predicate&lt;Bank&gt; and can test
    /// each Bank against that item.
    /// </summary>
    private sealed class BankCodeMatch
    {
        /// <summary>
        /// Declared dynamic, so the BSRCODE lookup and the type it returns are resolved only at run
        /// time.
        /// </summary>
        public dynamic item;

        public bool MatchesBankCode(Bank item1)
        {
            // Bound at run time, so a null item, or one without a BSRCODE member, throws
            // RuntimeBinderException here. How == behaves depends on BSRCODE's runtime type.
            return item1.BankCode == item.BSRCODE;
        }
    }
}
