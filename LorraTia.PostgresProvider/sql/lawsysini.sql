-- The settings table that LawSysIni maps (one row per section/key), plainest working form.
CREATE TABLE IF NOT EXISTS lawsysini (
    pk      bigserial PRIMARY KEY,
    section character varying(60) NOT NULL DEFAULT '',
    key     character varying(60) NOT NULL DEFAULT '',
    comment character varying(254) NOT NULL DEFAULT '',
    value   character varying(254) NOT NULL DEFAULT '',
    data    text NOT NULL DEFAULT ''
);
