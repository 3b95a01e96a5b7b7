-- The document index tables the document storage service (032) reads and writes, in the Advantage
-- dialect of the Advantage stand-in (stubs/Advantage.Data.Provider), which keeps them in the SQLite
-- file its connection string names. lawdocs and LnkedDc are the company's document and linked-document
-- tables (only the columns 032 uses); lawservice indexes the stored files, lawservicehistory their versions.
CREATE TABLE lawdocs (pk AUTOINC, fk INTEGER, doc_name CHAR(50), full_path CHAR(254), location CHAR(1), coope CHAR(1));
CREATE TABLE LnkedDc (id AUTOINC, fk INTEGER, filename CHAR(254), location CHAR(1), coope CHAR(1));
CREATE TABLE lawservice (pk AUTOINC, doc_name CHAR(50), full_path CHAR(254), srctable INTEGER, version NUMERIC(5,0) DEFAULT 0, curver NUMERIC(5,0) DEFAULT 0, location CHAR(1), coope CHAR(1), lastmod TIMESTAMP, LastModBy CHAR(10), hash CHAR(32), body MEMO);
CREATE TABLE lawservicehistory (pk AUTOINC, fk INTEGER, version NUMERIC(5,0), lastmod TIMESTAMP, lastmodby CHAR(10), hash CHAR(32));
