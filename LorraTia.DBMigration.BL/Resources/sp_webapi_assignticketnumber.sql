-- The next time ticket number.
CREATE OR REPLACE PROCEDURE sp_webapi_assignticketnumber(INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR SELECT COALESCE(MAX(pk), 0) + 1 AS ticketnum FROM time_tickets;
END
$$;
