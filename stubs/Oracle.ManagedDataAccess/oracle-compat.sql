-- Part of the stand-in for the Oracle database: what PostgreSQL 15 + orafce needs to read the
-- schema and SQL as Oracle does. Loaded into the database before db/ekyc.sql (see .ci/database).

-- Oracle's LOB types
CREATE DOMAIN blob AS bytea;
CREATE DOMAIN clob AS text;

-- Oracle's || takes NULL as '' (PostgreSQL's gives NULL); found before pg_catalog's on the search path
CREATE FUNCTION public.oracle_concat(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 IS NULL AND $2 IS NULL THEN NULL ELSE concat($1, $2) END';
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = public.oracle_concat);
