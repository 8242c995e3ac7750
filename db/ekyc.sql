-- Ekyc: the tables, sequences and procedures that the library's jobs read and write.
-- Plain DDL that Oracle accepts and that PostgreSQL 15 + orafce (nvl, decode ...) runs too.
-- On PostgreSQL only (on Oracle they are users): the schemas REGSERVICE, MNGNJ and GPC03
CREATE SCHEMA IF NOT EXISTS regservice;
CREATE SCHEMA IF NOT EXISTS mngnj;
CREATE SCHEMA IF NOT EXISTS gpc03;
-- and the package ONLINECLIENTCONFIRMATIONDATA stands as a schema of that name
CREATE SCHEMA IF NOT EXISTS onlineclientconfirmationdata;

-- Pincodes with their state and district (getStatePincode)
CREATE TABLE lr_stc_pincodems (
    statecode VARCHAR(10),
    distcode  VARCHAR(10),
    pincode   VARCHAR(10)
);

CREATE TABLE regservice.state_mst (
    statecode VARCHAR(10),
    descript  VARCHAR(100)
);

CREATE TABLE regservice.district_mst (
    statecode VARCHAR(10),
    distcode  VARCHAR(10),
    descript  VARCHAR(100)
);

-- PANs that are refused (ValidatePAN)
CREATE TABLE av_panno_blacklist (
    panno VARCHAR(10)
);

CREATE TABLE invalid_pisdata_pan (
    panno VARCHAR(10)
);

CREATE TABLE av_invalid_pan_admin (
    panno       VARCHAR(10),
    multiplepan VARCHAR(10)
);

-- Masters: banks, DPs, introducers, schemes, states (src/Ekyc/Ekyc.Masters.cs)
CREATE TABLE bankmaster (
    bankcode           VARCHAR(20),
    bankname           VARCHAR(100),
    funddate           DATE,
    bankadd1           VARCHAR(100),
    bankadd2           VARCHAR(100),
    bankadd3           VARCHAR(100),
    bankadd4           VARCHAR(100),
    siteid             VARCHAR(20),
    due_diligence_done VARCHAR(1)
);

CREATE TABLE ekyccodesetup (
    codename  VARCHAR(50),
    codevalue VARCHAR(100)
);

CREATE TABLE dematmasterupdationdistribution (
    dp_id                       VARCHAR(20),
    depository_participant_name VARCHAR(150),
    depository                  VARCHAR(10),
    address1                    VARCHAR(150),
    city                        VARCHAR(50),
    state                       VARCHAR(50),
    country                     VARCHAR(50),
    pincode                     VARCHAR(10),
    constitution                VARCHAR(50)
);

CREATE TABLE dpschemedefinition (
    da_code        VARCHAR(20),
    da_description VARCHAR(500),
    effectfromdate DATE,
    effecttodate   DATE,
    da_status      VARCHAR(1),
    minonamount    NUMERIC(15,2),
    maxonamount    NUMERIC(15,2)
);

CREATE TABLE statelist (
    state VARCHAR(50)
);

-- KRA codes and e-KYC settings (src/Ekyc/Ekyc.KraNomineeMasters.cs)
CREATE TABLE kracountrymaster (
    countrykey  NUMERIC(10),
    countrydesc VARCHAR(50),
    isokrano    VARCHAR(10)
);

CREATE TABLE krastatemaster (
    countrykey      NUMERIC(10),
    statedesc       VARCHAR(50),
    isokrastatecode VARCHAR(10)
);

CREATE TABLE euinmst (
    nrioptionflag      VARCHAR(1),
    videocallflag      VARCHAR(1),
    geolocationflag    VARCHAR(1),
    kraverifyconfig    VARCHAR(10),
    ccinboardingconfig VARCHAR(10)
);

CREATE TABLE kraresidual (
    keyno               NUMERIC(10),
    isokraresidual      VARCHAR(10),
    residualdescription VARCHAR(100),
    residentflag        VARCHAR(2)
);

CREATE TABLE krarelation (
    keyno               NUMERIC(10),
    isokracode          VARCHAR(10),
    relationdescription VARCHAR(100),
    relationflag        VARCHAR(2),
    residentflag        VARCHAR(2)
);

CREATE TABLE ekycdefault (
    defaultname  VARCHAR(50),
    defaultvalue VARCHAR(200)
);

CREATE TABLE ccmstatemaster (
    statecode VARCHAR(10),
    filler2   VARCHAR(10)
);

-- Cities, statuses, proofs, nationality, codes (src/Ekyc/Ekyc.ProfileMasters.cs)
CREATE TABLE countrymaster (
    countrycode VARCHAR(10),
    countryname VARCHAR(100)
);

CREATE TABLE statemaster (
    statemastercd   VARCHAR(10),
    statemastername VARCHAR(100),
    gst_stateno     VARCHAR(2)
);

CREATE TABLE citymaster (
    citymastercd   VARCHAR(10),
    citymastername VARCHAR(100),
    statemastercd  VARCHAR(10),
    countrycode    VARCHAR(10),
    regionmastcd   VARCHAR(10),
    blocked        VARCHAR(1) DEFAULT '0'
);

CREATE TABLE ekycresidentialstatus (
    ekycresidentialstatuscode VARCHAR(10),
    ekycresidentialstatus     VARCHAR(100),
    blocked                   VARCHAR(1) DEFAULT '0'
);

CREATE TABLE addressprooftype (
    billproofmastercd   VARCHAR(10),
    billproofmastername VARCHAR(100),
    blocked             VARCHAR(1) DEFAULT '0'
);

CREATE TABLE citizen (
    citizencode VARCHAR(10),
    citizenname VARCHAR(100),
    blocked     VARCHAR(1) DEFAULT '0'
);

CREATE TABLE codemaster (
    tabcode    NUMERIC(10),
    firmnmbr   VARCHAR(10),
    code       VARCHAR(20),
    name       VARCHAR(200),
    logocode   VARCHAR(20),
    basicfield VARCHAR(500)
);

-- Codes, IFSC, DP and KYC masters (src/Ekyc/Ekyc.PersonalMasters.cs, src/Ekyc/Ekyc.NsdlPennyDrop.cs)
CREATE TABLE individual_ekyc_codes (
    document_type   VARCHAR(1),
    short_code      VARCHAR(10),
    long_code       VARCHAR(10),
    status          VARCHAR(100),
    category_source VARCHAR(2)
);

CREATE TABLE customers (
    firm_id         VARCHAR(10),
    individual_code VARCHAR(20)
);

CREATE TABLE extended_indiv_info (
    firm_id            VARCHAR(10),
    individual_code    VARCHAR(20),
    doc_submitted_code VARCHAR(2)
);

CREATE TABLE setups (
    general VARCHAR(1)
);

CREATE TABLE genparameters (
    name  VARCHAR(50),
    value VARCHAR(200)
);
-- the comparison spliced before the CTS direction code 'N' in getNewEkycIFSCmaster
INSERT INTO genparameters (name, value) VALUES ('SYMBOLFORCC', '=''');

