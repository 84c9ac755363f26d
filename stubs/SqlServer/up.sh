#!/usr/bin/env bash
# Starts PostgreSQL and the SQL Server stand-in on loopback port 1433: a new "attendance" database
# with the sample data for the service, and an empty "attendance_test" one for the tests.
set -e
cd "$(dirname "$0")"
pg_ctlcluster "$(pg_lsclusters -h | cut -d' ' -f1 | head -1)" main start 2>/dev/null || true
PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE app_user LOGIN PASSWORD ''YOUR_PASSWORD''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'app_user') \gexec
DROP DATABASE IF EXISTS attendance WITH (FORCE);
DROP DATABASE IF EXISTS attendance_test WITH (FORCE);
CREATE DATABASE attendance OWNER app_user;
CREATE DATABASE attendance_test OWNER app_user;
SQL
export PGPASSWORD=YOUR_PASSWORD
psql -q -v ON_ERROR_STOP=1 -h localhost -U app_user -d attendance -f schema.sql -f sample.sql
psql -q -v ON_ERROR_STOP=1 -h localhost -U app_user -d attendance_test -f schema.sql
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
	dotnet build -v q -nologo SqlServer.csproj
	nohup dotnet bin/Debug/net10.0/SqlServer.dll > /tmp/sqlserver-stand-in.log 2>&1 &
	for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && exit 0; sleep 1; done
	echo "SQL Server stand-in did not start" >&2; exit 1
fi
