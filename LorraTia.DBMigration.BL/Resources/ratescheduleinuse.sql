-- True when a matter bills at the given rate.
CREATE OR REPLACE FUNCTION ratescheduleinuse(p_rate numeric) RETURNS boolean
LANGUAGE plpgsql AS $$
BEGIN
    RETURN EXISTS (SELECT 1 FROM matters WHERE rate_amount_1 = p_rate);
END
$$;
