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

-- to_char of a character value gives it back
CREATE FUNCTION public.to_char(text) RETURNS text
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1';

ALTER FUNCTION public.oracle_divide(integer, integer) OWNER TO prd;
ALTER FUNCTION public.oracle_divide(bigint, bigint) OWNER TO prd;
ALTER FUNCTION public.to_char(text) OWNER TO prd;