CREATE TABLE ifsc_master (
    ifsc                 VARCHAR(11),
    micr_code            VARCHAR(9),
    bank_code            VARCHAR(10),
    bank                 VARCHAR(100),
    branch_name          VARCHAR(100),
    branch_state         VARCHAR(50),
    branch_fax_num       VARCHAR(20),
    ac_neft_operation_dt DATE,
    ac_rtgs_operation_dt DATE,
    ac_imps_operation_dt DATE,
    ac_upi_operation_dt  DATE,
    neft                 VARCHAR(1),
    rtgs                 VARCHAR(1),
    imps                 VARCHAR(1),
    upi                  VARCHAR(1),
    effective_from       DATE,
    effective_to         DATE
);

CREATE TABLE ctrl_read_cts_bankdetails (
    institution_code VARCHAR(9),
    direction_code   VARCHAR(1)
);

CREATE TABLE trademaster (
    cdptype            VARCHAR(100),
    cdpid              VARCHAR(100),
    cbankdpmaplno      VARCHAR(100),
    cprincdp           VARCHAR(100),
    cdesc              VARCHAR(100),
    cdpsname           VARCHAR(100),
    caddress1          VARCHAR(100),
    caddress2          VARCHAR(100),
    caddress3          VARCHAR(100),
    ccity              VARCHAR(100),
    ccountry           VARCHAR(100),
    cregion            VARCHAR(100),
    cstate             VARCHAR(100),
    czip               VARCHAR(100),
    cbranch            VARCHAR(100),
    ctelno1            VARCHAR(100),
    ctelno1std         VARCHAR(100),
    ctelext1           VARCHAR(100),
    ctelno2            VARCHAR(100),
    ctelno2std         VARCHAR(100),
    ctelext2           VARCHAR(100),
    cfaxno             VARCHAR(100),
    cfaxstd            VARCHAR(100),
    ccontactperson     VARCHAR(100),
    ccontactdesgn      VARCHAR(100),
    ccontacttelno      VARCHAR(100),
    ccontacttelstd     VARCHAR(100),
    cemailid           VARCHAR(100),
    cwebsite           VARCHAR(100),
    drenewal           DATE,
    ctypeide           VARCHAR(100),
    cnsdlibtservice    VARCHAR(100),
    cguarantorname     VARCHAR(100),
    cguarantordesgn    VARCHAR(100),
    cguarantortax      VARCHAR(100),
    cguarantoraddress  VARCHAR(100),
    cguarantorregion   VARCHAR(100),
    cguarantorcity     VARCHAR(100),
    cguarantorstate    VARCHAR(100),
    cguarantorcountry  VARCHAR(100),
    cguarantortelno    VARCHAR(100),
    cguarantorfaxno    VARCHAR(100),
    cgucorpgovt        VARCHAR(100),
    mlogo              BLOB,
    cbanner            VARCHAR(100),
    cregdoctype        VARCHAR(100),
    mregdoccopy        BLOB,
    cbsenewtrdmbr      VARCHAR(100),
    cnsdlnewtrdmbr     VARCHAR(100),
    cnsdlcincertno     VARCHAR(100),
    csdfvatnvartno     VARCHAR(100),
    csdftin            VARCHAR(100),
    csdfservtaxno      VARCHAR(100),
    dsebireg           DATE,
    ccurstatus         VARCHAR(100),
    csebiapprove       VARCHAR(100),
    csebiregno         VARCHAR(100),
    mdp                BLOB,
    msdf               BLOB,
    cfirmno            VARCHAR(100)
);

CREATE TABLE kycmaster (
    nserial  INTEGER,
    cdesc    VARCHAR(100),
    capply   VARCHAR(10),
    cdoctype VARCHAR(10),
    cbroad   VARCHAR(1),
    lokra1   INTEGER
);

-- Pay-in channels (getAddresstype, src/Ekyc/Ekyc.EkycData.cs)
CREATE TABLE payinchannels (
    code        VARCHAR(10),
    description VARCHAR(100),
    type        VARCHAR(10),
    title       VARCHAR(100)
);

CREATE TABLE express_paymentmodes (LIKE payinchannels INCLUDING DEFAULTS);

-- Branches: one table FIRM<firm number> per firm; FIRM1 for firm 1 (getBranchMaster)
CREATE TABLE firm1 (
    firmcode     VARCHAR(10),
    firmname     VARCHAR(100),
    firmadd1     VARCHAR(100),
    firmadd2     VARCHAR(100),
    firmcity     VARCHAR(50),
    firmpin      VARCHAR(10),
    firmpan      VARCHAR(10),
    firmstate    VARCHAR(50),
    firmcountry  VARCHAR(50),
    firmphone    VARCHAR(20),
    firmmobile   VARCHAR(20),
    email        VARCHAR(100),
    recpay       VARCHAR(1),
    branch       VARCHAR(10),
    billaddress1 VARCHAR(100),
    billaddress2 VARCHAR(100),
    billcity     VARCHAR(50),
    billdist     VARCHAR(50),
    billpin      VARCHAR(10),
    billphone    VARCHAR(20),
    billfax      VARCHAR(20),
    billemail    VARCHAR(100),
    billstate    VARCHAR(50),
    billcountry  VARCHAR(50),
    aadharbranch VARCHAR(10)
);

CREATE TABLE ekycmapping (
    master_firmcode VARCHAR(10),
    copy_firmcode   VARCHAR(10),
    firmmaster      VARCHAR(10),
    branch          VARCHAR(10)
);

-- Applications and their family declarations (src/Ekyc/Ekyc.FamilyContacts.cs)
CREATE TABLE ekycform (
    firm_no       VARCHAR(10),
    pan_no        VARCHAR(10),
    mobile_no     VARCHAR(15),
    email_id      VARCHAR(100),
    family_in     VARCHAR(2),
    angelform_ok  VARCHAR(2),
    unable_to_ok  VARCHAR(3),
    group_file_no VARCHAR(10),
    x_asr_no      VARCHAR(20),
    x_asr_sup     VARCHAR(10),
    x_p_name      VARCHAR(100),
    x_f_h_name    VARCHAR(100),
    x_d_name      VARCHAR(100),
    x_sex         VARCHAR(1),
    d_birth       DATE,
    x_m_status    VARCHAR(1),
    x_m_name      VARCHAR(100),
    x_fil_no      VARCHAR(10),
    x_p_name1     VARCHAR(100),
    x_f_h_name1   VARCHAR(100),
    x_fil_no1     VARCHAR(10),
    x_cat         VARCHAR(10),
    x_scat        VARCHAR(10),
    x_door_sec    VARCHAR(100),
    x_c_a_add1    VARCHAR(100),
    x_o_state     VARCHAR(50),
    x_stay        VARCHAR(10),
    x_land        VARCHAR(10),
    x_area_dst    VARCHAR(50),
    x_region      VARCHAR(50),
    x_type_ent    VARCHAR(10),
    x_relation    VARCHAR(2),
    x_depend      VARCHAR(10),
    x_prog        VARCHAR(10),
    x_cs_1        VARCHAR(10),
    x_cs_2        VARCHAR(10),
    n_fam_income  NUMERIC(15,2),
    x_angel       VARCHAR(10),
    x_rel_code    VARCHAR(10),
    req_id        VARCHAR(20),
    unique_id     VARCHAR(20),
    tax_payer_amt NUMERIC(15,2)
);

