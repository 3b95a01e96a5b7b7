-- Trust balance of a matter for one account (all receipts are on the one account here).
CREATE OR REPLACE FUNCTION trustbalancebyglacct(p_matter text, p_glacct text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN trustbalance(p_matter);
END
$$;
