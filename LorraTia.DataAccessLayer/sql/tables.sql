-- Company database: the tables that 013's TableMap names, in their plainest working form.
-- One schema per company (ConnectionInfo.connectionSchema). Load this file with that schema first
-- on the search_path (the connection string carries "Search Path=<schema>"), e.g.
--   CREATE SCHEMA firm1; SET search_path TO firm1;  \i tables.sql  \i functions.sql
-- Columns are taken from the model maps (018); later parts add their tables and columns here.

-- System record: the UID prefix (MYUDN) and the counters that Commands.Common.InsertAbacusDBAndSetUid
-- advances (one per table family: U_ID1 law1, U_ID2 law2, U_ID3 law3, U_ID4 lawnotes, U_ID7 lawcodes,
-- U_ID9 law9, U_ID18 lawdocs, U_ID26 lawemail; CASENOCOUNTER matter numbers). Exactly one row.
CREATE TABLE IF NOT EXISTS lawsys (
    pk            bigserial PRIMARY KEY,
    myudn         character varying(5) NOT NULL DEFAULT '',
    casenocounter bigint NOT NULL DEFAULT 0,
    u_id1         bigint NOT NULL DEFAULT 0,
    u_id2         bigint NOT NULL DEFAULT 0,
    u_id3         bigint NOT NULL DEFAULT 0,
    u_id4         bigint NOT NULL DEFAULT 0,
    u_id7         bigint NOT NULL DEFAULT 0,
    u_id9         bigint NOT NULL DEFAULT 0,
    u_id18        bigint NOT NULL DEFAULT 0,
    u_id26        bigint NOT NULL DEFAULT 0,
    -- Company settings every REST API request reads (018 LawSysModelMap).
    timezone      character varying(40) NOT NULL DEFAULT '',
    dateformat    character varying(20) NOT NULL DEFAULT '',
    mobileaxs     boolean NOT NULL DEFAULT false,
    cpaxs         boolean NOT NULL DEFAULT false,
    roundstyle    integer NOT NULL DEFAULT 0,
    docservice    integer NOT NULL DEFAULT 0,
    version       character varying(20) NOT NULL DEFAULT '',
    forceout      character varying(20) NOT NULL DEFAULT ''
);

-- Contacts (model "Contact", alias NAMES).
CREATE TABLE IF NOT EXISTS law1 (
    pk         bigserial PRIMARY KEY,
    u_id       character varying(10) NOT NULL DEFAULT '',
    id         character varying(20) NOT NULL DEFAULT '',
    last       character varying(60) NOT NULL DEFAULT '',
    first      character varying(40) NOT NULL DEFAULT '',
    open       date,
    class      character varying(10) NOT NULL DEFAULT '',
    label1     character varying(60) NOT NULL DEFAULT '',
    label2     character varying(60) NOT NULL DEFAULT '',
    label3     character varying(60) NOT NULL DEFAULT '',
    label4     character varying(60) NOT NULL DEFAULT '',
    city       character varying(40) NOT NULL DEFAULT '',
    state      character varying(20) NOT NULL DEFAULT '',
    zip        character varying(10) NOT NULL DEFAULT '',
    email      character varying(100) NOT NULL DEFAULT '',
    dayphone   character varying(25) NOT NULL DEFAULT '',
    evephone   character varying(25) NOT NULL DEFAULT '',
    phone3     character varying(25) NOT NULL DEFAULT '',
    phone4     character varying(25) NOT NULL DEFAULT '',
    attorney   character varying(10) NOT NULL DEFAULT '',
    vendor_rec boolean NOT NULL DEFAULT false,
    time_stamp character varying(30) NOT NULL DEFAULT '',
    dear       character varying(60) NOT NULL DEFAULT '',
    referredby character varying(60) NOT NULL DEFAULT '',
    entry      timestamp,
    ratelevel  integer NOT NULL DEFAULT 0,
    sendremind integer NOT NULL DEFAULT 0,
    operator   character varying(10) NOT NULL DEFAULT '',
    axs        character varying(254) NOT NULL DEFAULT '',
    prvtaxs    boolean NOT NULL DEFAULT false,
    active     boolean NOT NULL DEFAULT true,
    cpshare    boolean NOT NULL DEFAULT false
);

-- Events (model "Event", alias EVENTS).
CREATE TABLE IF NOT EXISTS law2 (
    pk         bigserial PRIMARY KEY,
    u_id       character varying(10) NOT NULL DEFAULT '',
    what       character varying(254) NOT NULL DEFAULT '',
    casenum    character varying(20) NOT NULL DEFAULT '',
    id         character varying(20) NOT NULL DEFAULT '',
    who        character varying(10) NOT NULL DEFAULT '',
    abwhere    character varying(10) NOT NULL DEFAULT '',
    abwhen     timestamp,
    duration   numeric(10,2) NOT NULL DEFAULT 0,
    time       character varying(10) NOT NULL DEFAULT '',
    note       text NOT NULL DEFAULT '',
    u_id1      character varying(10) NOT NULL DEFAULT '',
    u_id3      character varying(10) NOT NULL DEFAULT '',
    priority   character varying(10) NOT NULL DEFAULT '',
    type       character varying(10) NOT NULL DEFAULT '',
    status     character varying(10) NOT NULL DEFAULT '',
    remind1    integer NOT NULL DEFAULT 0,
    remind2    integer NOT NULL DEFAULT 0,
    parent     bigint NOT NULL DEFAULT 0,
    eventno    bigint NOT NULL DEFAULT 0,
    prvtaxs    boolean NOT NULL DEFAULT false,
    axs        character varying(254) NOT NULL DEFAULT '',
    alarmmins  integer NOT NULL DEFAULT 0,
    time_stamp character varying(30) NOT NULL DEFAULT '',
    sndnamerem integer NOT NULL DEFAULT 0,
    banner     integer NOT NULL DEFAULT 0,
    operator   character varying(10) NOT NULL DEFAULT '',
    entry      timestamp,
    rno        bigint NOT NULL DEFAULT 0,
    ewaxs      character varying(254) NOT NULL DEFAULT '',
    cpshare    boolean NOT NULL DEFAULT false,
    billstatus character varying(10) NOT NULL DEFAULT '',
    rule       character varying(60) NOT NULL DEFAULT ''
);

