-- Trust balance of a matter up to a bill date.
CREATE OR REPLACE FUNCTION sp_gettrustbalanceforbill(p_matter text, p_billdate date) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(amount), 0) FROM cash_receipts WHERE trim(matter_id) = trim(p_matter) AND date <= p_billdate);
END
$$;
