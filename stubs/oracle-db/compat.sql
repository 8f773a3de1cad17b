-- Stand-in for the Oracle server (with stubs/oracle-db/setup.sh): what PostgreSQL needs to run the
-- product's Oracle SQL unchanged. orafce brings decode, nvl, instr, substr from 0, to_char(number),
-- trunc, to_date and dual; the rest is here. public comes before pg_catalog, so these win.
CREATE EXTENSION IF NOT EXISTS orafce;

ALTER DATABASE ibossprd SET search_path = public, oracle, pg_catalog;
ALTER SCHEMA public OWNER TO prd;

-- Oracle's NUMBER divides integers into a fraction
CREATE FUNCTION public.oracle_divide(integer, integer) RETURNS numeric
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1::numeric / $2';
CREATE FUNCTION public.oracle_divide(bigint, bigint) RETURNS numeric
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1::numeric / $2';
CREATE OPERATOR public./ (LEFTARG = integer, RIGHTARG = integer, FUNCTION = public.oracle_divide);
CREATE OPERATOR public./ (LEFTARG = bigint, RIGHTARG = bigint, FUNCTION = public.oracle_divide);

-- Oracle's || skips NULL (a NULL string is the empty string)
CREATE FUNCTION public.oracle_concat(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 IS NULL AND $2 IS NULL THEN NULL ELSE pg_catalog.textcat(coalesce($1, ''''), coalesce($2, '''')) END';
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = public.oracle_concat);

-- nvl of a character value and a text (orafce's nvl wants one type)
CREATE FUNCTION public.nvl(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- to_char of a character value gives it back
CREATE FUNCTION public.to_char(text) RETURNS text
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1';

-- Oracle's FF (fractional seconds of a TIMESTAMP) is PostgreSQL's US
CREATE FUNCTION public.to_char(timestamp, text) RETURNS text
    LANGUAGE sql STABLE AS $$SELECT pg_catalog.to_char($1, regexp_replace($2, 'ff(?![0-9])', 'US', 'gi'))$$;
