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
