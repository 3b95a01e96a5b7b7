#!/usr/bin/env bash
# Makes a company database for a try of the REST API service (029) with the OAuth service (016):
# lt_try (schema firm1) from 013's sql/ files, with one user (jdoe / try-pass, customer id
# CUST-042, host name firm.example) and a few contacts, matters, codes, a time keeper and the document folder. PostgreSQL must be
# running (bash test.sh --start-db).
set -euo pipefail
cd "$(dirname "$0")/../.."
DB=${TRY_DB:-lt_try}
PSQL="psql -h 127.0.0.1 -p ${PGPORT:-5432} -U postgres -q -v ON_ERROR_STOP=1"
$PSQL -d postgres -c "DROP DATABASE IF EXISTS $DB WITH (FORCE)" -c "CREATE DATABASE $DB"
{
  echo "CREATE SCHEMA firm1; SET search_path TO firm1, public; CREATE EXTENSION IF NOT EXISTS pgcrypto SCHEMA public;"
  cat 013_LorraTiaDataAccessLayer/sql/tables.sql 013_LorraTiaDataAccessLayer/sql/functions.sql
  cat <<'SQL'
INSERT INTO lawsys (myudn, timezone, dateformat, mobileaxs, cpaxs) VALUES ('AA', 'UTC', 'MM/dd/yyyy', true, true);
INSERT INTO lawews (mode, enabled) VALUES (0, false);
INSERT INTO lawusers (operator, emailaddr, webuserid, webpword, webenabled, active, username, firstname, lastname)
    VALUES ('JD', 'jdoe@firm.example', 'jdoe', crypt('try-pass', gen_salt('bf', 6)), true, true, 'Jane Doe', 'Jane', 'Doe');
INSERT INTO lawworkstationoptions (application, section, name, value) VALUES ('SYSTEM', 'Main', 'CustomerID', 'CUST-042');
INSERT INTO lawworkstationoptions (application, section, name, data) VALUES ('WEBAPI', 'ClientSetupSettings', 'DNS', 'firm.example');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA01', 'CLI', 'Client', 'CLASS'), ('AA02', 'NY', 'New York', 'STATE'),
    ('AA03', 'JD', 'Jane Doe', 'WHO'), ('AA04', 'N', 'Note', 'NOTETYPE');
INSERT INTO law1 (u_id, id, last, first, class) VALUES ('AA00101', 'C1', 'Adams', 'Ann', 'CLI'), ('AA00102', 'C2', 'Brown', 'Bob', 'CLI');
INSERT INTO law3 (u_id, casenum, matter) VALUES ('AA00301', 'M1', 'Adams v. Brown'), ('AA00302', 'M2', 'Estate of Clark'), ('AA00303', 'M3', 'Davis lease');
INSERT INTO matters (matter_number, client_number, abacusid, assigned_timekeeper) VALUES ('M1', 'C1', 'AA00301', 'JD');
INSERT INTO timekeepers (timekeepers_initials, first_name, last_name) VALUES ('JD', 'Jane', 'Doe');
INSERT INTO system_setup (company_name) VALUES ('Firm Example LLP');
INSERT INTO lawsysini (section, key, data) VALUES ('FormsLib', 'Config', '{"CDOCSROOTDIR":"C:\\Abacus\\Docs\\","CDOCSROOTDIRUNC":"\\\\docshost.example\\Abacus\\Docs\\"}');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA10', '', 'None', 'WHERE'), ('AA11', '', 'None', 'DOC_TYPE'), ('AA12', '', 'None', 'DOC_STATUS');
SQL
} | $PSQL -d "$DB"
echo "company database $DB ready (user jdoe / try-pass)"
