-- A few records of the test company (loaded after 013's tables.sql, schema firm1 first on the path).
INSERT INTO lawsys (myudn, timezone, dateformat, mobileaxs, cpaxs) VALUES ('AA', 'UTC', 'MM/dd/yyyy', true, true);
INSERT INTO lawews (mode, enabled) VALUES (0, false);
INSERT INTO law1 (u_id, id, last, first, class) VALUES ('AA00101', 'C1', 'Adams', 'Ann', 'CLI'), ('AA00102', 'C2', 'Brown', 'Bob', 'CLI');
INSERT INTO law3 (u_id, casenum, matter) VALUES ('AA00301', 'M1', 'Adams v. Brown'), ('AA00302', 'M2', 'Estate of Clark'), ('AA00303', 'M3', 'Davis lease');
INSERT INTO lawworkstationoptions (application, section, name, data) VALUES ('WEBAPI', 'ClientSetupSettings', 'DNS', 'firm.example');
INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA01', 'CLI', 'Client', 'CLASS'), ('AA02', 'NY', 'New York', 'STATE'),
    ('AA03', 'JD', 'Jane Doe', 'WHO'), ('AA04', 'N', 'Note', 'NOTETYPE');
