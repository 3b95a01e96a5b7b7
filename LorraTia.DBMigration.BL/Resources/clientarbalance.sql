-- Accounts receivable of a client over all its matters.
CREATE OR REPLACE FUNCTION clientarbalance(p_client text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(matterarbalance(m.matter_id)), 0) FROM matters m WHERE trim(m.client_id) = trim(p_client));
END
$$;