CREATE TABLE ekycform_f15ca15cb (
    x_fil_no      VARCHAR(10),
    req_id        VARCHAR(20),
    relation      VARCHAR(2),
    x_relation    VARCHAR(2),
    x_rel_cd_chng VARCHAR(1),
    x_angel_pan   VARCHAR(10),
    n_fam_income  NUMERIC(15,2),
    f15ca15cb_ok  VARCHAR(1)
);

CREATE TABLE ekycform_f15ca15cb_master (
    unique_id      VARCHAR(20),
    x_angel_pan    VARCHAR(10),
    x_angle_fll_ok VARCHAR(3)
);

-- Web-service settings: one row a firm, read under each caller's column names (getDigiodetails)
CREATE TABLE ekycapisettings (
    firmnumber                    VARCHAR(10),
    apiprovider                   VARCHAR(20) DEFAULT 'DIGIO',
    blocked                       VARCHAR(1) DEFAULT 'N',
    codedesc                      VARCHAR(300),
    question                      VARCHAR(100),
    answer                        VARCHAR(200),
    c_digiosa                     VARCHAR(200),
    c_digiosam                    VARCHAR(300),
    c_digioak                     VARCHAR(200),
    c_digiourl                    VARCHAR(300),
    kycurl                        VARCHAR(300),
    client_id                     VARCHAR(100),
    apikey                        VARCHAR(200),
    baseurl                       VARCHAR(300),
    valid_validateprodresponseurl VARCHAR(300)
);

-- DP fees (getDpfeesdetails)
CREATE TABLE cdslfeesmaster (
    dpfirm          VARCHAR(10),
    feescode        VARCHAR(20),
    feesdescription VARCHAR(200),
    feesamount      NUMERIC(15,2),
    fromdate        DATE,
    todate          DATE,
    blocked         VARCHAR(1) DEFAULT 'N'
);

CREATE TABLE nsdlfeesmaster (LIKE cdslfeesmaster INCLUDING DEFAULTS);

-- e-Sign, nominee proofs, help (src/Ekyc/Ekyc.Lookups.cs)
CREATE TABLE ekycesign (
    formcode    CHAR(10),
    documentid  VARCHAR(100),
    esignstatus VARCHAR(1),
    signeddate  DATE
);

CREATE TABLE nomineeproof (
    proofcode VARCHAR(10),
    proofname VARCHAR(100)
);

CREATE TABLE ekychelp (
    firmnumber VARCHAR(10),
    helpcode   VARCHAR(20),
    helptopic  VARCHAR(200),
    helptext   VARCHAR(2000),
    helporder  INTEGER,
    blocked    VARCHAR(1) DEFAULT 'N'
);

-- CDSL pincode check (ValidateCdslPin)
CREATE TABLE cdslstates (
    statecode VARCHAR(10),
    statename VARCHAR(100)
);

CREATE TABLE cdslpincodes (
    pincode     VARCHAR(10),
    city        VARCHAR(100),
    district    VARCHAR(100),
    statecode   VARCHAR(10),
    addresstype VARCHAR(1) DEFAULT 'D',
    blocked     VARCHAR(1) DEFAULT 'N'
);

CREATE TABLE cdslclients (
    clientcode   VARCHAR(20),
    addrcategory INTEGER
);

-- DP accounts held by clients and by applications (checkDuplicateDPid)
CREATE TABLE clientdpdetails (
    clientcode VARCHAR(20),
    firmnumber VARCHAR(10),
    dpid       VARCHAR(16),
    dpcode     VARCHAR(16)
);

-- An application: its login (the login number is the form code), OTPs, status and assigned user
CREATE TABLE ekyclogin (
    ekyclogin_no        CHAR(10),
    client_name         VARCHAR(100),
    mobile_no           VARCHAR(15),
    email_details       VARCHAR(100),
    station             VARCHAR(50),
    apt_id              VARCHAR(20),
    lastloginstatus     VARCHAR(10),
    lastloginstatusdate DATE,
    flag                VARCHAR(1),
    firm_number         VARCHAR(10),
    logintype           VARCHAR(10),
    logincode           VARCHAR(20),
    requestdate         DATE DEFAULT LOCALTIMESTAMP,
    clientstatus        VARCHAR(1),
    currentstage        INTEGER,
    clientcode          VARCHAR(20),
    assigneduser        VARCHAR(20),
    mobotp              VARCHAR(10),
    emailotp            VARCHAR(10),
    otptime             DATE,
    otpattempts         INTEGER,
    mobotpverified      VARCHAR(1),
    emailotpverified    VARCHAR(1),
    -- income section (UpdateBankIncomeDetails)
    gstnumber              VARCHAR(15),
    authorizationtype      VARCHAR(10),
    authorizationdate      DATE,
    pepstatus              VARCHAR(1),
    education              VARCHAR(1),
    annualincome           VARCHAR(2),
    networth               NUMERIC(15,2),
    networthdate           DATE,
    permaddresstypeflag    VARCHAR(1),
    corresaddresstypeflag  VARCHAR(1),
    declarationdate        DATE,
    declarationplace       VARCHAR(50),
    docipvcode             VARCHAR(10),
    docipvdate             DATE,
    ipvpersonname          VARCHAR(100),
    ipvpersondesignation   VARCHAR(50),
    ipvorg                 VARCHAR(100),
    priorexperienceflag    VARCHAR(1),
    yearsincommodities     INTEGER,
    yearsinotherinvestment INTEGER,
    docsubmissioncode      VARCHAR(1),
    -- segments and DP (UpdateSegmentDPDetails)
    introducercode         VARCHAR(20),
    equityflag             VARCHAR(1),
    commodityflag          VARCHAR(1),
    currencyflag           VARCHAR(1),
    futureoptionflag       VARCHAR(1),
    mutualfundflag         VARCHAR(1),
    existingdpflag         VARCHAR(1),
    newdpopenflag          VARCHAR(1),
    selectdp               VARCHAR(4),
    poaflag                VARCHAR(1),
    brokeragescheme        VARCHAR(20),
    segactflag             VARCHAR(1),
    nscclflag              VARCHAR(1),
    icclflag               VARCHAR(1)
);

CREATE SEQUENCE logincode_seq START WITH 1000;
CREATE SEQUENCE authkeyekyc START WITH 500000;

CREATE TABLE user_desc (
    user_code VARCHAR(20),
    user_name VARCHAR(100)
);

CREATE TABLE formstatus (
    formcode    CHAR(10),
    form_status VARCHAR(10),
    apprvdate   DATE
);

CREATE TABLE ekycdpdetails (
    formcode    CHAR(10),
    dpid        VARCHAR(16),
    clientid    VARCHAR(16),
    dpvalidflag VARCHAR(1)
);

-- An application's client record and the sets read with it (getEkycData, Updateformstatus; src/Ekyc/Ekyc.EkycData.cs)
CREATE TABLE settings (
    settingheading VARCHAR(100),
    optioncode     VARCHAR(20),
    attributevalue VARCHAR(200),
    status         VARCHAR(10)
);

CREATE TABLE ecserieshead (
    seriesno   NUMERIC(10),
    seriesname VARCHAR(20)
);

