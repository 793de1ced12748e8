using System.Collections.Generic;
using System.Data;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;

/// <summary>
/// The facades as the data-entry handlers reach them: one instance whose members call the facades.
/// </summary>
public class BusinessFacade
{
    private static readonly BusinessFacade instance = new BusinessFacade();

    public static BusinessFacade Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The last digits of the short TAN the latest data file gave.
    /// </summary>
    public int tanSDigLastDigits { get; set; }

    public string GetTempFolder(string kind, FormType form, Quarter quarter)
    {
        return new CorrectionFacade().GetTempFolder(kind, form, quarter);
    }

    public bool UploadCorrectionStatus(int branchId, int accountId, int userRoleId, string fvuPath, string tmpFolder, string tokenNo, string ackFileName)
    {
        return new CorrectionFacade().UploadCorrectionStatus(branchId, accountId, userRoleId, fvuPath, tmpFolder, tokenNo, ackFileName);
    }

    public bool IsNewFVU(int accountId)
    {
        return new CorrectionFacade().IsNewFVU(accountId);
    }

    /// <summary>
    /// The tax sections; GetSectionID picks those of the form.
    /// </summary>
    public List<TaxSections> GetSections(FormType form)
    {
        return new Jalsano.TDS.Facade.TaxSectionFacade().GetTaxSections();
    }

    public DataSet GetUploadedCorrFile(int accountId, int form, int quarter)
    {
        return new CorrectionFacade().GetUploadedCorrFile(accountId, form, quarter, GetSections((FormType)form));
    }

    public int GetStatusRecords()
    {
        return new CorrectionFacade().GetStatusRecords();
    }

    public int DeleteCorrectionData(int accountId, int branchId, int form, int quarter, int userRoleId, List<LogDetails> logDetails)
    {
        return new CorrectionFacade().DeleteCorrectionData(accountId, branchId, form, quarter, userRoleId, logDetails);
    }

    public PageBindDT BindDataTable(int accountId, string text, int tanType, int quarterId)
    {
        return new CorrectionFacade().BindDataTable(accountId, text, tanType, quarterId);
    }
}
