-- Part of the stand-in for the Oracle database: what PostgreSQL 15 + orafce needs to read the
-- schema and SQL as Oracle does. Loaded into the database before db/ekyc.sql (see .ci/database).

-- Oracle's LOB types
CREATE DOMAIN blob AS bytea;
CREATE DOMAIN clob AS text;

-- Oracle's || takes NULL as '' (PostgreSQL's gives NULL); found before pg_catalog's on the search path
CREATE FUNCTION public.oracle_concat(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 IS NULL AND $2 IS NULL THEN NULL ELSE concat($1, $2) END';
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = public.oracle_concat);

-- orafce's decode takes at most eight arguments; the library also calls it with thirteen
CREATE FUNCTION public.decode(text, text, text, text, text, text, text, text, text, text, text, text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS
    'SELECT CASE WHEN $1 IS NOT DISTINCT FROM $2 THEN $3 WHEN $1 IS NOT DISTINCT FROM $4 THEN $5
                 WHEN $1 IS NOT DISTINCT FROM $6 THEN $7 WHEN $1 IS NOT DISTINCT FROM $8 THEN $9
                 WHEN $1 IS NOT DISTINCT FROM $10 THEN $11 WHEN $1 IS NOT DISTINCT FROM $12 THEN $13 END';

-- Oracle turns a string into a number for arithmetic ('1' + 1)
CREATE FUNCTION public.oracle_text_plus(text, integer) RETURNS numeric
    LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric + $2';
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = integer, FUNCTION = public.oracle_text_plus);

-- Oracle's TO_CLOB, for the stand-in's CLOB (text)
CREATE FUNCTION public.to_clob(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
