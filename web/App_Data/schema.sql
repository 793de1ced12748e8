-- The site's database (SQLite), applied by DB.Open on first use.

-- Correction data of the import (begin)

-- Banks, known by their BSR code.
CREATE TABLE BANK (
    BANKID INTEGER PRIMARY KEY,
    BSRCODE TEXT NOT NULL,
    BANKNAME TEXT
);
INSERT INTO BANK (BANKID, BSRCODE, BANKNAME) VALUES
    (1, '0510308', 'State Bank of India, Fort, Mumbai'),
    (2, '0004329', 'State Bank of India, Parliament Street, New Delhi'),
    (3, '6390340', 'HDFC Bank, Kamala Mills, Mumbai'),
    (4, '0240020', 'Punjab National Bank, Connaught Place, New Delhi'),
    (5, '0180001', 'Bank of Baroda, Mandvi, Vadodara'),
    (6, '6910013', 'ICICI Bank, Bandra Kurla Complex, Mumbai'),
    (7, '0280002', 'Canara Bank, J C Road, Bengaluru'),
    (8, '0260001', 'Union Bank of India, Nariman Point, Mumbai');

-- TDS sections of each form; TAXNAME is the code the e-return file writes (the short file code,
-- e.g. 94C, and the section number, e.g. 194C, name the same section).
CREATE TABLE TAXSECTIONS (
    SECTIONID INTEGER NOT NULL,
    TAXNAME TEXT NOT NULL,
    FORMID INTEGER NOT NULL,
    DESCRIPTION TEXT
);
INSERT INTO TAXSECTIONS (SECTIONID, TAXNAME, FORMID, DESCRIPTION) VALUES
    (1, '92A', 24, 'Salary to government employees'),
    (2, '92B', 24, 'Salary other than to government employees'),
    (2, '192', 24, 'Salary other than to government employees'),
    (3, '92C', 24, 'Salary paid by a non-government deductor to a government employee'),
    (4, '193', 26, 'Interest on securities'),
    (5, '194', 26, 'Dividends'),
    (6, '94A', 26, 'Interest other than on securities'),
    (6, '194A', 26, 'Interest other than on securities'),
    (7, '94B', 26, 'Winnings from lotteries'),
    (7, '194B', 26, 'Winnings from lotteries'),
    (8, '94C', 26, 'Payments to contractors'),
    (8, '194C', 26, 'Payments to contractors'),
    (9, '94D', 26, 'Insurance commission'),
    (9, '194D', 26, 'Insurance commission'),
    (10, '94H', 26, 'Commission or brokerage'),
    (10, '194H', 26, 'Commission or brokerage'),
    (11, '4IA', 26, 'Rent of plant and machinery'),
    (12, '4IB', 26, 'Rent of land and building'),
    (13, '94J', 26, 'Fees for professional or technical services'),
    (13, '194J', 26, 'Fees for professional or technical services'),
    (14, '4JB', 26, 'Fees for professional services'),
    (15, '94I', 26, 'Rent'),
    (15, '194I', 26, 'Rent'),
    (16, '195', 27, 'Other sums payable to non-residents'),
    (17, '94E', 27, 'Payments to non-resident sportsmen'),
    (17, '194E', 27, 'Payments to non-resident sportsmen'),
    (18, '96A', 27, 'Income in respect of units of non-residents'),
    (18, '196A', 27, 'Income in respect of units of non-residents'),
    (19, '96B', 27, 'Income from units to an offshore fund'),
    (19, '196B', 27, 'Income from units to an offshore fund'),
    (20, '6CA', 28, 'Alcoholic liquor for human consumption'),
    (21, '6CB', 28, 'Timber obtained under a forest lease'),
    (22, '6CE', 28, 'Scrap'),
    (23, '6CL', 28, 'Parking lot');

