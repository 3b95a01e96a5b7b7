-- Company-database tables that the payment service (APX_Service) reads and writes, in their
-- plainest working form; lawsysini comes from LorraTia.DataAccessLayer/sql/tables.sql (section
-- 'APXService', keys as in 001's LawsysiniKeys). Load 013's tables.sql first, then this file.
-- The service also reads system_setup and writes post_client_payments and ccdetail: those are in 013's
-- tables.sql. The columns here follow the models (001 APX_Service.Core.Models) in lower case.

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

-- Trust deposits the service books for the accounting side (client payments: 013's post_client_payments).
CREATE TABLE IF NOT EXISTS post_trust_deposits (
    unique_identifier      bigserial PRIMARY KEY,
    date                   timestamp,
    amount                 numeric(12,2) NOT NULL DEFAULT 0,
    description            character varying(254),
    account_number         character varying(20),
    client_number          character varying(20),
    matter_number          character varying(20),
    fee_cost_indicator     character varying(1),
    apx_transaction_id     character varying(60),
    transaction_history_id character varying(60),
    usecc                  character varying(1),
    posting_status         character varying(10),
    cc_charge_status       character varying(10)
);
