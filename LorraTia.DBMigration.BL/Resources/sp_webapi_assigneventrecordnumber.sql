-- Gives the event with this UID the next record number (law2.rno) and returns it as vttnum.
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
