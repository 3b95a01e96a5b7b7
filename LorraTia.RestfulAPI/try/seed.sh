#!/usr/bin/env bash
# Makes a company database for a try of the REST API service (029) with the OAuth service (016):
# lt_try (schema firm1) from 013's sql/ files, with one user (jdoe / try-pass, customer id
# CUST-042, host name firm.example) and a few contacts, matters, codes and a time keeper, one matter's
# billing and time tickets, an event, the on-premise API login, a custom table (Intake) and the document folder. PostgreSQL must be running (bash test.sh --start-db).
set -euo pipefail
cd "$(dirname "$0")/../.."
DB=${TRY_DB:-lt_try}
PSQL="psql -h 127.0.0.1 -p ${PGPORT:-5432} -U postgres -q -v ON_ERROR_STOP=1"
$PSQL -d postgres -c "DROP DATABASE IF EXISTS $DB WITH (FORCE)" -c "CREATE DATABASE $DB"
{
  echo "CREATE SCHEMA firm1; SET search_path TO firm1, public; CREATE EXTENSION IF NOT EXISTS pgcrypto SCHEMA public;"
  cat LorraTia.DataAccessLayer/sql/tables.sql LorraTia.DataAccessLayer/sql/functions.sql
  cat <<'SQL'
INSERT INTO lawsys (myudn, timezone, dateformat, mobileaxs, cpaxs, version) VALUES ('AA', 'UTC', 'MM/dd/yyyy', true, true, '23.26');
INSERT INTO lawews (mode, enabled) VALUES (0, false);
INSERT INTO lawusers (operator, emailaddr, webuserid, webpword, webenabled, active, username, firstname, lastname)
    VALUES ('JD', 'jdoe@firm.example', 'jdoe', crypt('try-pass', gen_salt('bf', 6)), true, true, 'Jane Doe', 'Jane', 'Doe');
INSERT INTO lawworkstationoptions (application, section, name, value) VALUES ('SYSTEM', 'Main', 'CustomerID', 'CUST-042');
INSERT INTO lawworkstationoptions (application, section, name, data) VALUES ('WEBAPI', 'ClientSetupSettings', 'DNS', 'firm.example');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA01', 'CLI', 'Client', 'CLASS'), ('AA02', 'NY', 'New York', 'STATE'),
    ('AA03', 'JD', 'Jane Doe', 'WHO'), ('AA04', 'N', 'Note', 'NOTETYPE'), ('AA05', 'LIT', 'Litigation', 'CASECODE');
INSERT INTO law1 (u_id, id, last, first, class) VALUES ('AA00101', 'C1', 'Adams', 'Ann', 'CLI'), ('AA00102', 'C2', 'Brown', 'Bob', 'CLI');
INSERT INTO law3 (u_id, casenum, matter, opened) VALUES ('AA00301', 'M1', 'Adams v. Brown', '2026-01-15'), ('AA00302', 'M2', 'Estate of Clark', '2026-02-01'), ('AA00303', 'M3', 'Davis lease', '2026-03-01');
INSERT INTO matters (matter_number, client_number, abacusid, assigned_timekeeper) VALUES ('M1', 'C1', 'AA00301', 'JD');
INSERT INTO timekeepers (timekeepers_initials, first_name, last_name) VALUES ('JD', 'Jane', 'Doe');
INSERT INTO system_setup (company_name) VALUES ('Firm Example LLP');
-- M1's billing (bill-to C1, shared to the portal): billed 520.00, received 200.00, a portal payment of 50.00 to post.
INSERT INTO law9 (u_id, id, casenum, type, u_id1, u_id3, cpshare) VALUES ('AA00901', 'C1', 'M1', 'BILLTO', 'AA00101', 'AA00301', true);
INSERT INTO billing_detail (invoice_number, matter_number, date_of_bill, fees_billed, hard_costs_billed) VALUES (101, 'M1', '2026-11-30', 500, 20);
INSERT INTO cash_receipts (matter_number, invoice_number, date, amount) VALUES ('M1', 101, '2026-12-05', 200);
INSERT INTO unpaid_invoice (invoice_number, matter_number, client_number, bill_date, fees_unpaid, hard_costs_unpaid) VALUES (101, 'M1', 'C1', '2026-11-30', 300, 20);
INSERT INTO post_client_payments (payment_date, invoice_number, client_number, matter_number, description, fees_paid) VALUES ('2026-12-10', 101, 'C1', 'M1', 'Pymt via Client Portal', 50);
-- M1's time tickets: one billed on bill 101 (billing status B), two not billed yet (U).
INSERT INTO time_tickets (ticket_number, timekeeper, date, hours, type, billing_status, invoice_number, client_number, matter_number, text) VALUES
    (1, 'JD', '2026-11-10', 2.0, 'BL', 'B', 101, 'C1', 'M1', 'Complaint drafted'), (2, 'JD', '2026-12-01', 1.5, 'BL', 'U', 0, 'C1', 'M1', 'Deposition prepared'),
    (3, 'JD', '2027-01-08', 0.5, 'BL', 'U', 0, 'C1', 'M1', 'Call with opposing counsel');
-- A custom table "Intake" (alias _INTAKE) with its dictionary rows: the standard columns and one of the firm's.
CREATE TABLE lawx01 (pk bigserial PRIMARY KEY, id varchar(20) NOT NULL DEFAULT '', u_id1 varchar(10) NOT NULL DEFAULT '', casenum varchar(20) NOT NULL DEFAULT '',
    u_id3 varchar(10) NOT NULL DEFAULT '', operator varchar(10) NOT NULL DEFAULT '', entry timestamp, userscreen text NOT NULL DEFAULT '', referral varchar(40) NOT NULL DEFAULT '');
INSERT INTO lawextra (filedesc, display, filename, filealias, tabtext) VALUES ('Intake', 'Intake', 'lawx01', '_INTAKE', 'Intake');
INSERT INTO lawdict (dbf_alias, field_name, field_type, field_len, field_num) VALUES ('_INTAKE', 'PK', 'N', 10, 1), ('_INTAKE', 'ID', 'C', 20, 2),
    ('_INTAKE', 'U_ID1', 'C', 10, 3), ('_INTAKE', 'CASENUM', 'C', 20, 4), ('_INTAKE', 'U_ID3', 'C', 10, 5), ('_INTAKE', 'OPERATOR', 'C', 10, 6),
    ('_INTAKE', 'ENTRY', 'D', 8, 7), ('_INTAKE', 'USERSCREEN', 'M', 10, 8), ('_INTAKE', 'REFERRAL', 'C', 40, 9);
INSERT INTO lawsysini (section, key, data) VALUES ('FormsLib', 'Config', '{"CDOCSROOTDIR":"C:\\Abacus\\Docs\\","CDOCSROOTDIRUNC":"\\\\docshost.example\\Abacus\\Docs\\"}');
-- An event, a link type (WITNESS), an activity code with a level-1 rate, and the local on-premise install's
-- API login (lawpersist RestProvSettings: lopi / try-pass), the only client the billing activity routes serve.
INSERT INTO law2 (u_id, what, casenum, id, who, abwhen, type) VALUES ('AA00201', 'Hearing', 'M1', 'C1', 'JD', '2026-12-20', 'A');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA13', 'WITNESS', 'Witness', 'ATTACHTYPE');
INSERT INTO activity_codes (activity_code, description, rate_1, rate_type_1) VALUES ('RES', 'Research', 175, 'H');
INSERT INTO lawpersist (name, operator, json) SELECT 'RestProvSettings', 'ADM', json_build_object('enable', true, 'login', 'lopi',
    'pwd', crypt('try-pass', gen_salt('bf', 6)), 'email', 'it@firm.example', 'loginAttemptCount', 0, 'ag_matters', true, 'pk', 1)::text;
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA10', '', 'None', 'WHERE'), ('AA11', '', 'None', 'DOC_TYPE'), ('AA12', '', 'None', 'DOC_STATUS');
SQL
} | $PSQL -d "$DB"
# The practice program's data folder, where the deep heartbeat's library check opens its data dictionary
# (C:\Abacus\V23\Data01): under Mono the drive letter is a folder of 029's working directory.
mkdir -p "LorraTia.RestfulAPI/bin/Debug/net48/C:/Abacus/V23/Data01"
echo "company database $DB ready (user jdoe / try-pass)"
