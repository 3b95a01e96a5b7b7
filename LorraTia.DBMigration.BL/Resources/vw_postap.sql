-- Posted bills.
CREATE OR REPLACE VIEW vw_postap AS
SELECT pk, matter_id, bill_date, fees_billed, payments_received FROM post_bills;
