-- The matters.
CREATE OR REPLACE VIEW vw_matters AS
SELECT pk, matter_id, client_id, description, open_date, rate_amount_1, active FROM matters;
