#!/usr/bin/env bash
# Installa (se manca) e avvia PostgreSQL, crea ruolo e database "backend" e la tabella series.
set -e
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /usr/lib/postgresql 2>/dev/null)" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$ver" main status >/dev/null || pg_ctlcluster "$ver" main start
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='backend'\"" | grep -q 1 \
    || su postgres -c "psql -c \"CREATE ROLE backend LOGIN PASSWORD 'backend'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='backend'\"" | grep -q 1 \
    || su postgres -c "createdb -O backend backend"
PGPASSWORD=backend psql -h localhost -U backend -d backend -v ON_ERROR_STOP=1 -f console_test/schema.sql
