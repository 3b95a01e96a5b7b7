-- The hourly rate of a matter (the rate a timekeeper bills on it).
CREATE OR REPLACE FUNCTION timekeeperrate(p_matter text, p_timekeeper text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN COALESCE((SELECT rate_amount_1 FROM matters WHERE trim(matter_id) = trim(p_matter) LIMIT 1), 0);
END
$$;
