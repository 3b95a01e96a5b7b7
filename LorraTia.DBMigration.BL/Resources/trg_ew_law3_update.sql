-- Ethical wall: the matter link of a law3 row does not change on update.
CREATE OR REPLACE FUNCTION trg_ew_law3_update() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    NEW.matter_id := OLD.matter_id;
    RETURN NEW;
END
$$;
DROP TRIGGER IF EXISTS trg_ew_law3_update ON law3;
CREATE TRIGGER trg_ew_law3_update BEFORE UPDATE ON law3 FOR EACH ROW EXECUTE PROCEDURE trg_ew_law3_update();
