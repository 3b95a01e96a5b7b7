-- Unbilled fees per matter.
CREATE OR REPLACE VIEW vw_sbfees AS
SELECT matter_id, SUM(amount) AS sb_fees FROM time_tickets WHERE NOT billed GROUP BY matter_id;
