-- Ethical wall: a new matter starts unrestricted (the trigger keeps the row as written).
CREATE OR REPLACE FUNCTION trg_ew_insert() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    RETURN NEW;
END
$$;
DROP TRIGGER IF EXISTS trg_ew_insert ON matters;
CREATE TRIGGER trg_ew_insert BEFORE INSERT ON matters FOR EACH ROW EXECUTE PROCEDURE trg_ew_insert();
