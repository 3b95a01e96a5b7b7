-- Membership database (lorratiaapi): schema membership, plainest working form.
-- companymappath: one row per company host name (ManageCompanyMapPath); Save inserts without
-- isactive, so a new mapping is active by default. Column types match CompanyMapPath's properties.
CREATE SCHEMA IF NOT EXISTS membership;

CREATE TABLE IF NOT EXISTS membership.companymappath (
    pk                bigserial PRIMARY KEY,
    companyhostname   character varying(254) NOT NULL UNIQUE,
    dbpath            character varying(254) NOT NULL,
    companyid         character varying(60) NOT NULL,
    connectiontimeout integer NOT NULL DEFAULT 30,
    isactive          boolean NOT NULL DEFAULT true
);

-- zipcodes: read by CommandConnx.GetZip / ZipCodes.
CREATE TABLE IF NOT EXISTS membership.zipcodes (
    zipcode character varying(10) PRIMARY KEY,
    city    character varying(60) NOT NULL DEFAULT '',
    state   character varying(20) NOT NULL DEFAULT ''
);