-- Matters (model "Matter", alias MATTERS; can have sister tables law3_abN).
CREATE TABLE IF NOT EXISTS law3 (
    pk         bigserial PRIMARY KEY,
    u_id       character varying(10) NOT NULL DEFAULT '',
    matter     character varying(254) NOT NULL DEFAULT '',
    casenum    character varying(20) NOT NULL DEFAULT '',
    attorney   character varying(10) NOT NULL DEFAULT '',
    casecode   character varying(10) NOT NULL DEFAULT '',
    crtcasenum character varying(40) NOT NULL DEFAULT '',
    court      character varying(10) NOT NULL DEFAULT '',
    opened     date,
    closed     date,
    bill_rec   boolean NOT NULL DEFAULT false,
    time_stamp character varying(30) NOT NULL DEFAULT '',
    cpshare    boolean NOT NULL DEFAULT false,
    entry      timestamp,
    prvtaxs    boolean NOT NULL DEFAULT false,
    axs        character varying(254) NOT NULL DEFAULT '',
    ewaxs      character varying(254) NOT NULL DEFAULT '',
    operator   character varying(10) NOT NULL DEFAULT '',
    uc1        character varying(60) NOT NULL DEFAULT '',
    uc2        character varying(60) NOT NULL DEFAULT '',
    uc3        character varying(60) NOT NULL DEFAULT '',
    ud1        date
);

-- First sister table of law3 (firm-defined matter fields): pk_ab1 its key, fk_ab1 = law3.pk.
CREATE TABLE IF NOT EXISTS law3_ab1 (
    pk_ab1   bigserial PRIMARY KEY,
    fk_ab1   bigint NOT NULL REFERENCES law3 (pk) ON DELETE CASCADE,
    docket   character varying(40) NOT NULL DEFAULT ''
);

-- Matter-to-contact cross references (model "MatterToContactxRef", alias XREF).
CREATE TABLE IF NOT EXISTS law9 (
    pk       bigserial PRIMARY KEY,
    u_id     character varying(10) NOT NULL DEFAULT '',
    id       character varying(20) NOT NULL DEFAULT '',
    casenum  character varying(20) NOT NULL DEFAULT '',
    type     character varying(10) NOT NULL DEFAULT '',
    matter   character varying(254) NOT NULL DEFAULT '',
    last     character varying(60) NOT NULL DEFAULT '',
    descript character varying(254) NOT NULL DEFAULT '',
    u_id1    character varying(10) NOT NULL DEFAULT '',
    u_id3    character varying(10) NOT NULL DEFAULT '',
    cpshare  boolean NOT NULL DEFAULT false,
    entry    timestamp,
    operator character varying(10) NOT NULL DEFAULT ''
);

-- Code lists (model "LawCode", alias LAWCODE), joined by codetype + code.
CREATE TABLE IF NOT EXISTS lawcodes (
    pk         bigserial PRIMARY KEY,
    u_id       character varying(10) NOT NULL DEFAULT '',
    code       character varying(10) NOT NULL DEFAULT '',
    descript   character varying(254) NOT NULL DEFAULT '',
    codetype   character varying(20) NOT NULL DEFAULT '',
    color      integer NOT NULL DEFAULT 0,
    time_stamp character varying(30) NOT NULL DEFAULT ''
);

-- ---------------------------------------------------------------------------------------------
-- Mail/calendar sync service (007): the columns and tables it reads and writes.
-- 007 maps rows onto its models by reflection without conversion, so the counters and numbers it
-- models as decimal are numeric here (013 reads these as text and parses them, so both fit).
ALTER TABLE lawsys
    ALTER COLUMN u_id1 TYPE numeric, ALTER COLUMN u_id2 TYPE numeric, ALTER COLUMN u_id3 TYPE numeric,
    ALTER COLUMN u_id4 TYPE numeric, ALTER COLUMN u_id7 TYPE numeric, ALTER COLUMN u_id9 TYPE numeric,
    ADD COLUMN IF NOT EXISTS u_id6      numeric NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS u_id8      numeric NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS recordno   numeric NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS version    character varying(20) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS dateformat character varying(20) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS timezone   character varying(100) NOT NULL DEFAULT '';

-- 007 pages through law1 and law2 reading pk as a 4-byte integer.
ALTER TABLE law1
    ALTER COLUMN pk TYPE integer,
    ALTER COLUMN ratelevel TYPE numeric, ALTER COLUMN sendremind TYPE numeric,
    ADD COLUMN IF NOT EXISTS ph_control  character varying(10) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS emailwork   character varying(100) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS company     character varying(60) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS otherphone1 character varying(25) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS otherphone2 character varying(25) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS worklabel1  character varying(60) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS worklabel2  character varying(60) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS worklabel3  character varying(60) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS worklabel4  character varying(60) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS workcity    character varying(40) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS workzip     character varying(10) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS workstate   character varying(20) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS driverslic  character varying(30) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS agespouse   character varying(30) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS prenup      boolean NOT NULL DEFAULT false,
    ADD COLUMN IF NOT EXISTS akey0       character varying(30) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS akey1       character varying(30) NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS akey2       character varying(30) NOT NULL DEFAULT '';

ALTER TABLE law2
    ALTER COLUMN pk TYPE integer,
    ALTER COLUMN remind1 TYPE numeric, ALTER COLUMN remind2 TYPE numeric, ALTER COLUMN parent TYPE numeric,
    ALTER COLUMN eventno TYPE numeric, ALTER COLUMN rno TYPE numeric, ALTER COLUMN alarmmins TYPE numeric,
    ALTER COLUMN sndnamerem TYPE numeric, ALTER COLUMN banner TYPE numeric,
    ADD COLUMN IF NOT EXISTS archivrule character varying(10) NOT NULL DEFAULT '';

