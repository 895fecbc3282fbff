#!/usr/bin/env bash
# Sets up the database that stands in for Oracle: PostgreSQL 15 with orafce (Debian packages),
# started on this machine, user postgres with password postgres, and the example's database
# genfunc built from db/schema.sql with the sample rows of db/sample.sql.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! dpkg -s postgresql-15 postgresql-15-orafce >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
if ! pg_lsclusters -h | grep -q '^15 *main'; then
  pg_createcluster 15 main >/dev/null
fi
pg_ctlcluster 15 main start >/dev/null 2>&1 || true
for i in $(seq 1 30); do pg_isready -q -h localhost && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
export PGPASSWORD=postgres PGOPTIONS="-c client_min_messages=warning"
psql -q -h localhost -U postgres -c "DROP DATABASE IF EXISTS genfunc WITH (FORCE)" -c "CREATE DATABASE genfunc"
psql -q -h localhost -U postgres -d genfunc -v ON_ERROR_STOP=1 -f db/schema.sql -f db/sample.sql
