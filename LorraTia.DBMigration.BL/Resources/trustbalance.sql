-- Trust balance of a matter: the cash receipts held for it.
CREATE OR REPLACE FUNCTION trustbalance(p_matter text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(amount), 0) FROM cash_receipts WHERE trim(matter_id) = trim(p_matter));
END
$$;
