-- Balance of a matter: fees billed less payments received.
CREATE OR REPLACE FUNCTION matterbalance(p_matter text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(fees_billed - payments_received), 0) FROM post_bills WHERE trim(matter_id) = trim(p_matter));
END
$$;
