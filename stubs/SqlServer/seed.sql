-- Seed of the SQL Server stand-in, loaded into the PostgreSQL database of each instance
-- (psql -v aca=true|false -v host=<this machine's name>). One schema per T-SQL database.

-- What PostgreSQL lacks of T-SQL: text + text, SPACE(n), HOST_NAME() (the client's host name
-- from LOGIN7, which the TDS server keeps in the setting tds.host_name).
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE FUNCTION public.space(n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', n) $$;
CREATE FUNCTION public.host_name() RETURNS text LANGUAGE sql STABLE AS $$ SELECT current_setting('tds.host_name', true) $$;

CREATE SCHEMA master;
CREATE TABLE master.sysdatabases (name varchar(128) NOT NULL);
CREATE TABLE master.sysprocesses (spid integer NOT NULL, program_name varchar(128) NOT NULL);
INSERT INTO master.sysdatabases VALUES ('master'), ('tempdb'), ('model'), ('msdb');

CREATE SCHEMA msdb;
CREATE TABLE msdb.sysjobs (name varchar(128) NOT NULL, enabled smallint NOT NULL);
CREATE PROCEDURE msdb.sp_update_job(job_name text, enabled integer) LANGUAGE sql
    AS $$ UPDATE msdb.sysjobs SET enabled = $2 WHERE name = $1 $$;

\if :aca
-- The ACA instance (SQL Server 2008) holds Openstore's database, and its SQL Agent is connected.
INSERT INTO master.sysdatabases VALUES ('OSTdb');
INSERT INTO master.sysprocesses VALUES (51, 'SQLAgent - Generic Refresher');
INSERT INTO msdb.sysjobs VALUES ('OST Backup', 1), ('OST Cleanup', 1), ('OST Export', 0);

CREATE SCHEMA ostdb;
CREATE TABLE ostdb.OESI_Param (ParamName varchar(50) NOT NULL, ParamValue varchar(255));
CREATE TABLE ostdb.OSSystemId (SystemIdName varchar(50) NOT NULL, SystemIdValue varchar(50));
CREATE TABLE ostdb.OSStore (StoreId varchar(10) NOT NULL, StoreNumber varchar(10), StoreName varchar(60), DivisionName varchar(60));
CREATE TABLE ostdb.OSTerminal (TerminalNumber varchar(10) NOT NULL, ServerName varchar(60));
INSERT INTO ostdb.OESI_Param VALUES ('OESI_Version', 'A'), ('OESI_Country', 'NL');
INSERT INTO ostdb.OSSystemId VALUES ('StoreId', '7');
INSERT INTO ostdb.OSStore VALUES ('7', '7', 'Centrum', 'Garranix Retail');
INSERT INTO ostdb.OSTerminal VALUES ('1', :'host'), ('2', 'KASSA02');
\endif
