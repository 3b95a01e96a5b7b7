-- A few records of the test company (loaded after 013's tables.sql, schema firm1 first on the path).
INSERT INTO lawsys (myudn, timezone, dateformat, mobileaxs, cpaxs, version) VALUES ('AA', 'UTC', 'MM/dd/yyyy', true, true, '23.26');
INSERT INTO lawews (mode, enabled) VALUES (0, false);
INSERT INTO law1 (u_id, id, last, first, class) VALUES ('AA00101', 'C1', 'Adams', 'Ann', 'CLI'), ('AA00102', 'C2', 'Brown', 'Bob', 'CLI');
INSERT INTO law3 (u_id, casenum, matter) VALUES ('AA00301', 'M1', 'Adams v. Brown'), ('AA00302', 'M2', 'Estate of Clark'), ('AA00303', 'M3', 'Davis lease');
INSERT INTO lawworkstationoptions (application, section, name, data) VALUES ('WEBAPI', 'ClientSetupSettings', 'DNS', 'firm.example');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA01', 'CLI', 'Client', 'CLASS'), ('AA02', 'NY', 'New York', 'STATE'),
    ('AA03', 'JD', 'Jane Doe', 'WHO'), ('AA04', 'N', 'Note', 'NOTETYPE');
INSERT INTO law2 (u_id, what, casenum, id, who, abwhen, type) VALUES ('AA00201', 'Hearing', 'M1', 'C1', 'JD', '2026-12-20', 'A');
INSERT INTO lawcourt (u_id, id, name, county) VALUES ('AA00501', 'SUP', 'Superior Court', 'Kings');
INSERT INTO timekeepers (timekeepers_initials, first_name, last_name) VALUES ('JD', 'Jane', 'Doe');
INSERT INTO lawemail (u_id, u_id1, u_id3, casenum, id, subject, abfrom, abto, abwhen) VALUES ('AA00601', 'AA00101', 'AA00301', 'M1', 'C1', 'Engagement letter', 'jdoe@firm.example', 'ann@client.example', '2026-12-01');
INSERT INTO zipcodes (zipcode, city, state) VALUES ('10001', 'New York', 'NY');
INSERT INTO time_tickets (ticket_number, timekeeper, date, hours, type, client_number, matter_number) VALUES (1, 'JD', '2026-12-01', 1.5, 'BL', 'C1', 'M1');
INSERT INTO system_setup (company_name) VALUES ('Firm Example LLP');
INSERT INTO matters (matter_number, client_number, abacusid, assigned_timekeeper) VALUES ('M1', 'C1', 'AA00301', 'JD');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA05', 'LIT', 'Litigation', 'CASECODE');
INSERT INTO lawsysini (section, key, data) VALUES ('FormsLib', 'Config', '{"CDOCSROOTDIR":"C:\\Abacus\\Docs\\","CDOCSROOTDIRUNC":"\\\\docshost.example\\Abacus\\Docs\\"}');
INSERT INTO lawdocs (u_id, id, doc_name, full_path, casenum, u_id1, u_id3, cpshare) VALUES ('AA00701', 'C1', 'Engagement letter.docx', '{Abacus}\Docs\M1\Engagement letter.docx', 'M1', 'AA00101', 'AA00301', true);
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA06', 'DEPO', 'Deposition', 'WHAT'), ('AA07', 'A', 'Appointment', 'TYPE'),
    ('AA08', 'H', 'High', 'PRIORITY'), ('AA09', 'OFF', 'Office', 'WHERE');
-- A matter deleted in June 2026 (the delta's audit trail).
INSERT INTO lawaudittrail (u_id, tablename, action, modifieddate) VALUES ('AA00399', 'law3', 'D', '2026-06-01');
-- Billing of M1 (client C1 is its bill-to party, shared to the portal): one bill of 520.00, 200.00
-- received, 320.00 unpaid, a portal payment of 50.00 waiting to be posted.
UPDATE law3 SET opened = '2026-01-15' WHERE u_id = 'AA00301';
INSERT INTO law9 (u_id, id, casenum, type, u_id1, u_id3, cpshare) VALUES ('AA00901', 'C1', 'M1', 'BILLTO', 'AA00101', 'AA00301', true);
INSERT INTO billing_detail (invoice_number, matter_number, date_of_bill, fees_billed, hard_costs_billed) VALUES (101, 'M1', '2026-11-30', 500, 20);
INSERT INTO cash_receipts (matter_number, invoice_number, date, amount) VALUES ('M1', 101, '2026-12-05', 200);
INSERT INTO unpaid_invoice (invoice_number, matter_number, client_number, bill_date, fees_unpaid, hard_costs_unpaid) VALUES (101, 'M1', 'C1', '2026-11-30', 300, 20);
INSERT INTO post_client_payments (payment_date, invoice_number, client_number, matter_number, description, fees_paid) VALUES ('2026-12-10', 101, 'C1', 'M1', 'Pymt via Client Portal', 50);
-- A custom table of the firm ("Intake", alias _INTAKE) with its dictionary: the standard columns and one of its own.
CREATE TABLE lawx01 (pk bigserial PRIMARY KEY, id varchar(20) NOT NULL DEFAULT '', u_id1 varchar(10) NOT NULL DEFAULT '', casenum varchar(20) NOT NULL DEFAULT '',
    u_id3 varchar(10) NOT NULL DEFAULT '', operator varchar(10) NOT NULL DEFAULT '', entry timestamp, userscreen text NOT NULL DEFAULT '', referral varchar(40) NOT NULL DEFAULT '');
INSERT INTO lawextra (filedesc, display, filename, filealias, tabtext) VALUES ('Intake', 'Intake', 'lawx01', '_INTAKE', 'Intake');
INSERT INTO lawdict (dbf_alias, field_name, field_type, field_len, field_num) VALUES ('_INTAKE', 'PK', 'N', 10, 1), ('_INTAKE', 'ID', 'C', 20, 2),
    ('_INTAKE', 'U_ID1', 'C', 10, 3), ('_INTAKE', 'CASENUM', 'C', 20, 4), ('_INTAKE', 'U_ID3', 'C', 10, 5), ('_INTAKE', 'OPERATOR', 'C', 10, 6),
    ('_INTAKE', 'ENTRY', 'D', 8, 7), ('_INTAKE', 'USERSCREEN', 'M', 10, 8), ('_INTAKE', 'REFERRAL', 'C', 40, 9);
-- A link's description and a ticket's rate: the law code of the link type WITNESS, and an
-- activity code with a level-1 rate (M1's rate level) that a ticket of JD's on M1 is charged at.
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA2701', 'WITNESS', 'Witness', 'ATTACHTYPE');
INSERT INTO activity_codes (activity_code, description, rate_1, rate_type_1) VALUES ('RES', 'Research', 175, 'H');
-- Billing activity of M2 (client C2): bills 201 (415.00) and 202 (250.00), 300.00 received on 201,
-- 365.00 unpaid; time tickets billed (B, on those bills) and not billed (U), one of another time
-- keeper. The tickets have no number yet (0), so the next ticket number stays 2.
INSERT INTO matters (matter_number, client_number, abacusid, assigned_timekeeper) VALUES ('M2', 'C2', 'AA00302', 'JD');
INSERT INTO billing_detail (invoice_number, matter_number, date_of_bill, fees_billed, soft_costs_billed) VALUES (201, 'M2', '2026-10-31', 400, 15), (202, 'M2', '2026-11-30', 250, 0);
INSERT INTO cash_receipts (matter_number, invoice_number, date, amount) VALUES ('M2', 201, '2026-11-20', 300);
INSERT INTO unpaid_invoice (invoice_number, matter_number, client_number, bill_date, fees_unpaid, soft_costs_unpaid) VALUES (201, 'M2', 'C2', '2026-10-31', 100, 15), (202, 'M2', 'C2', '2026-11-30', 250, 0);
INSERT INTO time_tickets (timekeeper, date, hours, type, billing_status, invoice_number, client_number, matter_number, text) VALUES
    ('JD', '2026-10-15', 2.0, 'BL', 'B', 201, 'C2', 'M2', 'Inventory of the estate'), ('JD', '2026-11-20', 1.0, 'BL', 'B', 202, 'C2', 'M2', 'Petition filed'),
    ('JD', '2026-12-03', 0.5, 'BL', 'U', 0, 'C2', 'M2', 'Call with the executor'), ('JD', '2027-01-12', 1.25, 'BL', 'U', 0, 'C2', 'M2', 'Appraisal reviewed'),
    ('RK', '2026-12-08', 0.75, 'BL', 'U', 0, 'C2', 'M2', 'Letter to the heirs');
-- The local on-premise install's API login (LawPersist RestProvSettings, as 024 keeps it): lopi /
-- Lopi-Pass-1 (bcrypt), matters granted; the billing activity routes serve that client only.
INSERT INTO lawpersist (name, operator, json) VALUES ('RestProvSettings', 'ADM',
    '{"enable":true,"login":"lopi","pwd":"$2a$04$fIVJaeX8rpL0L1y7/DUG/u48rBWIm4VocVgFM5wOUAqlsCaWZwq.q","email":"it@firm.example","loginAttemptCount":0,"ag_matters":true,"pk":1}');
