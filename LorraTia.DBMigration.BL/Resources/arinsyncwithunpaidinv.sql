-- True when the matter's accounts receivable equals the sum of its unpaid bills.
CREATE OR REPLACE FUNCTION arinsyncwithunpaidinv(p_matter text) RETURNS boolean
LANGUAGE plpgsql AS $$
BEGIN
    RETURN matterarbalance(p_matter) =
        (SELECT COALESCE(SUM(fees_billed - payments_received), 0) FROM post_bills WHERE trim(matter_id) = trim(p_matter));
END
$$;
