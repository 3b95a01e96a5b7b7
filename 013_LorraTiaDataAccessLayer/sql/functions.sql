-- Company database: functions and procedures that 013 and the domain services call by name.
-- Load after tables.sql, with the company schema first on the search_path.

-- Database time as text, for the time_stamp columns (ManageTimeStamp.GetDatabaseTimeStamp_Time4Stamps).
CREATE OR REPLACE FUNCTION time4stamps() RETURNS text
LANGUAGE sql AS $$
    SELECT to_char(localtimestamp, 'YYYY-MM-DD HH24:MI:SS')
$$;

-- Gives the event with this UID the next record number (law2.rno) and returns it as vttnum.
-- Called through Commands.Common.QueryAbacusSP: CALL ...(:EventUid, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_assigneventrecordnumber(eventuid text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
DECLARE
    next_rno bigint;
BEGIN
    SELECT COALESCE(MAX(rno), 0) + 1 INTO next_rno FROM law2;
    UPDATE law2 SET rno = next_rno WHERE u_id = eventuid AND rno = 0;
    OPEN result FOR SELECT rno AS vttnum FROM law2 WHERE u_id = eventuid;
END
$$;

-- Gives the time ticket with this key the next ticket number (time_tickets.ticket_number) and
-- returns it as vttnum. Called by 018 ManageTimeTickets through Commands.Common.QueryAbacusSP:
-- CALL ...(:TimeTicketUid, :MatterNum, 'result'); fetch all in "result".
CREATE OR REPLACE PROCEDURE sp_webapi_assignticketnumber(timeticketuid integer, matternum text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
DECLARE
    next_no bigint;
BEGIN
    SELECT COALESCE(MAX(ticket_number), 0) + 1 INTO next_no FROM time_tickets;
    UPDATE time_tickets SET ticket_number = next_no WHERE unique_identifier = timeticketuid AND COALESCE(ticket_number, 0) = 0;
    OPEN result FOR SELECT ticket_number AS vttnum FROM time_tickets WHERE unique_identifier = timeticketuid;
END
$$;
