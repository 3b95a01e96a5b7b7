-- The time tickets.
CREATE OR REPLACE VIEW vw_timetickets AS
SELECT pk, matter_id, timekeeper, date, actual_hours, amount, billed FROM time_tickets;
