-- Matter balance, accounts receivable and trust of a matter.
CREATE OR REPLACE PROCEDURE sp_webapi_mba(p_matter text, INOUT result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    OPEN result FOR SELECT matterbalance(p_matter) AS balance, matterarbalance(p_matter) AS ar, trustbalance(p_matter) AS trust;
END
$$;
