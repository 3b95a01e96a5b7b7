-- Accounts receivable of a matter: fees billed less the cash received on it.
CREATE OR REPLACE FUNCTION matterarbalance(p_matter text) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(fees_billed), 0) FROM post_bills WHERE trim(matter_id) = trim(p_matter))
         - (SELECT COALESCE(SUM(amount), 0) FROM cash_receipts WHERE trim(matter_id) = trim(p_matter));
END
$$;
