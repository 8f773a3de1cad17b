-- Stand-in for the Oracle server (with stubs/oracle-db/setup.sh): what PostgreSQL needs to run the
-- product's Oracle SQL unchanged. orafce brings decode, nvl, instr, substr from 0, to_char(number),
-- trunc, to_date and dual; the rest is here.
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

-- nvl of a character value and a text (orafce's nvl wants one type)
CREATE FUNCTION public.nvl(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- to_char of a character value gives it back
CREATE FUNCTION public.to_char(text) RETURNS text
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1';

ALTER FUNCTION public.oracle_divide(integer, integer) OWNER TO prd;
ALTER FUNCTION public.oracle_divide(bigint, bigint) OWNER TO prd;
ALTER FUNCTION public.nvl(text, text) OWNER TO prd;
ALTER FUNCTION public.to_char(text) OWNER TO prd;

-- Oracle's || skips NULL (a NULL string is the empty string)
CREATE FUNCTION public.oracle_concat(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 IS NULL AND $2 IS NULL THEN NULL ELSE pg_catalog.textcat(coalesce($1, ''''), coalesce($2, '''')) END';
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = public.oracle_concat);
ALTER FUNCTION public.oracle_concat(text, text) OWNER TO prd;
