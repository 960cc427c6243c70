-- tsql-compat.sql: part of the SqlServerStandIn stub (stands in for SQL Server on PostgreSQL 15).
-- What SQL Server has and PostgreSQL lacks, for the T-SQL that src/ sends: getdate(), len(), charindex(),
-- isnull(), convert(type, datetime, style) (the provider quotes the type: convert('varchar', x, 120)),
-- text + text, the collation Chinese_PRC_CS_AI_WS, and CAST('' AS float) = CAST('' AS int) = 0.
-- Load once into the database as the superuser (the two casts need it; loaded as another role
-- everything else is made and the casts are skipped with a warning), before db/schema.sql.

create function getdate() returns timestamp(3) language sql volatile
  as $$ select clock_timestamp()::timestamp(3) $$;

-- LEN ignores trailing blanks; CHARINDEX(find, search[, start])
create function len(s text) returns int language sql immutable
  as $$ select length(rtrim(s, ' ')) $$;
create function charindex(f text, s text) returns int language sql immutable
  as $$ select strpos(s, f) $$;
create function charindex(f text, s text, st int) returns int language sql immutable
  as $$ select case when strpos(substr(s, greatest(st, 1)), f) = 0 then 0
                    else strpos(substr(s, greatest(st, 1)), f) + greatest(st, 1) - 1 end $$;

create function isnull(a anycompatible, b anycompatible) returns anycompatible language sql immutable
  as $$ select coalesce(a, b) $$;

-- convert(varchar[(n)], datetime, style): 120/20 = yyyy-mm-dd hh:mi:ss, 121/21 with .mmm, 23 = yyyy-mm-dd
create function convert(t text, v timestamp, style int default 0) returns text language sql immutable
  as $$ select left(case style when 120 then to_char(v, 'YYYY-MM-DD HH24:MI:SS')
                               when 20 then to_char(v, 'YYYY-MM-DD HH24:MI:SS')
                               when 121 then to_char(v, 'YYYY-MM-DD HH24:MI:SS.MS')
                               when 21 then to_char(v, 'YYYY-MM-DD HH24:MI:SS.MS')
                               when 23 then to_char(v, 'YYYY-MM-DD')
                               else to_char(v, 'Mon DD YYYY HH12:MIAM') end,
                    coalesce(substring(t from '\d+')::int, 30)) $$;

-- 'a' + 'b' on strings; NULL + 'x' is NULL as in SQL Server
create operator + (leftarg = text, rightarg = text, function = textcat);

-- used as Id='x' COLLATE Chinese_PRC_CS_AI_WS: a case-sensitive (deterministic) Chinese collation
create collation chinese_prc_cs_ai_ws (provider = icu, locale = 'zh');

-- SQL Server gives CAST('' AS float) = 0 (ProjectView, BianZhiView: cast(Submit as float) on varchar columns)
create function tsql_float(v varchar) returns float8 language sql immutable strict
  as $$ select case when trim(v) = '' then 0 else v::text::float8 end $$;
-- and CAST('' AS int) = 0 (DReport, MoneySubmit: CAST(SUBSTRING(reportserial,13,4) as int) on a short number)
create function tsql_int(v text) returns int4 language sql immutable strict
  as $$ select case when trim(v) = '' then 0 else int4in(textout(v)) end $$;
do $$ begin
  if (select rolsuper from pg_roles where rolname = current_user) then
    create cast (varchar as float8) with function tsql_float(varchar);
    create cast (text as int4) with function tsql_int(text);
  else
    raise warning 'tsql-compat.sql: not loaded as superuser, so CAST('''' AS float) and CAST('''' AS int) still fail';
  end if;
end $$;
