-- The timekeeper code (operator) of the logged-in user.
CREATE OR REPLACE FUNCTION gettkprcodeforloggeduser(p_username text) RETURNS text
LANGUAGE plpgsql AS $$
BEGIN
    RETURN (SELECT trim(operator) FROM lawusers WHERE lower(trim(username)) = lower(trim(p_username)) LIMIT 1);
END
$$;