CREATE TABLE users (
    firmnumber        VARCHAR(10),
    clientcode        VARCHAR(20),
    formcode          CHAR(10),
    clienttype        VARCHAR(10),
    loginid           VARCHAR(20),
    br_code           VARCHAR(20),
    ecserieshead      NUMERIC(10),
    serialnume        NUMERIC(10),
    title             VARCHAR(10),
    firstname         VARCHAR(100),
    middlename        VARCHAR(100),
    lastname          VARCHAR(100),
    username          VARCHAR(100),
    printname         VARCHAR(200),
    uci               VARCHAR(20),
    nativeincome      NUMERIC(15,2),
    mparticipanttype  VARCHAR(10),
    pendingamount     NUMERIC(15,2),
    settledamount     NUMERIC(15,2),
    dematservice      INTEGER,
    mholdingtype      VARCHAR(2),
    dateofbirth       DATE,
    verifymonth       INTEGER,
    dateofincorp      DATE,
    gender            VARCHAR(1),
    fathername        VARCHAR(100),
    mothername        VARCHAR(100),
    nationality       VARCHAR(50),
    category          VARCHAR(20),
    referinfo         VARCHAR(100),
    credt             DATE,
    chgdt             DATE,
    dpphone           VARCHAR(20),
    dpfax             VARCHAR(20),
    email             VARCHAR(100),
    mobile            VARCHAR(15),
    occupationtext    VARCHAR(100),
    verified          INTEGER,
    utisrhplifestatus VARCHAR(10),
    foresientsignurl  VARCHAR(300),
    foresientphotourl VARCHAR(300),
    clpstatus         VARCHAR(20),
    atparity          VARCHAR(10),
    closure           INTEGER,
    marital           VARCHAR(20),
    manager           VARCHAR(50),
    clisubcargory     VARCHAR(20)
);

CREATE TABLE ekycinfo (
    firmnumber         VARCHAR(10),
    clientcode         VARCHAR(20),
    clilotinvestamt    NUMERIC(15,2),
    clientsincome      NUMERIC(15,2),
    nomincount         INTEGER,
    clidpcount         INTEGER,
    clinationalisation VARCHAR(50),
    clinationality     VARCHAR(50),
    politicallyexposed VARCHAR(1),
    pepcountry         VARCHAR(50),
    taxresident        VARCHAR(50),
    fincome            VARCHAR(20),
    foccupation        VARCHAR(50),
    nationalcategory   VARCHAR(20),
    position           VARCHAR(50),
    pincode            VARCHAR(10),
    address1           VARCHAR(100),
    address2           VARCHAR(100),
    address3           VARCHAR(100),
    cityname           VARCHAR(50),
    statename          VARCHAR(50),
    countryname        VARCHAR(50),
    riskcategory       VARCHAR(20)
);

CREATE TABLE glinfo (
    firmnumber        VARCHAR(10),
    clientcode        VARCHAR(20),
    establishmentname VARCHAR(100)
);

CREATE TABLE uciclients (
    firmnumber   VARCHAR(10),
    clientcode   VARCHAR(20),
    uciprintname VARCHAR(200),
    resregno     VARCHAR(50),
    permregno    VARCHAR(50)
);

CREATE TABLE ekycclilog (
    firmnumber     VARCHAR(10),
    clientcode     VARCHAR(20),
    clientname     VARCHAR(100),
    ipvstatus      VARCHAR(10),
    docfetchstatus VARCHAR(10),
    form_status    VARCHAR(20),
    logdt          DATE
);

CREATE TABLE ekycclilogarchive (LIKE ekycclilog INCLUDING DEFAULTS);

CREATE TABLE performclosing (
    firmnumber VARCHAR(10),
    clientcode VARCHAR(20),
    mode       VARCHAR(10),
    logdt      DATE
);

CREATE TABLE firmwindows (
    firmnumber VARCHAR(10),
    winid      VARCHAR(10),
    window_seq NUMERIC(10)
);

CREATE TABLE bankac (
    clientcode     VARCHAR(20),
    clienttype     VARCHAR(10),
    mbankac        NUMERIC(10),
    bankname       VARCHAR(100),
    accountnumber  VARCHAR(30),
    ifsccode       VARCHAR(11),
    microcode      VARCHAR(9),
    branchcode     VARCHAR(20),
    branchname     VARCHAR(100),
    branchofbank   VARCHAR(100),
    branchadd1     VARCHAR(100),
    branchadd2     VARCHAR(100),
    branchadd3     VARCHAR(100),
    branchcityname VARCHAR(50),
    branchstate    VARCHAR(50),
    branchcountry  VARCHAR(50),
    branchpincode  VARCHAR(10),
    respcode       VARCHAR(10),
    defbank        INTEGER,
    swiftcode      VARCHAR(20),
    ibad           NUMERIC(10)
);

CREATE TABLE documents (
    clientcode   VARCHAR(20),
    imagetype    VARCHAR(50),
    documenttype VARCHAR(10)
);

CREATE TABLE glnkinfo (
    nlnkcode VARCHAR(20),
    nlnktype VARCHAR(10),
    mupload  VARCHAR(10)
);

CREATE TABLE bklog (
    clientcode VARCHAR(20),
    clienttype VARCHAR(10),
    itgfnumber VARCHAR(20),
    bankclosed INTEGER
);

CREATE TABLE aomedit (
    clientcode      VARCHAR(20),
    mdocumenttype   VARCHAR(10),
    documenttype    INTEGER,
    afrom           VARCHAR(10),
    apprvstatus     INTEGER,
    acknowledgement INTEGER,
    adirectupld     INTEGER,
    reasoncode      VARCHAR(2),
    logdt           DATE
);

CREATE TABLE aomeditarchive (LIKE aomedit INCLUDING DEFAULTS);

CREATE TABLE usersverifylog (
    clientcode    VARCHAR(20),
    bankrowexists INTEGER,
    update_status VARCHAR(20)
);

CREATE TABLE statecode (
    statecode VARCHAR(10),
    statename VARCHAR(100)
);

CREATE TABLE documenttype (
    mdocumenttype VARCHAR(10),
    description   VARCHAR(100)
);

CREATE TABLE docupoalog (
    clientcode    VARCHAR(20),
    clienttype    VARCHAR(10),
    documenttype  VARCHAR(10),
    mdocumenttype VARCHAR(10),
    screenname    VARCHAR(50),
    documentname  VARCHAR(100),
    openedit      INTEGER,
    logdt         DATE
);

CREATE TABLE poaedit (
    poaedit           NUMERIC(10),
    firmnumber        VARCHAR(10),
    clientcode        VARCHAR(20),
    nomineeno         INTEGER,
    nomineename       VARCHAR(100),
    nomineeaddstatus  INTEGER,
    valuecheckstatus  INTEGER,
    apprvstatus       INTEGER,
    apprvdate         DATE,
    logdone           INTEGER,
    freezeformcode    VARCHAR(10),
    holdingtype       VARCHAR(2),
    mholdingtype      VARCHAR(2),
    percentageholding NUMERIC(5,2),
    proedit           NUMERIC(5,2),
    jholdnoedit       INTEGER,
    iscorporate       INTEGER,
    processdate       DATE,
    userid            VARCHAR(20),
    unit              VARCHAR(20),
    apprvprocessdate  DATE,
    apprvuserid       VARCHAR(20),
    apprvunit         VARCHAR(20),
    validated         INTEGER,
    validatedby       VARCHAR(20),
    validateddate     DATE,
    pobankholiday     INTEGER,
    poval             VARCHAR(100)
);