-- Categories of deductor; ISGOVERNMENT marks the government ones.
CREATE TABLE DEDUCTORTYPE (
    DEDUCTORTYPEID INTEGER PRIMARY KEY,
    CATEGORYCODE TEXT NOT NULL,
    DESCRIPTION TEXT,
    ISGOVERNMENT INTEGER NOT NULL DEFAULT 0
);
INSERT INTO DEDUCTORTYPE (DEDUCTORTYPEID, CATEGORYCODE, DESCRIPTION, ISGOVERNMENT) VALUES
    (1, 'A', 'Central Government', 1),
    (2, 'S', 'State Government', 1),
    (3, 'D', 'Statutory body (Central Government)', 1),
    (4, 'E', 'Statutory body (State Government)', 1),
    (5, 'G', 'Autonomous body (Central Government)', 1),
    (6, 'H', 'Autonomous body (State Government)', 1),
    (7, 'L', 'Local Authority (Central Government)', 1),
    (8, 'N', 'Local Authority (State Government)', 1),
    (9, 'K', 'Company', 0),
    (10, 'M', 'Branch / Division of Company', 0),
    (11, 'P', 'Association of Persons (AOP)', 0),
    (12, 'T', 'Association of Persons (Trust)', 0),
    (13, 'J', 'Artificial Juridical Person', 0),
    (14, 'B', 'Body of Individuals', 0),
    (15, 'Q', 'Individual/HUF', 0),
    (16, 'F', 'Firm', 0);

-- Sections under which a salary deduction is claimed (section 16, chapter VI-A).
CREATE TABLE SALARYSECTIONS (
    SECTIONID INTEGER PRIMARY KEY,
    SECTIONNAME TEXT NOT NULL
);
INSERT INTO SALARYSECTIONS (SECTIONID, SECTIONNAME) VALUES
    (1, '16(ii)'),
    (2, '16(iii)'),
    (3, '80C'),
    (4, '80CCC'),
    (5, '80CCD'),
    (6, '80D'),
    (7, '80E'),
    (8, '80G'),
    (9, '80TTA'),
    (24, '16(ia)');

-- The batch header of the imported statement. One row with CORRECTIONSTATUS 0 (Regular) as
-- imported; a corrected deductor is a further row with another status.
CREATE TABLE CORRDEDUCTOR (
    BRANCHID INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    CORRECTIONSTATUS INTEGER NOT NULL DEFAULT 0,
    BATCHNUMBER INTEGER,
    CHALLANCOUNT INTEGER,
    DEDUCTIONCOUNT INTEGER,
    FORMNUMBER INTEGER,
    TRANSACTIONTYPE TEXT,
    BATCHUPDATIONINDICATOR TEXT,
    ORIGINALRRRNO TEXT,
    PREVIOUSRRRNO TEXT,
    RRRNO TEXT,
    RRRDATE TEXT,
    LASTTAN TEXT,
    TAN TEXT,
    PAN TEXT,
    ASSESMENTYEAR INTEGER,
    FINANCIALYEAR INTEGER,
    PERIOD INTEGER,
    DEDUCTORNAME TEXT,
    DEDUCTORBRANCH TEXT,
    ADDRESS1 TEXT,
    ADDRESS2 TEXT,
    ADDRESS3 TEXT,
    ADDRESS4 TEXT,
    ADDRESS5 TEXT,
    STATEID INTEGER,
    PINCODE TEXT,
    EMAILADDRESS TEXT,
    STDCODE TEXT,
    PHONENUMBER TEXT,
    ADDRESSCHANGE INTEGER,
    DEDUCTORTYPE TEXT,
    DEDUCTORTYPEID INTEGER,
    STATUSID INTEGER,
    RPNAME TEXT,
    RPDESIGNATION TEXT,
    RPADDRESS1 TEXT,
    RPADDRESS2 TEXT,
    RPADDRESS3 TEXT,
    RPADDRESS4 TEXT,
    RPADDRESS5 TEXT,
    RPSTATEID INTEGER,
    RPPINCODE TEXT,
    RPEMAILADDRESS TEXT,
    RPMOBILENUMBER TEXT,
    RPSTDCODE TEXT,
    RPPHONENUMBER TEXT,
    RPADDRESSCHANGE INTEGER,
    RPPAN TEXT,
    TOTALCHALLANAMOUNT INTEGER,
    TDSCIRCLE TEXT,
    SALARYCOUNT INTEGER,
    TOTALSALARYAMOUNT DOUBLE,
    ISAOAPPROVED INTEGER,
    AOAPPROVALNUMBER TEXT,
    LASTDEDUCTORTYPE TEXT,
    GOVTADDSTATEID INTEGER,
    GOVTADDPAOCODE TEXT,
    GOVTADDDDOCODE TEXT,
    GOVTADDMINISTRY INTEGER,
    GOVTADDOTHERNAME TEXT,
    GOVTADDPAOREGNNO TEXT,
    GOVTADDDDOREGNNO TEXT,
    FILEDDATE DATETIME
);

