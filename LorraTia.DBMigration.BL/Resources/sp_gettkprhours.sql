-- Hours of a timekeeper between two dates.
CREATE OR REPLACE FUNCTION sp_gettkprhours(p_timekeeper text, p_from date, p_to date) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(actual_hours), 0) FROM time_tickets
            WHERE trim(timekeeper) = trim(p_timekeeper) AND date BETWEEN p_from AND p_to);
END
$$;
