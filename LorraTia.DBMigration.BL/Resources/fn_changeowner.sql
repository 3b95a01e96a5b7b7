-- Gives every table, view, sequence not owned by a column, and function of a schema to a role.
CREATE OR REPLACE FUNCTION fn_changeowner(p_schema text, p_username text) RETURNS integer
LANGUAGE plpgsql AS $$
DECLARE
    obj record;
    changed integer := 0;
BEGIN
    EXECUTE format('ALTER SCHEMA %I OWNER TO %I', p_schema, p_username);
    FOR obj IN SELECT c.relname, c.relkind FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
               WHERE n.nspname = p_schema AND c.relkind IN ('r', 'v', 'm', 'p', 'f', 'S')
                 AND NOT (c.relkind = 'S' AND EXISTS (SELECT 1 FROM pg_depend d WHERE d.objid = c.oid AND d.deptype IN ('a', 'i')))
    LOOP
        EXECUTE format('ALTER %s %I.%I OWNER TO %I',
            CASE obj.relkind WHEN 'v' THEN 'VIEW' WHEN 'm' THEN 'MATERIALIZED VIEW' WHEN 'S' THEN 'SEQUENCE'
                             WHEN 'f' THEN 'FOREIGN TABLE' ELSE 'TABLE' END,
            p_schema, obj.relname, p_username);
        changed := changed + 1;
    END LOOP;
    FOR obj IN SELECT p.oid::regprocedure AS sig, p.prokind FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
               WHERE n.nspname = p_schema
    LOOP
        EXECUTE format('ALTER %s %s OWNER TO %I', CASE obj.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END, obj.sig, p_username);
        changed := changed + 1;
    END LOOP;
    RETURN changed;
END
$$;
