-- Fees billed and not received per matter (written off once the matter is closed).
CREATE OR REPLACE VIEW vw_feeswrittenoff AS
SELECT b.matter_id, SUM(b.fees_billed - b.payments_received) AS fees_written_off
FROM post_bills b JOIN matters m ON m.matter_id = b.matter_id WHERE NOT m.active GROUP BY b.matter_id;
