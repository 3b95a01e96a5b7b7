-- Ethical wall: a matter's key (matter_id) does not change on update.
CREATE OR REPLACE FUNCTION trg_ew_update() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    NEW.matter_id := OLD.matter_id;
    RETURN NEW;
END
$$;
DROP TRIGGER IF EXISTS trg_ew_update ON matters;
CREATE TRIGGER trg_ew_update BEFORE UPDATE ON matters FOR EACH ROW EXECUTE PROCEDURE trg_ew_update();
