-- The last payment on a client's matters.
CREATE OR REPLACE PROCEDURE sp_webapi_lastclientpayment(p_client text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR SELECT r.date, r.amount FROM cash_receipts r JOIN matters m ON m.matter_id = r.matter_id
                    WHERE trim(m.client_id) = trim(p_client) ORDER BY r.date DESC LIMIT 1;
END
$$;