ALTER TABLE lawcodes ALTER COLUMN color TYPE numeric;

-- Settings by section and key (SyncExch365/Enabled, SyncExch365/ServerIDs, OLSync/..., ExSync/LogLevel).
CREATE TABLE IF NOT EXISTS lawsysini (
    pk      serial PRIMARY KEY,
    section character varying(40) NOT NULL DEFAULT '',
    key     character varying(40) NOT NULL DEFAULT '',
    comment character varying(254) NOT NULL DEFAULT '',
    value   character varying(254),
    data    text
);

-- Users; syncmode 2 = synchronised with a mailbox. The key is read as a 4-byte integer.
CREATE TABLE IF NOT EXISTS lawusers (
    pk        serial PRIMARY KEY,
    operator  character varying(10) NOT NULL DEFAULT '',
    emailaddr character varying(100) NOT NULL DEFAULT '',
    syncmode  integer NOT NULL DEFAULT 0
);

-- Ethical wall settings (config: hex-encrypted JSON).
CREATE TABLE IF NOT EXISTS lawews (
    pk      bigserial PRIMARY KEY,
    mode    smallint,
    config  text NOT NULL DEFAULT '',
    enabled boolean
);

-- Per-user JSON settings and checkpoints (name SyncExch365 / SyncExch365Status).
CREATE TABLE IF NOT EXISTS lawpersist (
    pk       bigserial PRIMARY KEY,
    name     character varying(40) NOT NULL DEFAULT '',
    operator character varying(10) NOT NULL DEFAULT '',
    json     text NOT NULL DEFAULT '',
    note     text NOT NULL DEFAULT ''
);

-- Field dictionary (phone pictures).
CREATE TABLE IF NOT EXISTS lawdict (
    pk         bigserial PRIMARY KEY,
    dbf_alias  character varying(10) NOT NULL DEFAULT '',
    field_name character varying(20) NOT NULL DEFAULT '',
    field_type character varying(1) NOT NULL DEFAULT '',
    field_len  numeric NOT NULL DEFAULT 0,
    field_dec  numeric NOT NULL DEFAULT 0,
    display    character varying(60) NOT NULL DEFAULT '',
    descript   character varying(254) NOT NULL DEFAULT '',
    picture    character varying(60) NOT NULL DEFAULT '',
    valid      character varying(254) NOT NULL DEFAULT '',
    listbox    character varying(254) NOT NULL DEFAULT '',
    reader     character varying(60) NOT NULL DEFAULT '',
    field_num  numeric NOT NULL DEFAULT 0,
    axs        character varying(254) NOT NULL DEFAULT ''
);

