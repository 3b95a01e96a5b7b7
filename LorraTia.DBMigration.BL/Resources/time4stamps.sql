-- Database time as text, for the time_stamp columns.
CREATE OR REPLACE FUNCTION time4stamps() RETURNS text
LANGUAGE sql AS $$
    SELECT to_char(localtimestamp, 'YYYY-MM-DD HH24:MI:SS')
$$;