CREATE TABLE poa (
    poaedit            NUMERIC(10),
    firmnumber         VARCHAR(10),
    clientcode         VARCHAR(20),
    nomineeno          INTEGER,
    poatype            INTEGER,
    poaname            VARCHAR(100),
    authappstatus      INTEGER,
    authorized         INTEGER,
    processdate        DATE,
    userid             VARCHAR(20),
    unit               VARCHAR(20),
    authappprocessdate DATE,
    authappuserid      VARCHAR(20),
    authappunit        VARCHAR(20),
    validated          INTEGER,
    validatedby        VARCHAR(20),
    validateddate      DATE
);

CREATE TABLE performclosingwindows (
    firmnumber VARCHAR(10),
    winid      VARCHAR(10),
    validated  INTEGER,
    cancelled  INTEGER,
    logdt      DATE
);

CREATE TABLE holdtype (
    holdcode VARCHAR(2),
    holddesc VARCHAR(100)
);

CREATE TABLE entitytype (
    entityid        INTEGER,
    entitytype      VARCHAR(10),
    genericmasterid INTEGER,
    description     VARCHAR(100)
);

-- Sections of an application (UpdateKYCCheckDetails, UpdateBankIncomeDetails, UpdateRejectionDetails)
CREATE TABLE ekyckyccheck (
    formcode              CHAR(10),
    birthdate             DATE,
    pannumber             VARCHAR(10),
    isuscitizen           VARCHAR(1),
    iskraverified         VARCHAR(1),
    kraresponse           VARCHAR(200),
    mobilefamily          VARCHAR(20),
    emailfamily           VARCHAR(20),
    consentforesign       VARCHAR(1),
    consentline           VARCHAR(200),
    mobilefamilypername   VARCHAR(100),
    emailfamilypername    VARCHAR(100),
    cityofbirth           VARCHAR(50),
    authforinterexch      VARCHAR(1),
    econfirmation         VARCHAR(1),
    authforfundsecurities VARCHAR(1)
);

CREATE TABLE mngnj.njgenuserdtl (
    formcode VARCHAR(10),
    delflag  VARCHAR(1)
);

CREATE TABLE gpc03.login_user_dtl (
    formcode        VARCHAR(10),
    chg_flag        VARCHAR(1),
    chg_description VARCHAR(500)
);

CREATE TABLE ekycbankfacility (
    code        VARCHAR(10),
    description VARCHAR(100),
    blocked     VARCHAR(1) DEFAULT 'N'
);

CREATE TABLE bankbranchmaster (
    branchcode VARCHAR(20),
    branchname VARCHAR(100)
);

CREATE TABLE ekycbankdetails (
    formcode        CHAR(10),
    branch          VARCHAR(20),
    ifsccode        VARCHAR(11),
    isprimary       VARCHAR(1),
    facility        VARCHAR(10),
    bankname        VARCHAR(100),
    accountcategory VARCHAR(10),
    accountnumber   VARCHAR(30),
    phonenumber     VARCHAR(20),
    district        VARCHAR(50),
    emailaddress    VARCHAR(100),
    state           VARCHAR(50),
    pincode         VARCHAR(10),
    city            VARCHAR(50)
);

CREATE TABLE ekycrejection (
    formcode CHAR(10),
    point    VARCHAR(5),
    rejected VARCHAR(1),
    remarks  VARCHAR(500)
);

CREATE TABLE ekycsegmentsetup (
    eqactivate  VARCHAR(1),
    comactivate VARCHAR(1)
);

-- The profile and addresses of an application (saveprofiledetails, UpdateSegmentDPDetails)
CREATE TABLE ekycprofile (
    formcode                 CHAR(10),
    prefix                   VARCHAR(10),
    firstname                VARCHAR(100),
    secondname               VARCHAR(100),
    lastname                 VARCHAR(100),
    nameasperpan             VARCHAR(200),
    fatherspouseflag         VARCHAR(1),
    fatherspouseprefix       VARCHAR(10),
    fatherspousename         VARCHAR(200),
    mothersname              VARCHAR(200),
    gender                   VARCHAR(1),
    maritalstatus            VARCHAR(10),
    occupation               VARCHAR(10),
    otheroccupation          VARCHAR(100),
    nationality              VARCHAR(20),
    othernationality         VARCHAR(50),
    resdstatuscode           VARCHAR(10),
    resphoneno               VARCHAR(20),
    corrsaddline1            VARCHAR(100),
    corrsaddline2            VARCHAR(100),
    corrsaddline3            VARCHAR(100),
    corrsaddcountry          VARCHAR(20),
    corrsaddstate            VARCHAR(50),
    corrsaddcity             VARCHAR(50),
    corrsaddpin              VARCHAR(10),
    corraddressproof         VARCHAR(10),
    corraddressrefid         VARCHAR(50),
    corraddressproofissuedt  VARCHAR(20),
    corraddressproofexpirydt VARCHAR(20),
    sameascorrespondence     VARCHAR(1),
    permaddline1             VARCHAR(100),
    permaddline2             VARCHAR(100),
    permaddline3             VARCHAR(100),
    permaddcountry           VARCHAR(20),
    permaddstate             VARCHAR(50),
    permaddcity              VARCHAR(50),
    permaddpin               VARCHAR(10),
    pfraddressproof          VARCHAR(10),
    pfraddressproofrefid     VARCHAR(50),
    pfraddressproofissuedt   VARCHAR(20),
    pfraddressproofexpirydt  VARCHAR(20),
    addressasperkra          VARCHAR(1),
    kycchange                VARCHAR(1),
    pannamematch             VARCHAR(1),
    pandobmatch              VARCHAR(1),
    digilockerstatus         VARCHAR(10)
);

-- Nominees and the masters they are checked against (UpdateNomineeGuarDetails)
CREATE TABLE income (
    formcode       CHAR(10),
    formtype       VARCHAR(10),
    nomineecount   INTEGER,
    formstatus     VARCHAR(10),
    guarvalidation INTEGER,
    valmode        VARCHAR(1),
    guardate       DATE
);

CREATE TABLE icpostalcodes (
    zipcode VARCHAR(10),
    country VARCHAR(50),
    state   VARCHAR(50)
);

CREATE TABLE icstatecodes (
    statecode VARCHAR(10),
    statename VARCHAR(50),
    valid     VARCHAR(1)
);

CREATE TABLE icresidualcodes (
    residualcode VARCHAR(10),
    valid        VARCHAR(1)
);

CREATE TABLE icrelationshipcodespi (
    code  INTEGER,
    valid VARCHAR(1)
);

