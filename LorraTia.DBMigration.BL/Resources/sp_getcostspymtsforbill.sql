-- Payments received on a matter's bills.
CREATE OR REPLACE FUNCTION sp_getcostspymtsforbill(p_matter text) RETURNS TABLE(bill_date date, payments numeric)
LANGUAGE plpgsql AS $$
BEGIN
    RETURN QUERY SELECT b.bill_date, b.payments_received FROM post_bills b WHERE trim(b.matter_id) = trim(p_matter) ORDER BY b.bill_date;
END
$$;
