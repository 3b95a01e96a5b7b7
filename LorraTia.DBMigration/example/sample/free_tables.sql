-- Sample free tables beside the data dictionary (read through the free-table connection).
CREATE TABLE lawsysini (pk LONG, section CHAR(60), key CHAR(60), comment CHAR(254), value CHAR(254), data MEMO);
INSERT INTO lawsysini (pk, section, key, comment, value, data) VALUES (1, 'AES', 'Enabled', 'Field encryption', '0', '');
INSERT INTO lawsysini (pk, section, key, comment, value, data) VALUES (2, 'Main', 'Version', '', '23', '');
INSERT INTO lawsysini (pk, section, key, comment, value, data) VALUES (5, 'Billing', 'Rounding', 'Minutes', '6', '');