CREATE TABLE ekycnominee (
    formcode                CHAR(10),
    nomineeno               INTEGER,
    nomineename             VARCHAR(100),
    nomineemiddlename       VARCHAR(100),
    nomineelastname         VARCHAR(100),
    nomineeaddress1         VARCHAR(100),
    nomineeaddress2         VARCHAR(100),
    nomineeaddress3         VARCHAR(100),
    nomineecity             VARCHAR(50),
    nomineestate            VARCHAR(50),
    nomineecountry          VARCHAR(50),
    nomineepin              VARCHAR(10),
    nomineepan              VARCHAR(10),
    minor                   VARCHAR(1),
    minordateofbirth        DATE,
    nomineerelationship     VARCHAR(50),
    nomineerelationcode     INTEGER,
    nomineeresidualcode     VARCHAR(10),
    nomineeemail            VARCHAR(100),
    nomineephone            VARCHAR(20),
    nomineeuid              VARCHAR(12),
    nomineeuidverification  VARCHAR(1),
    nomineesharepercent     INTEGER,
    guardianfirstname       VARCHAR(100),
    guardianmiddlename      VARCHAR(100),
    guardianlastname        VARCHAR(100),
    guardianaddress1        VARCHAR(100),
    guardianaddress2        VARCHAR(100),
    guardianaddress3        VARCHAR(100),
    guardiancity            VARCHAR(50),
    guardianstate           VARCHAR(50),
    guardiancountry         VARCHAR(50),
    guardianpin             VARCHAR(10),
    guardianpan             VARCHAR(10),
    guardianresidualcode    VARCHAR(10),
    guardianrelationcode    INTEGER,
    guardiansharepercent    INTEGER,
    guardianuid             VARCHAR(12),
    guardianuidverification VARCHAR(1),
    guardianphone           VARCHAR(20),
    guardianemail           VARCHAR(100),
    nomvid                  VARCHAR(20),
    nomprefix               VARCHAR(5),
    nomproofid              VARCHAR(20),
    guardiandob             DATE,
    guarvid                 VARCHAR(20),
    guarprefix              VARCHAR(5),
    nomobtain               INTEGER
);

-- The profile and its masters (UpdateProfileDetails)
CREATE TABLE afmastt (
    formcode     CHAR(10),
    profcompltdt DATE
);

CREATE TABLE exsubclt (
    classtype VARCHAR(5),
    classcd   VARCHAR(10),
    classdesc VARCHAR(100)
);

CREATE TABLE gscountt (
    countrycode VARCHAR(5),
    countryname VARCHAR(100)
);

CREATE TABLE gsstatet (
    countrycode VARCHAR(5),
    statecode   VARCHAR(10),
    code        VARCHAR(10),
    pinfrom     VARCHAR(6),
    pinto       VARCHAR(6)
);

CREATE TABLE excitymst (
    country VARCHAR(5),
    state   VARCHAR(10),
    code    VARCHAR(10),
    name    VARCHAR(100)
);

-- saveprofiledetails stores the profile it is given, replacing the form's earlier one. On Oracle it is the
-- PL/SQL procedure of that name; this is its PL/pgSQL form for the stand-in's database.
CREATE PROCEDURE saveprofiledetails(
    tcformcode VARCHAR, tnangleselection INTEGER, tcprefix VARCHAR, tcfirstname VARCHAR, tcsecondname VARCHAR,
    tclastname VARCHAR, tcnameasperpan VARCHAR, tcfatherspouseflag VARCHAR, tcfatherspouseprefix VARCHAR,
    tcfatherspousename VARCHAR, tcmothersname VARCHAR, tcgender VARCHAR, tcmaritalstatus VARCHAR, tcoccupation VARCHAR,
    tcotheroccupation VARCHAR, tcnationality VARCHAR, tcothernationality VARCHAR, tcresdstatuscode VARCHAR,
    tcresphoneno VARCHAR, tccorrsaddline1 VARCHAR, tccorrsaddline2 VARCHAR, tccorrsaddline3 VARCHAR,
    tccorrsaddcountry VARCHAR, tccorrsaddstate VARCHAR, tccorrsaddcity VARCHAR, tccorrsaddpin VARCHAR,
    tccorraddressproof VARCHAR, tccorraddressrefid VARCHAR, tdcorraddressproofissuedt VARCHAR,
    tdcorraddressproofexpirydt VARCHAR, tcsameascorrespondence VARCHAR, tcpermaddline1 VARCHAR, tcpermaddline2 VARCHAR,
    tcpermaddline3 VARCHAR, tcpermaddcountry VARCHAR, tcpermaddstate VARCHAR, tcpermaddcity VARCHAR, tcpermaddpin VARCHAR,
    tcpfraddressproof VARCHAR, tcpfraddressproofrefid VARCHAR, tdpfraddressproofissuedt VARCHAR,
    tdpfraddressproofexpirydt VARCHAR, tcaddressasperkra VARCHAR, tckycchange VARCHAR, tcpannamematch VARCHAR,
    tcpandobmatch VARCHAR, tcdigilockerstatus VARCHAR)
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM ekycprofile WHERE formcode = tcformcode;
    INSERT INTO ekycprofile VALUES (
        tcformcode, tcprefix, tcfirstname, tcsecondname, tclastname, tcnameasperpan, tcfatherspouseflag,
        tcfatherspouseprefix, tcfatherspousename, tcmothersname, tcgender, tcmaritalstatus, tcoccupation,
        tcotheroccupation, tcnationality, tcothernationality, tcresdstatuscode, tcresphoneno, tccorrsaddline1,
        tccorrsaddline2, tccorrsaddline3, tccorrsaddcountry, tccorrsaddstate, tccorrsaddcity, tccorrsaddpin,
        tccorraddressproof, tccorraddressrefid, tdcorraddressproofissuedt, tdcorraddressproofexpirydt,
        tcsameascorrespondence, tcpermaddline1, tcpermaddline2, tcpermaddline3, tcpermaddcountry, tcpermaddstate,
        tcpermaddcity, tcpermaddpin, tcpfraddressproof, tcpfraddressproofrefid, tdpfraddressproofissuedt,
        tdpfraddressproofexpirydt, tcaddressasperkra, tckycchange, tcpannamematch, tcpandobmatch, tcdigilockerstatus);
END;
$$;

-- Documents of an application and the photocopies of its proofs (UpdateDocumentDetails, DeleteDocuments)
CREATE TABLE ekyc_details (
    form_code         VARCHAR(10),
    app_no            VARCHAR(20),
    firm_number       VARCHAR(10),
    owner_firm_number VARCHAR(10),
    first_name        VARCHAR(100),
    jstg_client_code  VARCHAR(20),
    ekyc_name         VARCHAR(20),
    foi_seq_no        VARCHAR(10),
    cust_type_status  VARCHAR(1),
    ekyc_status       VARCHAR(1)
);

CREATE TABLE client_master (
    firm_number VARCHAR(10),
    client_code VARCHAR(20),
    foi_seq_no  VARCHAR(10)
);

CREATE TABLE ekyc_documents (
    form_code   VARCHAR(10),
    cdocumentid INTEGER,
    document    VARCHAR(20),
    a_files     BLOB,
    dtimestamp  VARCHAR(30),
    filename    VARCHAR(300),
    app_no      VARCHAR(20),
    firm_number VARCHAR(10)
);

