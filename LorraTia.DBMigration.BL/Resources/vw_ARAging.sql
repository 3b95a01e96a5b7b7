-- Accounts receivable per matter with the age of the oldest bill.
CREATE OR REPLACE VIEW vw_araging AS
SELECT b.matter_id, SUM(b.fees_billed - b.payments_received) AS ar_amount, current_date - MIN(b.bill_date) AS age_days
FROM post_bills b GROUP BY b.matter_id;
