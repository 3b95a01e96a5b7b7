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
    u_id26        bigint NOT NULL DEFAULT 0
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