CREATE TABLE ekyc_photocopy (
    acno        VARCHAR(20),
    form_code   VARCHAR(10),
    proof_code  VARCHAR(20),
    proof_srno  INTEGER,
    photocopy   BLOB,
    filename    VARCHAR(300),
    filepath    VARCHAR(300),
    doc_id      VARCHAR(20),
    dtimestamp  VARCHAR(30),
    ctaxcode    VARCHAR(10),
    btype       VARCHAR(10),
    firm_number VARCHAR(10),
    cdocumentid INTEGER,
    docno       INTEGER
);

-- Integration settings of the bank account checks (getNSDLpennydropresonse, getbankresponce, getIMPSstatusenquiry)
CREATE TABLE ekycintgmaster (
    ccode  VARCHAR(50),
    cvalue VARCHAR(300)
);

CREATE TABLE ekycparam (
    param_name  VARCHAR(50),
    param_value VARCHAR(300)
);

-- PAN checks and face match (src/Ekyc/Ekyc.PanImageCheck.cs): the agency's vasLibrary settings, cities, error texts
CREATE TABLE agencymst (
    vaslibrarycode      VARCHAR(300),
    gccaadnumber        VARCHAR(50),
    gclanid             VARCHAR(300),
    esignpassword       VARCHAR(200),
    gauncertificatepath VARCHAR(100),
    gcgstnumber         VARCHAR(15),
    lcdigitalsignature  VARCHAR(3),
    lceziapplogin       INTEGER
);

CREATE TABLE facttabl (
    city_code VARCHAR(10),
    gccity    VARCHAR(100)
);

CREATE TABLE errortable (
    errcode    VARCHAR(50),
    gcerrormsg VARCHAR(300)
);

-- DigiLocker KYC requests: the header the caller's program writes, and the activation log (src/Ekyc/Ekyc.PincodePanDigilocker.cs, src/Ekyc/Ekyc.DigilockerRequests.cs)
CREATE TABLE itr3_ekyc_header (
    itr3_ekyc_header_doc_id INTEGER,
    identifier_value        VARCHAR(100),
    formcode                CHAR(10),
    kycrequest_id           VARCHAR(50),
    status                  VARCHAR(30),
    request_id              VARCHAR(50),
    created_by              VARCHAR(20),
    kycresp_time            DATE,
    err_desc                VARCHAR(500),
    data                    CLOB
);

CREATE SEQUENCE avaudit_seq;

CREATE TABLE pens_av_act (
    tokenno     INTEGER,
    logtype     VARCHAR(20),
    formcode    VARCHAR(10),
    indentifier VARCHAR(100),
    linkcode    VARCHAR(50),
    acttime     DATE,
    apptype     VARCHAR(30),
    remarks     VARCHAR(200)
);

-- e-Stamp wallets, their log and the stamped documents (getStampDocumentid, getStampPDFDownload)
CREATE TABLE fpwallet (
    fi_walletno    INTEGER,
    fa_url         VARCHAR(300),
    fa_downloadurl VARCHAR(300),
    fa_accesskey   VARCHAR(100),
    fa_secretkey   VARCHAR(100),
    fa_orgid       VARCHAR(50),
    fa_walletid    VARCHAR(50)
);

CREATE TABLE fpstamplog (
    fi_logid           INTEGER,
    fi_formcode        VARCHAR(10),
    fa_refid           VARCHAR(50),
    fa_documentid      VARCHAR(50),
    fa_responsemessage VARCHAR(300),
    fa_status          VARCHAR(1),
    fa_paymentstatus   VARCHAR(1),
    fa_ccmstatus       VARCHAR(1),
    fa_logstatus       VARCHAR(1),
    fi_allocationid    INTEGER,
    fi_emailno         NUMERIC(15),
    fi_walletno        INTEGER
);

CREATE TABLE ekycdocstore (
    firmnumber VARCHAR(10),
    clientcode VARCHAR(20),
    documentno NUMERIC(15),
    moduletype INTEGER,
    filename   VARCHAR(100),
    document   BLOB
);

CREATE TABLE ekycstamplog (
    clientcode   VARCHAR(20),
    documentno   NUMERIC(15),
    documentid   VARCHAR(50),
    datapath     VARCHAR(300),
    sourcefolder VARCHAR(100),
    filename     VARCHAR(100),
    stampedon    DATE
);

-- Clients to e-sign and their CKYC numbers (getDataforEsign)
CREATE TABLE clientmaster (
    firmnumber               VARCHAR(100),
    branchcode               VARCHAR(100),
    clientcode               VARCHAR(100),
    clientname               VARCHAR(100),
    temp_address1            VARCHAR(100),
    temp_address2            VARCHAR(100),
    temp_address3            VARCHAR(100),
    temp_city                VARCHAR(100),
    temp_pincode             VARCHAR(100),
    temp_tehsil_code         VARCHAR(100),
    temp_dist_code           VARCHAR(100),
    temp_state_code          VARCHAR(100),
    temp_country_code        VARCHAR(100),
    perm_address1            VARCHAR(100),
    perm_address2            VARCHAR(100),
    perm_address3            VARCHAR(100),
    perm_city                VARCHAR(100),
    perm_pincode             VARCHAR(100),
    perm_tehsil_code         VARCHAR(100),
    perm_dist_code           VARCHAR(100),
    perm_state_code          VARCHAR(100),
    perm_country_code        VARCHAR(100),
    phone1                   VARCHAR(100),
    phone2                   VARCHAR(100),
    mobile                   VARCHAR(100),
    emailid                  VARCHAR(100),
    segment_code             VARCHAR(100),
    pan                      VARCHAR(100),
    masked_panextract        VARCHAR(100),
    client_type              VARCHAR(100),
    gross_annual_inc         NUMERIC(15,2),
    marital_status           VARCHAR(100),
    fathers_firstname        VARCHAR(100),
    gender                   VARCHAR(100),
    dob                      DATE,
    occupation_code          VARCHAR(100),
    qualification            VARCHAR(100),
    pref_corresponce         VARCHAR(100),
    ac_nominate_opt          VARCHAR(100),
    nominee1_name            VARCHAR(100),
    nominee1_dob             DATE,
    nominee1_relship_code    VARCHAR(100),
    nominee2_name            VARCHAR(100),
    nominee2_dob             DATE,
    nominee2_relship_code    VARCHAR(100),
    nominee3_name            VARCHAR(100),
    nominee3_dob             DATE,
    nominee3_relship_code    VARCHAR(100),
    guardian1_name           VARCHAR(100),
    guardian1_dob            DATE,
    guardian1_address1       VARCHAR(100),
    guardian1_address2       VARCHAR(100),
    guardian1_address3       VARCHAR(100),
    guardian1_city           VARCHAR(100),
    guardian1_pincode        VARCHAR(100),
    guardian1_state          VARCHAR(100),
    guardian1_tehsil         VARCHAR(100),
    guardian1_dist           VARCHAR(100),
    guardian1_pin            VARCHAR(100),
    guardian1_pan            VARCHAR(100),
    guardian1_rel            VARCHAR(100),
    guardian2_name           VARCHAR(100),
    guardian2_dob            DATE,
    guardian2_address1       VARCHAR(100),
    guardian2_address2       VARCHAR(100),
    guardian2_address3       VARCHAR(100),
    guardian2_city           VARCHAR(100),
    guardian2_pincode        VARCHAR(100),
    guardian2_state          VARCHAR(100),
    guardian2_tehsil         VARCHAR(100),
    guardian2_dist           VARCHAR(100),
    guardian2_pin            VARCHAR(100),
    guardian2_pan            VARCHAR(100),
    guardian2_rel            VARCHAR(100),
    guardian3_name           VARCHAR(100),
    guardian3_dob            DATE,
    guardian3_address1       VARCHAR(100),
    guardian3_address2       VARCHAR(100),
    guardian3_address3       VARCHAR(100),
    guardian3_city           VARCHAR(100),
    guardian3_pincode        VARCHAR(100),
    guardian3_state          VARCHAR(100),
    guardian3_tehsil         VARCHAR(100),
    guardian3_dist           VARCHAR(100),
    guardian3_pin            VARCHAR(100),
    guardian3_pan            VARCHAR(100),
    guardian3_rel            VARCHAR(100),
    guardian_country_code    VARCHAR(100),
    nominee1_per             VARCHAR(100),
    nominee2_per             VARCHAR(100),
    nominee3_per             VARCHAR(100),
    nominee4_per             VARCHAR(100),
    nominee5_per             VARCHAR(100),
    odd_lot_demat            VARCHAR(100),
    nominee1_mobile          VARCHAR(100),
    group_id                 VARCHAR(100),
    nominee2_mobile          VARCHAR(100),
    aadhaar_no               VARCHAR(100)
);

