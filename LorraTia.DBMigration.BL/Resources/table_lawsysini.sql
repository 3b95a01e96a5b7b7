-- The settings table the lawsysini free table moves into (MigrationOfConfigsService); pk is serial.
CREATE TABLE IF NOT EXISTS lawsysini (
    section character(60) NOT NULL DEFAULT '',
    key     character(60) NOT NULL DEFAULT '',
    comment character(254) NOT NULL DEFAULT '',
    value   character(254) NOT NULL DEFAULT '',
    data    text NOT NULL DEFAULT '',
    pk      serial PRIMARY KEY
);
