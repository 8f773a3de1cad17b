#!/usr/bin/env bash
# Stand-in for the product's Oracle server, which cannot be had here: installs Debian's PostgreSQL 15
# with orafce when missing, starts the cluster, recreates the role and database ibossprd, then loads
# compat.sql (Oracle's functions and conversions) and the product's own db/schema.sql and
# db/procedures.sql. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)

if ! dpkg -s postgresql-15 postgresql-15-orafce >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
pg_lsclusters -h | grep -q '^15 main' || pg_createcluster 15 main >/dev/null
if ! pg_ctlcluster 15 main status >/dev/null 2>&1; then
    # a machine restored from a snapshot keeps the socket lock of a server that no longer runs
    rm -f /var/run/postgresql/.s.PGSQL.5432.lock
    pg_ctlcluster 15 main start
fi

psql_admin() { su postgres -c "PGOPTIONS='-c client_min_messages=warning' psql -v ON_ERROR_STOP=1 -q $*"; }
psql_admin "-c 'DROP DATABASE IF EXISTS ibossprd WITH (FORCE)'"
psql_admin "-c 'DROP ROLE IF EXISTS prd'"
psql_admin "-c \"CREATE ROLE prd LOGIN PASSWORD 'prd'\""
psql_admin "-c 'CREATE DATABASE ibossprd OWNER prd'"
psql_admin "-d ibossprd -f '$here/compat.sql'"
for f in "$root/db/schema.sql" "$root/db/procedures.sql"; do
    PGPASSWORD=prd psql -h localhost -U prd -d ibossprd -v ON_ERROR_STOP=1 -q -f "$f"
done
echo "oracle-db: database ibossprd ready (Host=localhost;Database=ibossprd;Username=prd;Password=prd)"