-- Deductees (and employees) of the imported statement.
CREATE TABLE CORRDEDUCTEEDETAIL (
    BRANCHID INTEGER NOT NULL,
    FORMTYPE INTEGER NOT NULL,
    QUARTER INTEGER NOT NULL,
    SERIALNO INTEGER NOT NULL,
    DEDUCTEEID INTEGER,
    EMPLOYEEID INTEGER,
    NAME TEXT NOT NULL DEFAULT '',
    FATHERNAME TEXT,
    ADDRESS1 TEXT,
    ADDRESS2 TEXT,
    ADDRESS3 TEXT,
    CITY TEXT,
    STATEID INTEGER,
    PINCODE TEXT,
    RESIDENTIALSTATUSID INTEGER,
    DEDUCTEETYPEID INTEGER,
    DEDUCTEECODE INTEGER NOT NULL DEFAULT 0,
    GENDER TEXT,
    ISSENIORCITIZEN INTEGER,
    DESIGNATION TEXT,
    EMPLOYEMENTFROM DATETIME,
    EMPLOYEMENTTO DATETIME,
    EMAIL TEXT,
    PHONE TEXT,
    PAN TEXT NOT NULL DEFAULT '',
    PANREFERENCE TEXT NOT NULL DEFAULT '',
    ERRORPAN TEXT,
    ERRORPANREFERENCE TEXT,
    EMPLOYEEREFERENCE TEXT,
    REMARKS TEXT,
    ISACTIVE INTEGER,
    STATUS INTEGER,
    PANFLAG TEXT,
    PANCOUNTER INTEGER,
    CORRECTIONSTATUS INTEGER NOT NULL DEFAULT 0
);

-- Challans of the imported statement (CORR* columns hold the corrected values).
CREATE TABLE CORRCHALLANDETAIL (
    BRANCHID INTEGER NOT NULL,
    FORMTYPE INTEGER NOT NULL,
    QUARTER INTEGER NOT NULL,
    SERIALNO INTEGER NOT NULL,
    CHALLANID INTEGER,
    SECTIONID INTEGER,
    INCOMETAX DOUBLE,
    SURCHARGE DOUBLE,
    EDUCATIONCESS DOUBLE,
    INTEREST DOUBLE,
    PENALTY DOUBLE,
    OTHERS DOUBLE,
    CHALLANTOTAL DOUBLE,
    TOTALDEPOSITED DOUBLE,
    CHALLANERETURNID INTEGER,
    LINKEDCOUNT TEXT,
    ISNILCHALLAN TEXT,
    ISUPDATEDCHALLAN INTEGER,
    MODEOFPAYMENT INTEGER,
    BANKCHALLANO TEXT,
    CORRBANKCHALLANO TEXT,
    TRNVOUCHERNO TEXT,
    CORRTRNVOUCHERNO TEXT,
    BANKID INTEGER,
    CORRBANKID INTEGER,
    CHALLANPAIDDATE DATETIME,
    CORRCHALLANPAIDDATE DATETIME,
    ENTRYDATE DATETIME,
    ISBOOKENTRY INTEGER,
    CHEQUENO DOUBLE,
    CHEQUEDATE DATETIME,
    REMARKS TEXT,
    NARRATION TEXT,
    TVRECEIPTNUMBER TEXT,
    STATUS INTEGER,
    PARENTID INTEGER,
    EXPECTEDID INTEGER,
    CHALLANEDITMODE TEXT,
    PENDINGAMOUNT DOUBLE,
    FEE DOUBLE,
    MINORHEAD DOUBLE,
    CORRECTIONSTATUS INTEGER NOT NULL DEFAULT 0
);

