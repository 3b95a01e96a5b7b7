-- Fees billed and payments per matter.
CREATE OR REPLACE VIEW vw_fees_costs_pymts AS
SELECT m.matter_id, COALESCE(SUM(b.fees_billed), 0) AS fees, COALESCE(SUM(b.payments_received), 0) AS payments
FROM matters m LEFT JOIN post_bills b ON b.matter_id = m.matter_id GROUP BY m.matter_id;
