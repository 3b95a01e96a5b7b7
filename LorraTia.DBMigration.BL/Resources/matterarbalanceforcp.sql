-- Accounts receivable of a matter as the client portal shows it (never below zero).
CREATE OR REPLACE FUNCTION matterarbalanceforcp(p_matter text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN GREATEST(matterarbalance(p_matter), 0);
END
$$;
