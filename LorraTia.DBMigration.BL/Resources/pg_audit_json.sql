-- Audit trail: one JSON row per change of an audited table (the audit schema is renamed by the caller).
CREATE SCHEMA audit;
REVOKE ALL ON SCHEMA audit FROM public;
COMMENT ON SCHEMA audit IS 'Out-of-table audit trail of data changes';

CREATE TABLE audit.logged_actions (
    event_id bigserial PRIMARY KEY,
    schema_name text NOT NULL,
    table_name text NOT NULL,
    action_tstamp timestamp with time zone NOT NULL DEFAULT current_timestamp,
    session_user_name text,
    action text NOT NULL CHECK (action IN ('I', 'D', 'U', 'T')),
    row_data jsonb,
    changed_fields jsonb
);

CREATE OR REPLACE FUNCTION audit.if_modified_func() RETURNS trigger
LANGUAGE plpgsql SECURITY DEFINER
SET search_path = pg_catalog, public
AS $$
BEGIN
    IF TG_OP = 'UPDATE' THEN
        INSERT INTO audit.logged_actions (schema_name, table_name, session_user_name, action, row_data, changed_fields)
        VALUES (TG_TABLE_SCHEMA, TG_TABLE_NAME, session_user::text, 'U', to_jsonb(OLD), to_jsonb(NEW));
    ELSIF TG_OP = 'DELETE' THEN
        INSERT INTO audit.logged_actions (schema_name, table_name, session_user_name, action, row_data)
        VALUES (TG_TABLE_SCHEMA, TG_TABLE_NAME, session_user::text, 'D', to_jsonb(OLD));
    ELSIF TG_OP = 'INSERT' THEN
        INSERT INTO audit.logged_actions (schema_name, table_name, session_user_name, action, row_data)
        VALUES (TG_TABLE_SCHEMA, TG_TABLE_NAME, session_user::text, 'I', to_jsonb(NEW));
    ELSE
        INSERT INTO audit.logged_actions (schema_name, table_name, session_user_name, action)
        VALUES (TG_TABLE_SCHEMA, TG_TABLE_NAME, session_user::text, 'T');
    END IF;
    RETURN NULL;
END
$$;

CREATE OR REPLACE FUNCTION audit.audit_table(target_table regclass) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    EXECUTE 'DROP TRIGGER IF EXISTS audit_trigger_row ON ' || target_table;
    EXECUTE 'CREATE TRIGGER audit_trigger_row AFTER INSERT OR UPDATE OR DELETE ON ' || target_table
         || ' FOR EACH ROW EXECUTE PROCEDURE audit.if_modified_func()';
END
$$;
