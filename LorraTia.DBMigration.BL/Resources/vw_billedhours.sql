-- Billed hours per matter.
CREATE OR REPLACE VIEW vw_billedhours AS
SELECT matter_id, SUM(actual_hours) AS billed_hours FROM time_tickets WHERE billed GROUP BY matter_id;
