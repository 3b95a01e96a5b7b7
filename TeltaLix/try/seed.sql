-- Try data for the mail/calendar sync service: load after 013's tables.sql and functions.sql,
-- with the company schema first on the search_path. One user syncs over EWS (on-premises server
-- 127.0.0.1, password "pw"), one over Graph (tokens at-try / rt-try); each has a contact, an
-- event and a to-do waiting in the database.
-- The u_id counters stand past the u_ids below, so the names and events the service adds take new ones.
insert into lawsys(myudn, version, dateformat, timezone, u_id1, u_id2) values ('AA', '24.01', 'mm/dd/yy', '', 1, 3);
insert into lawsysini(section, key, value) values
  ('SyncExch365', 'Enabled', '1'),
  ('SyncExch365', 'ServerIDs', '7f3c2a9e0b2d4c1e9a55c0ffee000001|try');
insert into lawews(mode, config, enabled) values (1, '', false);
insert into lawusers(operator, emailaddr, syncmode) values ('EWSUSER', 'ewsuser@firm.test', 2), ('GRAPHUSR', 'graphusr@firm.test', 2);
insert into lawpersist(name, operator, json) values
 ('SyncExch365', 'EWSUSER', '{"Enabled":true,"cExchEmail":"ewsuser@firm.test","cExchPasswc":"bDc=","cExchTokens":"","cExchApi":"","cExchServer":"127.0.0.1","nServerType":2,"cCalWho":"JD","cCellPhone":"","cEventQryID":"","cEventWhat":"","cEventWho":"","cFaxPhone":"","cHomePhone":"","cNameQryID":"","cNoteType":"","cOtherPhone1":"","cOtherPhone2":"","cOtherPhoneName1":"","cOtherPhoneName2":"","cToDoQryID":"","cToDoWhat":"","cWorkPhone":"","cWhoCheckList":"","cWhoViewList":"","lEventSync":true,"lNameSync":true,"lSyncToDos":true,"nNameSync":1,"nEventSync":1,"nToDoSync":1}'),
 ('SyncExch365', 'GRAPHUSR', '{"Enabled":true,"cExchEmail":"graphusr@firm.test","cExchPasswc":"","cExchTokens":"NBe4+AaMibGZHsyuEDKnawGtEj8+ao/KrCEm5ODhhN7OLTwPjrAwutRIMxx2+puJqyyi+QPFe/6DsSfQEltc0Yn+BGzHCJnbNgQQSXxIJBEZ9aj8ytF4mhb2CA9hXcPKgupC+1KOcvPTNwC0iLfTPbjBymH6YOhzs5Ayvtr6m71a9Top6EbcZCmhznEStvQZPCY=","cExchApi":"graph","cExchServer":"","nServerType":3,"cCalWho":"JD","cCellPhone":"","cEventQryID":"","cEventWhat":"","cEventWho":"","cFaxPhone":"","cHomePhone":"","cNameQryID":"","cNoteType":"","cOtherPhone1":"","cOtherPhone2":"","cOtherPhoneName1":"","cOtherPhoneName2":"","cToDoQryID":"","cToDoWhat":"","cWorkPhone":"","cWhoCheckList":"","cWhoViewList":"","lEventSync":true,"lNameSync":true,"lSyncToDos":true,"nNameSync":1,"nEventSync":1,"nToDoSync":1}');
insert into law1(u_id, id, last, first, email, time_stamp) values ('AA00001', 'SMITH', 'Smith', 'Anna', 'anna@x.test', '20260101000000');
insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values
  ('AA00002', 'JD', 'MEETING', current_date + 2, '600', 1, 'Review the file', '20260101000000'),
  ('AA00003', 'JD', 'CALL', current_date + 2, 'TODO', 0, 'Call the clerk', '20260101000000');
