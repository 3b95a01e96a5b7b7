-- A few records of the test company (loaded after 013's tables.sql, schema firm1 first on the path).
INSERT INTO lawsys (myudn, timezone, dateformat, mobileaxs, cpaxs) VALUES ('AA', 'UTC', 'MM/dd/yyyy', true, true);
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