-- The firm's custom tables (018 LawDictCustomTable, table map "LawDictCustomTable"): one row per table,
-- found by tabtext; filename is its table, filealias its lawdict alias. A custom table's alias starts
-- with "_" and its lawdict rows list every column the custom-table routes name (PK, ID, U_ID1, CASENUM,
-- U_ID3, OPERATOR, ENTRY, USERSCREEN and the firm's own), which it holds with pk as its key.
CREATE TABLE IF NOT EXISTS lawextra (
    pk        bigserial PRIMARY KEY,
    filedesc  character varying(60) NOT NULL DEFAULT '',
    display   character varying(60) NOT NULL DEFAULT '',
    filename  character varying(60) NOT NULL DEFAULT '',
    filealias character varying(10) NOT NULL DEFAULT '',
    tabtext   character varying(60) NOT NULL DEFAULT '',
    hinttext  character varying(254) NOT NULL DEFAULT ''
);

-- Groups of "who" codes.
CREATE TABLE IF NOT EXISTS lawgroup (
    pk       bigserial PRIMARY KEY,
    u_id     character varying(10) NOT NULL DEFAULT '',
    who      character varying(10) NOT NULL DEFAULT '',
    abgroup  character varying(10) NOT NULL DEFAULT '',
    operator character varying(10) NOT NULL DEFAULT '',
    entry    timestamp
);

-- Cross references to outside items (app ES, dbf_alias E: meeting ICalUid tails).
CREATE TABLE IF NOT EXISTS lawlinks (
    pk        bigserial PRIMARY KEY,
    app       character varying(10) NOT NULL DEFAULT '',
    dbf_alias character varying(10) NOT NULL DEFAULT '',
    rno       character varying(40) NOT NULL DEFAULT '',
    id        character varying(40) NOT NULL DEFAULT ''
);

-- Notes.
CREATE TABLE IF NOT EXISTS lawnotes (
    pk         bigserial PRIMARY KEY,
    u_id       character varying(10) NOT NULL DEFAULT '',
    abwhen     timestamp,
    time       character varying(10) NOT NULL DEFAULT '',
    minutes    numeric NOT NULL DEFAULT 0,
    id         character varying(20) NOT NULL DEFAULT '',
    casenum    character varying(20) NOT NULL DEFAULT '',
    operator   character varying(10) NOT NULL DEFAULT '',
    type       character varying(10) NOT NULL DEFAULT '',
    note       text NOT NULL DEFAULT '',
    billstatus character varying(10) NOT NULL DEFAULT '',
    axs        character varying(254) NOT NULL DEFAULT '',
    phone      character varying(25) NOT NULL DEFAULT '',
    result     character varying(60) NOT NULL DEFAULT '',
    u_id1      character varying(10) NOT NULL DEFAULT '',
    u_id3      character varying(10) NOT NULL DEFAULT '',
    prvtaxs    boolean,
    time_stamp character varying(30) NOT NULL DEFAULT '',
    duration   numeric,
    ewaxs      character varying(254) NOT NULL DEFAULT '',
    cpshare    boolean
);

-- Saved queries (filters pasted into WHERE clauses).
CREATE TABLE IF NOT EXISTS lawquery (
    pk        bigserial PRIMARY KEY,
    dbf_alias character varying(10) NOT NULL DEFAULT '',
    id        character varying(20) NOT NULL DEFAULT '',
    sqlstring text NOT NULL DEFAULT '',
    -- User query restrictions as 018 QueryRestrictionModelMap reads them.
    u_id      character varying(10) NOT NULL DEFAULT '',
    string    text NOT NULL DEFAULT '',
    descript  character varying(60) NOT NULL DEFAULT ''
);

-- Record <-> mailbox item id map per operator and mailbox.
CREATE TABLE IF NOT EXISTS lawgraph (
    pk         bigserial PRIMARY KEY,
    "table"    character varying(10) NOT NULL DEFAULT '',
    u_id       character varying(10) NOT NULL DEFAULT '',
    operator   character varying(10) NOT NULL DEFAULT '',
    emailaddr  character varying(100) NOT NULL DEFAULT '',
    exid       text NOT NULL DEFAULT '',
    time_stamp character varying(30) NOT NULL DEFAULT '',
    lastmod    timestamp,
    type       character varying(1) NOT NULL DEFAULT ''
);

-- Audit trail of changes (action 'D' = deleted; data holds the record).
CREATE TABLE IF NOT EXISTS lawaudittrail (
    pk           bigserial PRIMARY KEY,
    u_id         character varying(10) NOT NULL DEFAULT '',
    data         text NOT NULL DEFAULT '',
    tablename    character varying(20) NOT NULL DEFAULT '',
    action       character varying(1) NOT NULL DEFAULT '',
    modifieddate timestamp NOT NULL DEFAULT now(),
    -- who changed it, and the contact/matter of the record (018 AuditTrailLawModel, the delta reads)
    modifiedbyapplication character varying(60) NOT NULL DEFAULT '',
    modifiedby            character varying(60) NOT NULL DEFAULT '',
    modifiedbyusermachine character varying(60) NOT NULL DEFAULT '',
    modifiedbyipaddress   character varying(45) NOT NULL DEFAULT '',
    u_id1                 character varying(10) NOT NULL DEFAULT '',
    u_id3                 character varying(10) NOT NULL DEFAULT '',
    fk                    bigint
);

-- ---------------------------------------------------------------------------------------------
-- Domain services (018): postal codes (model "Zip", alias ZIP).
CREATE TABLE IF NOT EXISTS zipcodes (
    pk      bigserial PRIMARY KEY,
    zipcode character varying(10) NOT NULL DEFAULT '',
    city    character varying(40) NOT NULL DEFAULT '',
    state   character varying(20) NOT NULL DEFAULT ''
);

-- ---------------------------------------------------------------------------------------------
-- Sign-in (016 through 018; UserModelMap): the web-user columns of lawusers, client-portal users, and the
-- application/system options (e.g. SYSTEM / Main / CustomerID).
ALTER TABLE lawusers
  ADD COLUMN IF NOT EXISTS webuserid character varying(100) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS webpword character varying(100) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS webqryid1 character varying(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS webqryid2 character varying(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS webqryid3 character varying(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS webenabled boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS webprofile character varying(40) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS active boolean NOT NULL DEFAULT true,
  ADD COLUMN IF NOT EXISTS username character varying(60) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS firstname character varying(40) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS lastname character varying(40) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS passfailcount integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS webremotewipe boolean NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS lawworkstationoptions (
    uniqueidentifier bigserial PRIMARY KEY,
    userid      character varying(10) NOT NULL DEFAULT '',
    application character varying(40) NOT NULL DEFAULT '',
    section     character varying(40) NOT NULL DEFAULT '',
    name        character varying(40) NOT NULL DEFAULT '',
    value       character varying(254) NOT NULL DEFAULT '',
    data        text NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS lawportalusers (
    pk            serial PRIMARY KEY,
    u_id1         character varying(20) NOT NULL DEFAULT '',
    id            character varying(100) NOT NULL DEFAULT '',
    first         character varying(40) NOT NULL DEFAULT '',
    last          character varying(40) NOT NULL DEFAULT '',
    email         character varying(100) NOT NULL DEFAULT '',
    access        character varying(10) NOT NULL DEFAULT '',
    passfailcount integer NOT NULL DEFAULT 0
);

-- ---------------------------------------------------------------------------------------------
-- Accounting functions (025): client payments from the portal.
-- The order in which a payment settles an invoice's buckets (seeded by AMClass.CheckPymtOrder).
CREATE TABLE IF NOT EXISTS payment_distribution_order (
    pk      bigserial PRIMARY KEY,
    pymtfor character varying(20) NOT NULL DEFAULT '',
    aborder integer NOT NULL DEFAULT 0
);

-- Last control numbers used (one row).
CREATE TABLE IF NOT EXISTS financial_control_file (
    last_client_payment_control_number_used integer NOT NULL DEFAULT 0
);

-- Default accounts (one row).
CREATE TABLE IF NOT EXISTS automatic_account_setup (
    default_operating character varying(20) NOT NULL DEFAULT ''
);

-- Invoices with an unpaid balance: the buckets, and the fee split over up to ten timekeepers.
CREATE TABLE IF NOT EXISTS unpaid_invoice (
    invoice_number      integer PRIMARY KEY,
    matter_number       character varying(20) NOT NULL DEFAULT '',
    client_number       character varying(20) NOT NULL DEFAULT '',
    bill_date           date,
    prior_balance       numeric(12,2) NOT NULL DEFAULT 0,
    fees_unpaid         numeric(12,2) NOT NULL DEFAULT 0,
    retainer_unpaid     numeric(12,2) NOT NULL DEFAULT 0,
    hard_costs_unpaid   numeric(12,2) NOT NULL DEFAULT 0,
    soft_costs_unpaid   numeric(12,2) NOT NULL DEFAULT 0,
    taxes_unpaid        numeric(12,2) NOT NULL DEFAULT 0,
    late_charges_unpaid numeric(12,2) NOT NULL DEFAULT 0,
    scheduled_flat_fee_unpaid numeric(12,2) NOT NULL DEFAULT 0,
    timekeeper_1    character varying(10) NOT NULL DEFAULT '',
    timekeeper_2    character varying(10) NOT NULL DEFAULT '',
    timekeeper_3    character varying(10) NOT NULL DEFAULT '',
    timekeeper_4    character varying(10) NOT NULL DEFAULT '',
    timekeeper_5    character varying(10) NOT NULL DEFAULT '',
    timekeeper_6    character varying(10) NOT NULL DEFAULT '',
    timekeeper_7    character varying(10) NOT NULL DEFAULT '',
    timekeeper_8    character varying(10) NOT NULL DEFAULT '',
    timekeeper_9    character varying(10) NOT NULL DEFAULT '',
    timekeeper_10    character varying(10) NOT NULL DEFAULT '',
    unpaid_amount_1 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_2 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_3 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_4 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_5 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_6 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_7 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_8 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_9 numeric(12,2) NOT NULL DEFAULT 0,
    unpaid_amount_10 numeric(12,2) NOT NULL DEFAULT 0
);

-- Client payments waiting to be posted (one row per invoice paid).
CREATE TABLE IF NOT EXISTS post_client_payments (
    unique_identifier        bigserial PRIMARY KEY,
    payment_date             timestamp,
    deposit_gl_account       character varying(20) NOT NULL DEFAULT '',
    invoice_number           integer NOT NULL DEFAULT 0,
    client_number            character varying(20) NOT NULL DEFAULT '',
    matter_number            character varying(20) NOT NULL DEFAULT '',
    description              character varying(60) NOT NULL DEFAULT '',
    usecc                    character varying(1) NOT NULL DEFAULT '',
    payment_on_account       boolean NOT NULL DEFAULT false,
    vattype                  integer NOT NULL DEFAULT 0,
    scheduled_flat_fee_paid  numeric(12,2) NOT NULL DEFAULT 0,
    trust_control_number     integer NOT NULL DEFAULT 0,
    trust_retainer_paid      numeric(12,2) NOT NULL DEFAULT 0,
    review                   character varying(1) NOT NULL DEFAULT '',
    control_number           integer NOT NULL DEFAULT 0,
    prior_balance_on_invoice numeric(12,2) NOT NULL DEFAULT 0,
    adjustpboninvoices       boolean NOT NULL DEFAULT false,
    prior_balance_paid       numeric(12,2) NOT NULL DEFAULT 0,
    fees_paid                numeric(12,2) NOT NULL DEFAULT 0,
    retainer_paid            numeric(12,2) NOT NULL DEFAULT 0,
    hard_costs_paid          numeric(12,2) NOT NULL DEFAULT 0,
    soft_costs_paid          numeric(12,2) NOT NULL DEFAULT 0,
    taxes_paid               numeric(12,2) NOT NULL DEFAULT 0,
    late_charges_paid        numeric(12,2) NOT NULL DEFAULT 0,
    fee_dist_atty_1 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_2 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_3 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_4 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_5 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_6 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_7 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_8 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_9 character varying(10) NOT NULL DEFAULT '',
    fee_dist_atty_10 character varying(10) NOT NULL DEFAULT '',
    fee_amount_1    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_2    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_3    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_4    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_5    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_6    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_7    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_8    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_9    numeric(12,2) NOT NULL DEFAULT 0,
    fee_amount_10    numeric(12,2) NOT NULL DEFAULT 0,
    apx_transaction_id       character varying(60) NOT NULL DEFAULT '',
    cc_surcharge             numeric(12,2) NOT NULL DEFAULT 0
);

-- Receipts posted to a matter's invoices (025 GetUnpaidInvoices; matterarbalanceforcp).
CREATE TABLE IF NOT EXISTS cash_receipts (
    pk             bigserial PRIMARY KEY,
    matter_number  character varying(20) NOT NULL DEFAULT '',
    invoice_number integer NOT NULL DEFAULT 0,
    date           date,
    amount         numeric(12,2) NOT NULL DEFAULT 0
);

-- Accounting functions (025): card payments. The firm's setup (one row; the gateway URLs and
-- secrets are stored encrypted with the setting salt01), the clients' cards, the card transactions.
CREATE TABLE IF NOT EXISTS system_setup (
    pk                    bigserial PRIMARY KEY,
    company_name          character varying(60) NOT NULL DEFAULT '',
    address_1             character varying(60) NOT NULL DEFAULT '',
    address_2             character varying(60) NOT NULL DEFAULT '',
    city                  character varying(40) NOT NULL DEFAULT '',
    state                 character varying(20) NOT NULL DEFAULT '',
    zip                   character varying(10) NOT NULL DEFAULT '',
    phone_number          character varying(25) NOT NULL DEFAULT '',
    billing_email_address character varying(100) NOT NULL DEFAULT '',
    cpid1                 character varying(40) NOT NULL DEFAULT '',
    cpid2                 character varying(40) NOT NULL DEFAULT '',
    ccprovider            integer NOT NULL DEFAULT 0,
    transfer_cc_surcharge boolean NOT NULL DEFAULT false,
    region                character varying(10) NOT NULL DEFAULT '',
    apx_status            integer NOT NULL DEFAULT 0,
    apxurl                text NOT NULL DEFAULT '',
    apx_merchant_id       character varying(60) NOT NULL DEFAULT '',
    apx_application_id    text NOT NULL DEFAULT '',
    apxn_status           integer NOT NULL DEFAULT 0,
    apxnurl               text NOT NULL DEFAULT '',
    apxn_merchant_id      character varying(60) NOT NULL DEFAULT '',
    apx_token_cp          text NOT NULL DEFAULT '',
    lastapxtokencpdate    timestamp,
    -- read by the payment service (019) too
    operatingdepositaccount      character varying(20) NOT NULL DEFAULT '',
    trustdepositaccount          character varying(20) NOT NULL DEFAULT '',
    paynowenabled                boolean NOT NULL DEFAULT false,
    apx_merchant_trust_id        character varying(60) NOT NULL DEFAULT '',
    apx_operating_account_number character varying(60) NOT NULL DEFAULT '',
    apx_trust_account_number     character varying(60) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ccinfo (
    unique_identifier  serial PRIMARY KEY,
    client_number      character varying(20) NOT NULL DEFAULT '',
    account_number     character varying(30) NOT NULL DEFAULT '',
    account_type       character varying(30) NOT NULL DEFAULT '',
    expiration_month   integer NOT NULL DEFAULT 0,
    expiration_year    integer NOT NULL DEFAULT 0,
    cardholder_name    text NOT NULL DEFAULT '',
    ccprocessor        integer NOT NULL DEFAULT 0,
    apx_account_number character varying(60) NOT NULL DEFAULT '',
    apx_payer_id       character varying(60) NOT NULL DEFAULT '',
    primary_or_secondary character varying(1) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ccdetail (
    unique_identifier  bigserial PRIMARY KEY,
    client_number      character varying(20) NOT NULL DEFAULT '',
    matter_number      character varying(20) NOT NULL DEFAULT '',
    account_number     character varying(30) NOT NULL DEFAULT '',
    date               timestamp,
    charge_amount      numeric(12,2) NOT NULL DEFAULT 0,
    charge_type        character varying(10) NOT NULL DEFAULT '',
    response_code      integer NOT NULL DEFAULT 0,
    response_code_text text NOT NULL DEFAULT '',
    apx_transaction_id character varying(60) NOT NULL DEFAULT '',
    gl_account_number  character varying(20) NOT NULL DEFAULT '',
    invoice_number     character varying(20) NOT NULL DEFAULT '',
    reference_id       character varying(60) NOT NULL DEFAULT '',
    ccprocessor        integer NOT NULL DEFAULT 0,
    apx_account_number character varying(60) NOT NULL DEFAULT ''
);

-- ---------------------------------------------------------------------------------------------
-- Domain services (018): the tables of the other entities, columns from their model maps.
-- Time tickets (model "TimeTicket", alias TIMETICKET) and the inactive ones (same columns).
CREATE TABLE IF NOT EXISTS time_tickets (
    unique_identifier    bigserial PRIMARY KEY,
    ticket_number        integer NOT NULL DEFAULT 0,
    timekeeper           character varying(254) NOT NULL DEFAULT '',
    date                 timestamp,
    hours                character varying(254) NOT NULL DEFAULT '',
    type                 character varying(254) NOT NULL DEFAULT '',
    task_code            character varying(254) NOT NULL DEFAULT '',
    billing_status       character varying(254) NOT NULL DEFAULT '',
    tax_status           character varying(254) NOT NULL DEFAULT '',
    invoice_number       integer NOT NULL DEFAULT 0,
    flat_rate_amount     numeric NOT NULL DEFAULT 0,
    text                 text NOT NULL DEFAULT '',
    on_hold              boolean NOT NULL DEFAULT false,
    nonbillable_hours    character varying(254) NOT NULL DEFAULT '',
    activity_code        character varying(254) NOT NULL DEFAULT '',
    client_number        character varying(254) NOT NULL DEFAULT '',
    matter_number        character varying(254) NOT NULL DEFAULT '',
    abdb_uid             character varying(254) NOT NULL DEFAULT '',
    master_matter_number character varying(254) NOT NULL DEFAULT '',
    transid              numeric NOT NULL DEFAULT 0,
    utcmodifieddate      timestamp,
    utccreateddate       timestamp
);

CREATE TABLE IF NOT EXISTS inactive_time_tickets (
    unique_identifier    bigserial PRIMARY KEY,
    ticket_number        integer NOT NULL DEFAULT 0,
    timekeeper           character varying(254) NOT NULL DEFAULT '',
    date                 timestamp,
    hours                character varying(254) NOT NULL DEFAULT '',
    type                 character varying(254) NOT NULL DEFAULT '',
    task_code            character varying(254) NOT NULL DEFAULT '',
    billing_status       character varying(254) NOT NULL DEFAULT '',
    tax_status           character varying(254) NOT NULL DEFAULT '',
    invoice_number       integer NOT NULL DEFAULT 0,
    flat_rate_amount     numeric NOT NULL DEFAULT 0,
    text                 text NOT NULL DEFAULT '',
    on_hold              boolean NOT NULL DEFAULT false,
    nonbillable_hours    character varying(254) NOT NULL DEFAULT '',
    activity_code        character varying(254) NOT NULL DEFAULT '',
    client_number        character varying(254) NOT NULL DEFAULT '',
    matter_number        character varying(254) NOT NULL DEFAULT '',
    abdb_uid             character varying(254) NOT NULL DEFAULT '',
    master_matter_number character varying(254) NOT NULL DEFAULT '',
    transid              numeric NOT NULL DEFAULT 0,
    utcmodifieddate      timestamp,
    utccreateddate       timestamp
);

CREATE TABLE IF NOT EXISTS timekeepers (
    pk                   bigserial PRIMARY KEY,
    timekeepers_initials character varying(254) NOT NULL DEFAULT '',
    first_name           character varying(254) NOT NULL DEFAULT '',
    middle_initial       character varying(254) NOT NULL DEFAULT '',
    last_name            character varying(254) NOT NULL DEFAULT '',
    inactive             boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS time_ticket_codes (
    pk                       bigserial PRIMARY KEY,
    code                     character varying(254) NOT NULL DEFAULT '',
    description              character varying(254) NOT NULL DEFAULT '',
    alpha_lookup_description character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS time_ticket_categories (
    pk               bigserial PRIMARY KEY,
    category_code    character varying(254) NOT NULL DEFAULT '',
    text             text NOT NULL DEFAULT '',
    type_of_category character varying(254) NOT NULL DEFAULT '',
    summary_level    boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS activity_codes (
    pk               bigserial PRIMARY KEY,
    activity_code    character varying(254) NOT NULL DEFAULT '',
    description      character varying(254) NOT NULL DEFAULT '',
    time_ticket_text character varying(254) NOT NULL DEFAULT '',
    task_based_code  character varying(254) NOT NULL DEFAULT '',
    rate_1           numeric NOT NULL DEFAULT 0,
    rate_2           numeric NOT NULL DEFAULT 0,
    rate_3           numeric NOT NULL DEFAULT 0,
    rate_type_1      character varying(254) NOT NULL DEFAULT '',
    rate_type_2      character varying(254) NOT NULL DEFAULT '',
    rate_type_3      character varying(254) NOT NULL DEFAULT '',
    hours_1          numeric NOT NULL DEFAULT 0,
    hours_2          numeric NOT NULL DEFAULT 0,
    hours_3          numeric NOT NULL DEFAULT 0,
    track_in_invoice boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS lawcourt (
    pk     bigserial PRIMARY KEY,
    u_id   character varying(254) NOT NULL DEFAULT '',
    id     character varying(254) NOT NULL DEFAULT '',
    name   character varying(254) NOT NULL DEFAULT '',
    county character varying(254) NOT NULL DEFAULT '',
    jdx_id character varying(254) NOT NULL DEFAULT '',
    branch character varying(254) NOT NULL DEFAULT '',
    mzip   character varying(254) NOT NULL DEFAULT '',
    szip   character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS abstats (
    userid   character varying(254) NOT NULL DEFAULT '',
    type     character varying(254) NOT NULL DEFAULT '',
    optionid character varying(254) NOT NULL DEFAULT '',
    count    bigint NOT NULL DEFAULT 0,
    pk       bigserial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS lawdocs (
    u_id       character varying(254) NOT NULL DEFAULT '',
    pk         bigserial PRIMARY KEY,
    id         character varying(254) NOT NULL DEFAULT '',
    doc_name   character varying(254) NOT NULL DEFAULT '',
    full_path  character varying(254) NOT NULL DEFAULT '',
    form_path  character varying(254) NOT NULL DEFAULT '',
    author     character varying(254) NOT NULL DEFAULT '',
    abwhen     timestamp,
    abwhere    character varying(254) NOT NULL DEFAULT '',
    casenum    character varying(254) NOT NULL DEFAULT '',
    type       character varying(254) NOT NULL DEFAULT '',
    status     character varying(254) NOT NULL DEFAULT '',
    box_number character varying(254) NOT NULL DEFAULT '',
    note       text NOT NULL DEFAULT '',
    u_id1      character varying(254) NOT NULL DEFAULT '',
    u_id3      character varying(254) NOT NULL DEFAULT '',
    duration   numeric NOT NULL DEFAULT 0,
    billstatus character varying(254) NOT NULL DEFAULT '',
    operator   character varying(254) NOT NULL DEFAULT '',
    ewaxs      character varying(254) NOT NULL DEFAULT '',
    cpshare    boolean NOT NULL DEFAULT false,
    time_stamp character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS lawemail (
    u_id       character varying(254) NOT NULL DEFAULT '',
    u_id1      character varying(254) NOT NULL DEFAULT '',
    u_id3      character varying(254) NOT NULL DEFAULT '',
    casenum    character varying(254) NOT NULL DEFAULT '',
    id         character varying(254) NOT NULL DEFAULT '',
    hostid     character varying(254) NOT NULL DEFAULT '',
    host       character varying(254) NOT NULL DEFAULT '',
    subject    character varying(254) NOT NULL DEFAULT '',
    abfrom     character varying(254) NOT NULL DEFAULT '',
    abto       character varying(254) NOT NULL DEFAULT '',
    to_extra   character varying(254) NOT NULL DEFAULT '',
    abwhen     timestamp,
    time       character varying(254) NOT NULL DEFAULT '',
    duration   numeric NOT NULL DEFAULT 0,
    cc         character varying(254) NOT NULL DEFAULT '',
    bcc        character varying(254) NOT NULL DEFAULT '',
    body       text NOT NULL DEFAULT '',
    entry      timestamp,
    operator   character varying(254) NOT NULL DEFAULT '',
    orguserid  character varying(254) NOT NULL DEFAULT '',
    billstatus character varying(254) NOT NULL DEFAULT '',
    replied    boolean NOT NULL DEFAULT false,
    forwarded  boolean NOT NULL DEFAULT false,
    prvtaxs    boolean NOT NULL DEFAULT false,
    axs        character varying(254) NOT NULL DEFAULT '',
    ewaxs      character varying(254) NOT NULL DEFAULT '',
    cpshare    boolean NOT NULL DEFAULT false,
    pk         bigserial PRIMARY KEY,
    attachment boolean NOT NULL DEFAULT false,
    note       text NOT NULL DEFAULT '',
    time_stamp character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS billing_format_codes (
    pk               bigserial PRIMARY KEY,
    code             character varying(254) NOT NULL DEFAULT '',
    time_categorized boolean NOT NULL DEFAULT false,
    code_description character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS billing_frequency_codes (
    pk               bigserial PRIMARY KEY,
    code             character varying(254) NOT NULL DEFAULT '',
    code_description character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS billing_mode_codes (
    pk               bigserial PRIMARY KEY,
    code             character varying(254) NOT NULL DEFAULT '',
    code_description character varying(254) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS billing_detail (
    pk                bigserial PRIMARY KEY,
    unique_identifier bigint NOT NULL DEFAULT 0,
    invoice_number    bigint NOT NULL DEFAULT 0,
    lawdoc_id         character varying(254) NOT NULL DEFAULT '',
    -- the bill's matter, date and billed amounts (025 GetUnpaidInvoices; matterarbalanceforcp)
    matter_number       character varying(15) NOT NULL DEFAULT '',
    date_of_bill        date,
    fees_billed         numeric(12,2) NOT NULL DEFAULT 0,
    misc_debits_billed  numeric(12,2) NOT NULL DEFAULT 0,
    misc_credits_billed numeric(12,2) NOT NULL DEFAULT 0,
    hard_costs_billed   numeric(12,2) NOT NULL DEFAULT 0,
    soft_costs_billed   numeric(12,2) NOT NULL DEFAULT 0,
    taxes_billed        numeric(12,2) NOT NULL DEFAULT 0,
    late_charges_billed numeric(12,2) NOT NULL DEFAULT 0,
    retainer_billed     numeric(12,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS audit_trail (
    pk                     bigserial PRIMARY KEY,
    user_id                character varying(254) NOT NULL DEFAULT '',
    date                   timestamp,
    activity_code          integer NOT NULL DEFAULT 0,
    table_affected         character varying(254) NOT NULL DEFAULT '',
    additional_information text NOT NULL DEFAULT '',
    before                 text NOT NULL DEFAULT '',
    after                  text NOT NULL DEFAULT '',
    area                   numeric NOT NULL DEFAULT 0
);


-- Accounting matters (joined to law3 as ACTGMATTER by 018's matter select and as MATTEREXT by its
-- matter-extension select; read by 025).
CREATE TABLE IF NOT EXISTS matters (
    pk                        bigserial PRIMARY KEY,
    matter_number             character varying(15) NOT NULL DEFAULT '',
    client_number             character varying(15) NOT NULL DEFAULT '',
    abacusid                  character varying(10) NOT NULL DEFAULT '',
    billing_format_code       character varying(254) NOT NULL DEFAULT '',
    transfer_cc_surcharge     boolean NOT NULL DEFAULT false,
    billing_mode              character varying(254) NOT NULL DEFAULT '',
    billing_frequency         character varying(254) NOT NULL DEFAULT '',
    split_billing             boolean,
    originating_timekeeper    character varying(10) NOT NULL DEFAULT '',
    assigned_timekeeper       character varying(10) NOT NULL DEFAULT '',
    non_hourly_billing_status character varying(20) NOT NULL DEFAULT '',
    minretainer               numeric NOT NULL DEFAULT 0,
    mintrustretainer          numeric NOT NULL DEFAULT 0,
    activity_rate_level       integer NOT NULL DEFAULT 0
);

-- Company setup columns that the settings and time-ticket endpoints of the REST API (029) read
-- through 018's SystemSetupModel (types from the model).
ALTER TABLE system_setup
    ADD COLUMN IF NOT EXISTS acceptcreditcards boolean,
    ADD COLUMN IF NOT EXISTS accounttoken text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS ach boolean,
    ADD COLUMN IF NOT EXISTS admin_percentage text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS allow_deletions boolean,
    ADD COLUMN IF NOT EXISTS allow_trust_overdraw boolean,
    ADD COLUMN IF NOT EXISTS allowfeediscount boolean,
    ADD COLUMN IF NOT EXISTS amex boolean,
    ADD COLUMN IF NOT EXISTS audit_trail_length integer,
    ADD COLUMN IF NOT EXISTS auto_trust_check boolean,
    ADD COLUMN IF NOT EXISTS cash_accrual text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS chargeiourl text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS clients_auto_num boolean,
    ADD COLUMN IF NOT EXISTS clients_leading_zero boolean,
    ADD COLUMN IF NOT EXISTS company_id integer,
    ADD COLUMN IF NOT EXISTS createvendorledgerforall boolean,
    ADD COLUMN IF NOT EXISTS currency_word text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS data_number text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS discover boolean,
    ADD COLUMN IF NOT EXISTS fax_number text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS federal_tax_id text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS firm_vendor_number text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS firms_e_mail_address text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS fiscaliscalendar boolean,
    ADD COLUMN IF NOT EXISTS fiscalyearenddate text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS forceactivitycodes boolean,
    ADD COLUMN IF NOT EXISTS forcedoublesidedentry boolean,
    ADD COLUMN IF NOT EXISTS forcepasswordchange boolean,
    ADD COLUMN IF NOT EXISTS forcepostingreports boolean,
    ADD COLUMN IF NOT EXISTS imaging_support boolean,
    ADD COLUMN IF NOT EXISTS interest_rate text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS last_ap_merge_date date,
    ADD COLUMN IF NOT EXISTS last_client_num_used text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS last_gl_merge_date date,
    ADD COLUMN IF NOT EXISTS last_matter_num_used text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS lawpayprivatetoken text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS lawpaypublictoken text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS lawpaytrustdepositaccount text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS lawpayurl text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS mastercard boolean,
    ADD COLUMN IF NOT EXISTS matter_auto_num boolean,
    ADD COLUMN IF NOT EXISTS matters_leading_zero boolean,
    ADD COLUMN IF NOT EXISTS operating_check_type text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS operatingachmid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS operatingccmid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS operatinglpachid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS operatinglpccid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS payroll_check_type text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS post_on_ticket_date boolean,
    ADD COLUMN IF NOT EXISTS require_logins boolean,
    ADD COLUMN IF NOT EXISTS sales_tax_on_costs text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS sales_tax_on_fees text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS salestaxlimit numeric,
    ADD COLUMN IF NOT EXISTS savebills boolean,
    ADD COLUMN IF NOT EXISTS setup_password text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS tax_table_code integer,
    ADD COLUMN IF NOT EXISTS track_client_payments_received_for_vendors boolean,
    ADD COLUMN IF NOT EXISTS trust_check_type text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS trustachmid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS trustccmid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS trustlpachid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS trustlpccid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS unique_matters boolean,
    ADD COLUMN IF NOT EXISTS visa boolean,
    ADD COLUMN IF NOT EXISTS xchargecc double precision,
    ADD COLUMN IF NOT EXISTS xchargecheck double precision,
    ADD COLUMN IF NOT EXISTS xchargeserverid text NOT NULL DEFAULT '',
    ADD COLUMN IF NOT EXISTS xchargeserverpassword text NOT NULL DEFAULT '';
