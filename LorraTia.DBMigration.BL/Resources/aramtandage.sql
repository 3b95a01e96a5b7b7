-- Accounts receivable of a matter with the age in days of its oldest bill.
CREATE OR REPLACE FUNCTION aramtandage(p_matter text, OUT ar_amount numeric, OUT age_days integer)
LANGUAGE plpgsql AS $$
BEGIN
    ar_amount := matterarbalance(p_matter);
    age_days := COALESCE((SELECT current_date - MIN(bill_date) FROM post_bills WHERE trim(matter_id) = trim(p_matter)), 0);
END
$$;
