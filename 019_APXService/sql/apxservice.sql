-- Company-database tables that the payment service (019_APXService) reads and writes, in their
-- plainest working form; lawsysini comes from 013_LorraTiaDataAccessLayer/sql/tables.sql (section
-- 'APXService', keys as in 001's LawsysiniKeys). Load this file, then 013's tables.sql.
-- Column names follow the models (001 APX_Service.Core.Models) in lower case; system_setup's follow
-- the names the desktop side (025) reads.

-- One row: the firm and its payment-gateway setup. ccprovider 5 = gateway 1.0 (APX), 6 = 2.0 (APXN).
-- apx_application_id and (for 2.0, unless its URL names dev/stage) apxnurl are stored encrypted with
-- the registry value Key.
CREATE TABLE IF NOT EXISTS system_setup (
    pk                           serial PRIMARY KEY,
    company_name                 character varying(60) NOT NULL DEFAULT '',
    cpid1                        character varying(40) NOT NULL DEFAULT '',
    cpid2                        character varying(40) NOT NULL DEFAULT '',
    region                       character varying(10) NOT NULL DEFAULT '',
    ccprovider                   integer NOT NULL DEFAULT 0,
    operatingdepositaccount      character varying(20) NOT NULL DEFAULT '',
    trustdepositaccount          character varying(20) NOT NULL DEFAULT '',
    paynowenabled                boolean NOT NULL DEFAULT false,
    transfer_cc_surcharge        boolean NOT NULL DEFAULT false,
    apx_status                   integer NOT NULL DEFAULT 0,
    apxurl                       character varying(254) NOT NULL DEFAULT '',
    apx_token_cp                 text NOT NULL DEFAULT '',
    lastapxtokencpdate           date,
    apx_merchant_id              character varying(40) NOT NULL DEFAULT '',
    apx_merchant_trust_id        character varying(40) NOT NULL DEFAULT '',
    apx_application_id           text NOT NULL DEFAULT '',
    apx_operating_account_number character varying(40) NOT NULL DEFAULT '',
    apx_trust_account_number     character varying(40) NOT NULL DEFAULT '',
    apxn_status                  integer NOT NULL DEFAULT 0,
    apxnurl                      text NOT NULL DEFAULT '',
    apxn_merchant_id             character varying(40) NOT NULL DEFAULT ''
);

-- PayNow payment requests. localstatus: LantaDor.Common.Enums.LocalStatus (1 Active, 6 PaymentFailed
-- and Active are the open ones); paynowtype '1.0' or '2.0'.
CREATE TABLE IF NOT EXISTS paynowtransactions (
    id                   serial PRIMARY KEY,
    clientnumber         character varying(20) NOT NULL DEFAULT '',
    matternumber         character varying(20) NOT NULL DEFAULT '',
    invoicenumber        character varying(20) NOT NULL DEFAULT '',
    amount               numeric(14,2) NOT NULL DEFAULT 0,
    paynowtokenid        character varying(60) NOT NULL DEFAULT '',
    paynowstatus         integer NOT NULL DEFAULT 0,
    postbillsid          numeric(14,0) NOT NULL DEFAULT 0,
    date                 date NOT NULL DEFAULT CURRENT_DATE,
    localstatus          integer NOT NULL DEFAULT 1,
    displayed            boolean NOT NULL DEFAULT false,
    processed            boolean NOT NULL DEFAULT false,
    voided               boolean NOT NULL DEFAULT false,
    refunded             boolean NOT NULL DEFAULT false,
    paynowtype           character varying(3) NOT NULL DEFAULT '1.0',
    transactionhistoryid character varying(60) NOT NULL DEFAULT '',
    expirydate           date,
    paymentdate          date,
    surchargefee         numeric(14,2) NOT NULL DEFAULT 0
);

-- Gateway 1.0 recurring payment schedules (amounts in dollars) and their collected payments (cents).
CREATE TABLE IF NOT EXISTS recurringpaymentschedules (
    uniqueidentifier                  serial PRIMARY KEY,
    identifier                        character varying(60) NOT NULL,
    matternumber                      character varying(20),
    schedulestartdate                 timestamp,
    lastpaymentdate                   timestamp,
    numberofpayments                  integer NOT NULL DEFAULT 0,
    totalamount                       numeric(14,2) NOT NULL DEFAULT 0,
    paymentamount                     numeric(14,2) NOT NULL DEFAULT 0,
    scheduletype                      integer NOT NULL DEFAULT 0,
    dayofweek                         integer NOT NULL DEFAULT 0,
    dayofmonth                        integer NOT NULL DEFAULT 0,
    issemimonthlypayonlastdayofmonth  boolean NOT NULL DEFAULT false,
    month                             integer NOT NULL DEFAULT 0,
    paymentmethodid                   character varying(60),
    payerid                           character varying(60),
    merchantprofileid                 integer NOT NULL DEFAULT 0,
    merchantid                        integer NOT NULL DEFAULT 0,
    currencycode                      character varying(10),
    emailaddress                      character varying(254),
    firmcontactinitials               character varying(10),
    firmcontactname                   character varying(60),
    status                            integer NOT NULL DEFAULT 0,
    createdby                         character varying(20),
    createddate                       timestamp,
    modifiedby                        character varying(20),
    modifieddate                      timestamp
);

CREATE TABLE IF NOT EXISTS recurringpayments (
    pk                   serial PRIMARY KEY,
    scheduleidentifier   character varying(60),
    paymentmethodid      character varying(60),
    scheduledpaymentdate timestamp,
    paymentdate          timestamp,
    paymentamount        numeric(14,2) NOT NULL DEFAULT 0,
    transactionhistoryid character varying(60) NOT NULL
);

-- Postings the service books for the accounting side: client payments (operating) and trust deposits.
CREATE TABLE IF NOT EXISTS post_client_payments (
    pk                   serial PRIMARY KEY,
    paymentdate          date,
    depositglaccount     character varying(20),
    paymentamount        numeric(14,2) NOT NULL DEFAULT 0,
    paymentonaccount     boolean NOT NULL DEFAULT true,
    timekeeper           character varying(10),
    timekeeperamount     numeric(14,2) NOT NULL DEFAULT 0,
    clientnumber         character varying(20),
    matternumber         character varying(20),
    description          character varying(254),
    transactionhistoryid character varying(60),
    surchargefee         numeric(14,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS post_trust_deposits (
    pk                   serial PRIMARY KEY,
    date                 date,
    amount               numeric(14,2) NOT NULL DEFAULT 0,
    description          character varying(254),
    accountnumber        character varying(20),
    clientnumber         character varying(20),
    matternumber         character varying(20),
    feecostindicator     character varying(1),
    apxtransactionid     character varying(60),
    transactionhistoryid character varying(60),
    usecc                character varying(1),
    postingstatus        character varying(10),
    ccchargestatus       character varying(10)
);

-- Card transactions (2.0 recurring payments are recorded here beside their posting).
CREATE TABLE IF NOT EXISTS ccdetail (
    pk               serial PRIMARY KEY,
    date             date,
    charge_amount    numeric(14,2) NOT NULL DEFAULT 0,
    matternumber     character varying(20),
    glaccountnumber  character varying(20),
    apxtransactionid character varying(60),
    paymentmethodid  character varying(60),
    chargetype       character varying(10),
    responsecode     integer NOT NULL DEFAULT 0,
    responsecodetext character varying(254),
    invoicenumber    integer NOT NULL DEFAULT 0,
    orderid          character varying(60),
    "timestamp"      character varying(30),
    avscode          character varying(10),
    errorstring      character varying(254),
    referenceid      character varying(60),
    ccprocessor      integer NOT NULL DEFAULT 0
);
