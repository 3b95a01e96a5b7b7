-- Balance of a client over all its matters.
CREATE OR REPLACE FUNCTION clientbalance(p_client text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(matterbalance(m.matter_id)), 0) FROM matters m WHERE trim(m.client_id) = trim(p_client));
END
$$;
