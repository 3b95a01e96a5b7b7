-- Accounts receivable aging per matter, as a cursor named by the caller.
CREATE OR REPLACE PROCEDURE sp_webapi_araging(INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR SELECT * FROM vw_araging ORDER BY matter_id;
END
$$;
