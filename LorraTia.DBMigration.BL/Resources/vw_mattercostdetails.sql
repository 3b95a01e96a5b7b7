-- Time tickets of each matter with their amounts.
CREATE OR REPLACE VIEW vw_mattercostdetails AS
SELECT t.matter_id, t.date, t.timekeeper, t.actual_hours, t.amount FROM time_tickets t;