-- Deductions of the imported statement. The column names are those of the rows the import
-- writes (some hold other values than their names say: taxDeducted the income tax,
-- infoIncomeTax the surcharge, infoSurcharge the cess, infoTotalTax the tax deducted).
CREATE TABLE CORRDEDUCTIONDETAIL (
    branchID INTEGER NOT NULL,
    formType INTEGER NOT NULL,
    quarter INTEGER NOT NULL,
    deductionSerialNo INTEGER NOT NULL,
    deductionID INTEGER,
    deducteeSerialNo INTEGER,
    challanNo INTEGER,
    ereturnID INTEGER,
    sectionID INTEGER,
    contractNo TEXT,
    paymentAmount DOUBLE,
    paymentDate DATETIME,
    totalTax DOUBLE,
    taxDeducted DOUBLE,
    incomeTax DOUBLE,
    incomeTaxExpences DOUBLE,
    infoIncomeTax DOUBLE,
    surcharge DOUBLE,
    surchargeExpences DOUBLE,
    infoSurcharge DOUBLE,
    educationCess DOUBLE,
    deductionCess DOUBLE,
    infoEductionCess DOUBLE,
    infoTotalTax DOUBLE,
    deductionStatus INTEGER,
    dateOfTDSDeposited DATETIME,
    fileAcknowledgement INTEGER,
    status INTEGER,
    lowerTax INTEGER,
    explanation TEXT,
    rectified INTEGER,
    regimeID INTEGER,
    quarterTotalAmt INTEGER,
    challanAmount INTEGER,
    natureofPayment TEXT,
    stateremitted TEXT,
    timecode TEXT,
    taxregimeforAY INTEGER,
    bookentry INTEGER,
    grossTaxSeqNo TEXT,
    grossSoChargeTaxSeqNo TEXT,
    grossTaxCessSeqNo TEXT,
    grossTotalTaxSeqNo TEXT,
    CORRECTIONSTATUS INTEGER NOT NULL DEFAULT 0
);

-- Salary details (Form 24Q, fourth quarter) of the imported statement.
CREATE TABLE CORRSALARYDETAIL (
    BRANCHID INTEGER NOT NULL,
    FORMTYPE INTEGER NOT NULL,
    QUARTER INTEGER NOT NULL,
    SERIALNO INTEGER NOT NULL,
    DEDUCTEESERIALNO INTEGER,
    NAME TEXT,
    PAN TEXT,
    PANREFERENCE TEXT,
    EMPLOYMENTFROM DATETIME,
    EMPLOYMENTTO DATETIME,
    GROSSSALARY DOUBLE,
    DEDUCTIONUS16 DOUBLE,
    STANDARDDEDUCTION DOUBLE,
    ENTERTAINMENTALLOWANCE DOUBLE,
    PROFESSIONTAX DOUBLE,
    INCOMEFROMSALARIES DOUBLE,
    OTHERINCOME DOUBLE,
    GROSSTOTALINCOME DOUBLE,
    TOTALDEDUNDERCHAPTERVIA DOUBLE,
    TOTALTAXABLEINCOME DOUBLE,
    TAXONTOTALINCOME DOUBLE,
    SURCHARGE DOUBLE,
    EDUCATIONCESS DOUBLE,
    RELIEFUS89 DOUBLE,
    NETTAXPAYABLE DOUBLE,
    TOTALTDS DOUBLE,
    TAXPAYABLE DOUBLE,
    PANFLAG TEXT,
    PANCOUNTER INTEGER,
    CORRECTIONSTATUS INTEGER NOT NULL DEFAULT 0
);

-- Correction data of the import (end)

-- Data entry (begin)
-- The accounts (a branch in a financial year) the data entry works on and the callback binds.
CREATE TABLE ACCOUNT (
    ACCOUNTID INTEGER PRIMARY KEY,
    ACCOUNTNAME TEXT NOT NULL,
    TAN TEXT NOT NULL,
    PAN TEXT,
    FYEAR INTEGER NOT NULL
);
INSERT INTO ACCOUNT (ACCOUNTID, ACCOUNTNAME, TAN, PAN, FYEAR) VALUES (1, 'Main Branch', 'MUMM12345B', 'AAACM1234A', 2019);

