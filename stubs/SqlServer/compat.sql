-- Stand-in for SQL Server: the T-SQL functions and operators that the code's SQL calls as they
-- are, created in each fresh PostgreSQL database before db/*.sql. The session needs
-- datestyle 'ISO, DMY' (the connection string sets it).
CREATE SCHEMA IF NOT EXISTS lib;
CREATE EXTENSION IF NOT EXISTS citext;

-- string concatenation with + and LTRIM/RTRIM of citext give citext (compares case-insensitively, as all text in SQL Server)
CREATE FUNCTION tsql_concat(text, text) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR + (leftarg = text, rightarg = text, function = tsql_concat);
CREATE FUNCTION ltrim(citext) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.ltrim($1::text)';
CREATE FUNCTION rtrim(citext) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.rtrim($1::text)';

-- a uniqueidentifier converted to text is upper case
CREATE FUNCTION tsql_uuid_text(uuid) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT upper(textin(uuid_out($1)))';
CREATE CAST (uuid AS text) WITH FUNCTION tsql_uuid_text(uuid) AS ASSIGNMENT;
CREATE CAST (uuid AS varchar) WITH FUNCTION tsql_uuid_text(uuid) AS ASSIGNMENT;
CREATE CAST (uuid AS bpchar) WITH FUNCTION tsql_uuid_text(uuid) AS ASSIGNMENT;

-- GETDATE(), user_name(), SCOPE_IDENTITY() (identity keys take DEFAULT nextval(...))
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE FUNCTION user_name() RETURNS text LANGUAGE sql STABLE AS 'SELECT current_user::text';
CREATE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS
$$BEGIN RETURN lastval()::numeric; EXCEPTION WHEN object_not_in_prerequisite_state THEN RETURN NULL; END$$;

-- ISNULL
CREATE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible
  LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
-- text and citext overloads: ISNULL(@p, 'x') resolves, and ISNULL(citext, ...) stays case-insensitive
CREATE FUNCTION isnull(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION isnull(citext, citext) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2 <> 0)';
-- ISNULL(date, '') is 1900-01-01 in SQL Server
CREATE FUNCTION isnull(timestamp, text) RETURNS timestamp LANGUAGE sql IMMUTABLE
  AS $$SELECT coalesce($1, CASE WHEN $2 = '' THEN timestamp '1900-01-01' ELSE $2::timestamp END)$$;

-- LEN ignores trailing blanks
CREATE FUNCTION len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';

-- YEAR / MONTH / DAY
CREATE FUNCTION year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::int';
CREATE FUNCTION month(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(month FROM $1)::int';
CREATE FUNCTION day(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(day FROM $1)::int';
-- datetime - datetime is an offset from 1900-01-01 in T-SQL: YEAR(that)-1900 is the age
CREATE FUNCTION year(interval) RETURNS int LANGUAGE sql IMMUTABLE AS $$SELECT extract(year FROM timestamp '1900-01-01' + $1)::int$$;

-- DATEADD / DATEDIFF: the translator quotes the date part (DATEADD(YEAR, ...) -> dateadd('year', ...))
CREATE FUNCTION dateadd(part text, n int, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS
$$SELECT d + make_interval(years => CASE lower(part) WHEN 'year' THEN n WHEN 'yy' THEN n WHEN 'yyyy' THEN n ELSE 0 END,
                          months => CASE lower(part) WHEN 'month' THEN n WHEN 'mm' THEN n WHEN 'm' THEN n WHEN 'quarter' THEN 3*n ELSE 0 END,
                          days => CASE lower(part) WHEN 'day' THEN n WHEN 'dd' THEN n WHEN 'd' THEN n WHEN 'week' THEN 7*n ELSE 0 END,
                          hours => CASE lower(part) WHEN 'hour' THEN n WHEN 'hh' THEN n ELSE 0 END,
                          mins => CASE lower(part) WHEN 'minute' THEN n WHEN 'mi' THEN n ELSE 0 END)$$;
CREATE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS
$$SELECT CASE lower(part)
   WHEN 'year'  THEN extract(year FROM b)::int - extract(year FROM a)::int
   WHEN 'yy'    THEN extract(year FROM b)::int - extract(year FROM a)::int
   WHEN 'month' THEN (extract(year FROM b)::int - extract(year FROM a)::int)*12 + extract(month FROM b)::int - extract(month FROM a)::int
   WHEN 'mm'    THEN (extract(year FROM b)::int - extract(year FROM a)::int)*12 + extract(month FROM b)::int - extract(month FROM a)::int
   WHEN 'day'   THEN (b::date - a::date)
   WHEN 'dd'    THEN (b::date - a::date)
   ELSE NULL END$$;

-- STRING_SPLIT
CREATE FUNCTION string_split(s text, sep text) RETURNS TABLE(value text)
  LANGUAGE sql IMMUTABLE AS 'SELECT unnest(string_to_array(s, sep))';

-- bit columns are boolean: assigning 1/0 works (assignment cast), comparing with integers works
-- (operators); an implicit int-to-boolean cast would break isnull.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
CREATE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION bool_ne_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION int_eq_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE OPERATOR =  (leftarg = boolean, rightarg = integer, function = bool_eq_int, commutator = =, negator = <>);
CREATE OPERATOR <> (leftarg = boolean, rightarg = integer, function = bool_ne_int, negator = =);
CREATE OPERATOR =  (leftarg = integer, rightarg = boolean, function = int_eq_bool, commutator = =);

-- numbers compared with a LIKE pattern
CREATE FUNCTION numeric_like(numeric, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::text LIKE $2';
CREATE OPERATOR ~~ (leftarg = numeric, rightarg = text, function = numeric_like);

-- TRY_CAST(x AS decimal) -> CAST(try_cast_numeric(x) AS numeric)
CREATE FUNCTION try_cast_numeric(text) RETURNS numeric LANGUAGE plpgsql IMMUTABLE AS
$$BEGIN RETURN $1::numeric; EXCEPTION WHEN others THEN RETURN NULL; END$$;

-- CONVERT(varchar, d, style)
CREATE FUNCTION tsql_convert_varchar(timestamp, int) RETURNS text LANGUAGE sql IMMUTABLE AS
$$SELECT CASE $2 WHEN 104 THEN to_char($1,'DD.MM.YYYY') WHEN 112 THEN to_char($1,'YYYYMMDD')
                 WHEN 108 THEN to_char($1,'HH24:MI:SS') ELSE $1::text END$$;

-- SET IDENTITY_INSERT t OFF -> CALL tsql_identity_sync('t'): the sequences of t continue after its largest key
CREATE PROCEDURE tsql_identity_sync(tab text) LANGUAGE plpgsql AS
$$DECLARE c record; m numeric;
BEGIN
  FOR c IN SELECT a.attname, pg_get_serial_sequence(tab, a.attname) AS seq FROM pg_attribute a
           WHERE a.attrelid = tab::regclass AND a.attnum > 0 AND NOT a.attisdropped LOOP
    CONTINUE WHEN c.seq IS NULL;
    EXECUTE format('SELECT max(%I) FROM %s', c.attname, tab) INTO m;
    IF m IS NOT NULL THEN PERFORM setval(c.seq, m::bigint); END IF;
  END LOOP;
END$$;
