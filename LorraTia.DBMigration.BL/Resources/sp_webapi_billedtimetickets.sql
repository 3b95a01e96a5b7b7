-- Billed time tickets of a matter.
CREATE OR REPLACE PROCEDURE sp_webapi_billedtimetickets(p_matter text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR SELECT * FROM time_tickets WHERE trim(matter_id) = trim(p_matter) AND billed ORDER BY date;
END
$$;
