#!/usr/bin/env bash
# Starts the host side that SQL Server has in production: MariaDB with db/portal.sql loaded, and
# stubs/SqlServerStandIn (a stand-in for SQL Server) on 127.0.0.1:1433. Safe to run twice.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
service mariadb start >/dev/null
mariadb -e "CREATE DATABASE IF NOT EXISTS portal;
  CREATE USER IF NOT EXISTS 'portal'@'localhost' IDENTIFIED BY 'portal';
  CREATE USER IF NOT EXISTS 'portal'@'127.0.0.1' IDENTIFIED BY 'portal';
  GRANT ALL ON portal.* TO 'portal'@'localhost'; GRANT ALL ON portal.* TO 'portal'@'127.0.0.1';"
mariadb portal < db/portal.sql
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  dotnet build stubs/SqlServerStandIn -o stubs/SqlServerStandIn/bin/out -v q -nologo
  setsid nohup dotnet stubs/SqlServerStandIn/bin/out/SqlServerStandIn.dll > stubs/standin.log 2>&1 < /dev/null &
  for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && exit 0; sleep 1; done
  echo "the stand-in did not start: see stubs/standin.log" >&2; exit 1
fi
