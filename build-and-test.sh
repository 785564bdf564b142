#!/usr/bin/env bash
# Installs what a new machine lacks (Mono, MariaDB), builds everything, prepares the test databases,
# starts the SQL Server stand-in and runs the tests. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v mariadb >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y mono-devel mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
# Each test database has a user of its own, so that information_schema shows that database alone.
for n in 1 2; do
    mariadb -e "CREATE DATABASE IF NOT EXISTS backend$n;
        CREATE USER IF NOT EXISTS 'backend$n'@'%' IDENTIFIED BY 'Backend${n}Pass';
        GRANT ALL ON backend$n.* TO 'backend$n'@'%';"
done
dotnet build Backend.sln
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe &
standin=$!
trap 'kill $standin' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$(mktemp -d)
dotnet test Backend.sln --no-build