-- The roles of the users and the permissions each role grants (2 = write).
CREATE TABLE USERROLE (
    USERID INTEGER NOT NULL,
    USERROLEID INTEGER NOT NULL
);
INSERT INTO USERROLE (USERID, USERROLEID) VALUES (1, 1);
CREATE TABLE ROLEPERMISSION (
    USERROLEID INTEGER NOT NULL,
    PERMISSIONID INTEGER NOT NULL
);
INSERT INTO ROLEPERMISSION (USERROLEID, PERMISSIONID) VALUES (1, 2);

-- The site's texts by name.
CREATE TABLE APPSTRING (
    NAME TEXT PRIMARY KEY,
    TEXT TEXT NOT NULL
);
INSERT INTO APPSTRING (NAME, TEXT) VALUES ('PAYMMODE', 'Challan');
INSERT INTO APPSTRING (NAME, TEXT) VALUES ('BANKCHALLKEYS', 'Bank Challan Number');

-- The last digits of each account's short TAN, from the latest data file.
CREATE TABLE TANSHORTDIGITS (
    ACCOUNTID INTEGER PRIMARY KEY,
    LASTDIGITS INTEGER NOT NULL
);

-- The lines of the uploaded correction acknowledgements, one row a line of a detail file.
CREATE TABLE CORRACKSTATUS (
    ACKSTATUSID INTEGER PRIMARY KEY AUTOINCREMENT,
    BRANCHID INTEGER NOT NULL,
    ACCOUNTID INTEGER NOT NULL,
    USERROLEID INTEGER,
    TOKENNO TEXT NOT NULL,
    ACKFILENAME TEXT,
    DETAILFILE TEXT NOT NULL,
    LINENO INTEGER NOT NULL,
    RECORDTYPE TEXT,
    LINE TEXT,
    UPLOADEDDATE TEXT
);

-- The corrected deductions imported from .txt data files (columns as the import names them).
CREATE TABLE CORRDATAENTRY (
    accountId INTEGER NOT NULL,
    tanType INTEGER NOT NULL,
    returnType INTEGER NOT NULL,
    serialNo INTEGER,
    CorrDeducteeSerialNo INTEGER,
    DeducteeSerialNo INTEGER,
    CorrFinYear INTEGER,
    CorrQuarter INTEGER,
    SectionId INTEGER,
    ClaimedRelief DOUBLE,
    RelDednIncome DOUBLE,
    DateProposedToDivertedA TEXT,
    DividendProposedToBeDivertedA DOUBLE,
    CorrectedINCOMETAX DOUBLE,
    CorrectedSURCHARGE DOUBLE,
    CorrectedEDUCATIONCESS DOUBLE,
    CorrectedINTEREST DOUBLE,
    CorrectedPENALTY DOUBLE,
    CorrectedTDSOnSalary DOUBLE,
    CorrectedOTHERS DOUBLE,
    CorrectedCarryForward DOUBLE,
    CorrectionFlag INTEGER,
    CorrectedTotal DOUBLE,
    CorrectedFee DOUBLE,
    CorrectedMinorHead INTEGER,
    CorrectedDateTillNoDeducRecd TEXT,
    CorrectedLowerDednReceived INTEGER,
    CorrectedLowerDednRate INTEGER,
    IsProcessed INTEGER,
    CIN TEXT,
    Amount DOUBLE,
    DisplayStatus INTEGER,
    CorrChallanSrNo INTEGER,
    DeducteeChallanSrNo INTEGER,
    LowerDednCertNo TEXT,
    IsPANVerified TEXT,
    PANVerificationID TEXT,
    PANReasonCode INTEGER,
    AmendedRecordNo INTEGER,
    AdjustAmount TEXT,
    TaxRefNumber TEXT,
    StatementReceivedFromAOandDdate TEXT,
    AssesseLastFiledItr TEXT
);

-- The data-entry log: deletions of imported data and why.
CREATE TABLE DATAENTRYLOG (
    LOGID INTEGER PRIMARY KEY AUTOINCREMENT,
    ACCOUNTID INTEGER,
    BRANCHID INTEGER,
    USERROLEID INTEGER,
    REASON TEXT,
    TOKENNO INTEGER,
    TANTYPEID INTEGER,
    QUARTERID INTEGER,
    LOGSTATUSID INTEGER,
    RECORDCOUNT INTEGER,
    CREATEDDATE TEXT
);

