-- Balance of a matter before the given bill date.
CREATE OR REPLACE FUNCTION sp_getpriorbalanceforbill(p_matter text, p_billdate date) RETURNS numeric
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT COALESCE(SUM(fees_billed - payments_received), 0) FROM post_bills
            WHERE trim(matter_id) = trim(p_matter) AND bill_date < p_billdate);
END
$$;