CREATE TABLE ckycdetails (
    firmnumber VARCHAR(10),
    branchcode VARCHAR(20),
    clientcode VARCHAR(20),
    ckyc_id_no VARCHAR(20)
);

CREATE TABLE dbmltestekyclog (
    firm_code             VARCHAR(10),
    client_code           VARCHAR(20),
    format_type           VARCHAR(10),
    active_sheet_flag     VARCHAR(1),
    active_sheet_document VARCHAR(100),
    suspense_code         VARCHAR(20),
    clustercode           VARCHAR(20)
);

-- The functions getDataforEsign calls. On Oracle they are PL/SQL functions of these names; these are
-- their forms for the stand-in's database.
-- the firm a client belongs to
CREATE FUNCTION cf_bselcpa_fnum(p_clientcode VARCHAR) RETURNS VARCHAR LANGUAGE sql STABLE AS
    'SELECT max(trim(firmnumber)) FROM clientmaster WHERE trim(clientcode) = trim(p_clientcode)';
-- the segments a client trades in
CREATE FUNCTION cf_getsegment_code(p_firm VARCHAR, p_clientcode VARCHAR) RETURNS VARCHAR LANGUAGE sql STABLE AS
    'SELECT max(segment_code) FROM clientmaster WHERE trim(firmnumber) = trim(p_firm) AND trim(clientcode) = trim(p_clientcode)';
-- Y when the client's cancelled cheque (its cluster) stands for another client of the firm too, else N
CREATE FUNCTION cf_repeated_cancelledcheque(p_firm VARCHAR, p_client VARCHAR, p_segment VARCHAR, p_flag VARCHAR,
    p_clientcode VARCHAR, p_option1 VARCHAR, p_option2 VARCHAR, p_clustercode VARCHAR) RETURNS VARCHAR LANGUAGE sql STABLE AS
    'SELECT CASE WHEN EXISTS (SELECT 1 FROM dbmltestekyclog WHERE firm_code = p_firm AND clustercode = p_clustercode
                                AND client_code <> p_client) THEN ''Y'' ELSE ''N'' END';

-- Existing clients and sub-brokers, of the e-KYC and of the CCM software (Ekycdata.Clientdetails)
CREATE TABLE ekycclientmaster (
    firmnumber     NUMERIC(5),
    clientcode     VARCHAR(20),
    clientname     VARCHAR(100),
    pannumber      VARCHAR(10),
    mobilenumber   VARCHAR(15),
    emailaddress   VARCHAR(100),
    emailccaddress VARCHAR(100),
    branchcode     VARCHAR(20),
    terminalnumber VARCHAR(20),
    status         VARCHAR(1),
    segments       VARCHAR(50),
    createdon      DATE,
    deleted        VARCHAR(1)
);

CREATE TABLE ccmclientmaster (LIKE ekycclientmaster INCLUDING DEFAULTS);

CREATE TABLE subbroker (
    firmnumber    NUMERIC(5),
    subbrokercode VARCHAR(20),
    subbrokername VARCHAR(100),
    schemecode    VARCHAR(20),
    status        VARCHAR(1)
);

CREATE TABLE ccmsubbroker (LIKE subbroker INCLUDING DEFAULTS);

CREATE TABLE sbslab (
    subbrokercode    VARCHAR(20),
    slabfrom         NUMERIC(15,2),
    slabto           NUMERIC(15,2),
    brokeragepercent NUMERIC(7,4),
    minbrokerage     NUMERIC(15,2)
);

-- Client confirmations imported from a file on the database server (Ekycdata.Onlineclientconfirmation)
CREATE TABLE onlineclientconfirmation (
    clientcode         VARCHAR(20),
    confirmedon        DATE,
    confirmationstatus VARCHAR(20),
    remarks            VARCHAR(200),
    filename           VARCHAR(200),
    importedon         DATE
);

-- ONLINECLIENTCONFIRMATIONDATA.MAINPROCESS: reads the file pp_filename (its name) from the folder p_dir_path,
-- a header line then "clientcode,confirmed on (dd/mm/yyyy),status,remarks" lines, and imports them; a file it
-- cannot read raises an error. On Oracle a package procedure; here a function of the schema of that name.
CREATE FUNCTION onlineclientconfirmationdata.mainprocess(pp_filename VARCHAR, p_dir_path VARCHAR, p_log_stamp VARCHAR, OUT p_response VARCHAR)
LANGUAGE plpgsql AS $$
DECLARE
    lc_file  VARCHAR := regexp_replace(trim(pp_filename), '^.*[\\/]', '');
    la_lines TEXT[];
    la_field TEXT[];
    ln_count INTEGER := 0;
BEGIN
    la_lines := string_to_array(replace(pg_read_file(trim(p_dir_path) || lc_file), chr(13), ''), chr(10));
    FOR i IN 2 .. coalesce(array_length(la_lines, 1), 0) LOOP
        CONTINUE WHEN trim(la_lines[i]) = '';
        la_field := string_to_array(la_lines[i], ',');
        IF coalesce(array_length(la_field, 1), 0) <> 4 THEN
            RAISE EXCEPTION 'Line % of % has % fields, 4 expected', i, lc_file, coalesce(array_length(la_field, 1), 0);
        END IF;
        INSERT INTO onlineclientconfirmation
        VALUES (trim(la_field[1]), to_date(trim(la_field[2]), 'dd/mm/yyyy'), trim(la_field[3]), trim(la_field[4]), lc_file, LOCALTIMESTAMP);
        ln_count := ln_count + 1;
    END LOOP;
    IF ln_count = 0 THEN
        RAISE EXCEPTION 'No confirmations in %', lc_file;
    END IF;
    p_response := 'Y:' || ln_count || ' confirmations imported from ' || lc_file;
END;
$$;