-- Challans, deductees and their associations downloaded from TRACES, per branch, year, form and quarter.
CREATE TABLE TRACESCHALLAN (
    BRANCHID INTEGER NOT NULL,
    FINYEAR INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    CHALLANSRNO TEXT,
    BSRCODE TEXT,
    CHALLANNO TEXT,
    PAIDDATE TEXT,
    CINNO TEXT,
    KEYCOMB TEXT,
    AMOUNT DOUBLE
);
CREATE TABLE TRACESDEDUCTEE (
    BRANCHID INTEGER NOT NULL,
    FINYEAR INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    DEDUCTEESERIALNO INTEGER,
    PAN TEXT,
    NAME TEXT,
    DEDUCTEETYPE TEXT
);
CREATE TABLE TRACESDEDUCTEEASSOC (
    BRANCHID INTEGER NOT NULL,
    FINYEAR INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    DEDUCTEESERIALNO INTEGER,
    CHALLANSRNO TEXT,
    AMOUNT DOUBLE
);
CREATE TABLE TRACESCHALLANASSOC (
    BRANCHID INTEGER NOT NULL,
    FINYEAR INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    CHALLANSRNO TEXT,
    CLAIMEDAMOUNT DOUBLE,
    BALANCEAMOUNT DOUBLE
);

-- Each challan (ISCHALLAN 1) or deductee download from TRACES.
CREATE TABLE CHALLANDOWNLOADSTATUS (
    BRANCHID INTEGER NOT NULL,
    FINANCIALYEAR INTEGER,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    ISCHALLAN INTEGER NOT NULL,
    NSDLBATCHMODE INTEGER NOT NULL,
    DOWNLOADDATE TEXT
);
-- Data entry (end)

-- Batch status page (begin)

-- The branches of the deductor company (batch pages): name, TAN and the AO-approval type.
CREATE TABLE COMPANYBRANCH (
    BRANCHID INTEGER PRIMARY KEY,
    CODE TEXT,
    COMPANYNAME TEXT NOT NULL,
    TAN TEXT,
    PAN TEXT,
    ADDRESS TEXT,
    AOTYPE INTEGER NOT NULL DEFAULT 0
);

-- The branch each user works on in a period.
CREATE TABLE SELECTEDBRANCH (
    PERIODID INTEGER NOT NULL,
    USERID INTEGER NOT NULL,
    BRANCHID INTEGER NOT NULL
);

-- Batches: a statement of a branch handled as one job. FINYEAR is the batch pages' text, such as
-- 'FY-21-22'; XMLDATA is the validation XML of a PAN-correction batch; NEWFILEPATH names its
-- correction file on the file server.
CREATE TABLE BATCH (
    BATCHID INTEGER PRIMARY KEY,
    BRANCHID INTEGER NOT NULL,
    PERIODID INTEGER,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    FINYEAR TEXT,
    AREACODE TEXT,
    BATCHSTATUS INTEGER NOT NULL DEFAULT 0,
    ACKNUM TEXT,
    NEWFILEPATH TEXT,
    XMLDATA TEXT,
    CREATEDDATE TEXT
);

-- The challans of a batch (CD records).
CREATE TABLE BATCHCHALLAN (
    BATCHID INTEGER NOT NULL,
    CHALLANNO INTEGER NOT NULL,
    SECTIONCODE TEXT,
    BSRCODE TEXT,
    CHALLANSERIALNO TEXT,
    DEPOSITDATE TEXT,
    INCOMETAX DOUBLE NOT NULL DEFAULT 0,
    SURCHARGE DOUBLE NOT NULL DEFAULT 0,
    CESS DOUBLE NOT NULL DEFAULT 0,
    INTEREST DOUBLE NOT NULL DEFAULT 0,
    OTHERS DOUBLE NOT NULL DEFAULT 0,
    FEE DOUBLE NOT NULL DEFAULT 0
);

