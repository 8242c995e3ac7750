-- Ekyc: the tables, sequences and procedures that the library's jobs read and write.
-- Plain DDL that Oracle accepts and that PostgreSQL 15 + orafce (nvl, decode ...) runs too.
-- On PostgreSQL the schema REGSERVICE stands for the Oracle user of that name:
CREATE SCHEMA IF NOT EXISTS regservice;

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

-- Masters: banks, DPs, introducers, schemes, states (src/Ekyc/Ekyc.3.cs)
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

-- KRA codes and e-KYC settings (src/Ekyc/Ekyc.5.cs)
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

-- Cities, statuses, proofs, nationality, codes (src/Ekyc/Ekyc/Ekyc/Ekyc.cs)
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