-- The deductee records of a batch (DD records), under the batch's challan CHALLANNO; NEWPAN is the
-- corrected PAN of a PAN-correction batch.
CREATE TABLE BATCHDEDUCTEE (
    BATCHID INTEGER NOT NULL,
    CHALLANNO INTEGER NOT NULL,
    DEDUCTEENO INTEGER NOT NULL,
    DEDUCTEECODE INTEGER NOT NULL DEFAULT 2,
    PAN TEXT,
    NEWPAN TEXT,
    NAME TEXT,
    SECTIONCODE TEXT,
    AMOUNTPAID DOUBLE NOT NULL DEFAULT 0,
    PAYMENTDATE TEXT,
    INCOMETAX DOUBLE NOT NULL DEFAULT 0,
    SURCHARGE DOUBLE NOT NULL DEFAULT 0,
    CESS DOUBLE NOT NULL DEFAULT 0,
    TRANSACTIONTYPE INTEGER NOT NULL DEFAULT 0
);

-- The filings of batch returns: acknowledgement number and date.
CREATE TABLE RETURNFILINGDETAIL (
    BATCHID INTEGER NOT NULL,
    ACKNUM TEXT,
    FILINGDATE TEXT
);

-- Batch status page (end)

-- The deductor of each branch, as the returns filed so far name it.
CREATE TABLE DEDUCTOR (
    BRANCHID INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    TAN TEXT,
    DEDUCTORNAME TEXT,
    ORIGINALRRRNO TEXT,
    PREVIOUSRRRNO TEXT
);

-- Acknowledgements of the filed returns (original statements).
CREATE TABLE ACKNOWLEDGEMENT (
    ACKID INTEGER PRIMARY KEY AUTOINCREMENT,
    BRANCHID INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    FINYEAR INTEGER,
    RRNO TEXT NOT NULL DEFAULT '',
    RRDATE TEXT,
    ERETURNGENERATEDDATE TEXT,
    ISUPLOADED INTEGER NOT NULL DEFAULT 0,
    ISVALID INTEGER NOT NULL DEFAULT 1,
    ISREQUESTACTIVE INTEGER NOT NULL DEFAULT 0,
    ISNILLRETURN INTEGER NOT NULL DEFAULT 0
);

-- RR numbers of the corrections filed, one row a revision.
CREATE TABLE ACKNOWLEDGEMENTDETAILS (
    BRANCHID INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    FINYEAR INTEGER,
    REVISENUMBER INTEGER NOT NULL,
    REVRRNO TEXT
);

-- The correction of each branch, form and quarter, one row a revision.
CREATE TABLE CORRECTIONDETAILS (
    BRANCHID INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    REVISENUMBER INTEGER NOT NULL,
    ISVALIDCORRERETURN INTEGER NOT NULL DEFAULT 0,
    REVISERRNO TEXT,
    ACKNOWLEDGEMENTNO TEXT,
    ACKNOWLEDGEFILEDDATE TEXT,
    ISFINALUPDATE INTEGER NOT NULL DEFAULT 0,
    ISCANCELLED INTEGER NOT NULL DEFAULT 0,
    FILEDDATE TEXT
);

-- Form 27A details of a correction statement.
CREATE TABLE FORM27A (
    BRANCHID INTEGER NOT NULL,
    FORMID INTEGER NOT NULL,
    QUARTERID INTEGER NOT NULL,
    MEDIAUSED TEXT,
    NUMBEROFMEDIA INTEGER,
    PLACEFILED TEXT,
    DATEFILED TEXT
);

-- Audit trail of the users' actions.
CREATE TABLE DATAAUDIT (
    AUDITID INTEGER PRIMARY KEY AUTOINCREMENT,
    EVENTCODE TEXT,
    USERID INTEGER,
    DESCRIPTION TEXT,
    BRANCHID INTEGER,
    AUDITDATE TEXT DEFAULT CURRENT_TIMESTAMP
);

-- Whether the e-returns of a branch are generated without the PAN-less deductions.
CREATE TABLE BRANCHEXCLUDEPAN (
    BRANCHID INTEGER PRIMARY KEY,
    ISEXCLUDEPAN INTEGER NOT NULL DEFAULT 0
);
